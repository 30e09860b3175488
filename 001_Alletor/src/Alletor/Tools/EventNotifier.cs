using System;
using System.ComponentModel;

namespace Alletor.Tools
{
	/// <summary>
	/// Sends an event to each of its subscribers, on the subscriber's own thread when it is a control.
	/// </summary>
	public static class EventNotifier
	{
		/// <summary>
		/// Calls every subscriber of the handler; a subscriber that is a control created on another
		/// thread is called through its BeginInvoke, so a worker thread never waits for the UI thread.
		/// </summary>
		public static void UpdateSubscribers(EventHandler handler, EventArgs e, object sender)
		{
			if (handler == null)
				return;
			foreach (EventHandler subscriber in handler.GetInvocationList())
			{
				ISynchronizeInvoke target = subscriber.Target as ISynchronizeInvoke;
				if (target != null && target.InvokeRequired)
					target.BeginInvoke(subscriber, new object[] { sender, e });
				else
					subscriber(sender, e);
			}
		}
	}
}
