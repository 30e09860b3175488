/*
 * Contract for a waiting display around unpacking, shown by StartShow, closed by EndShow, and
 * signalled by UnpackTerminated.
 */
using System;

namespace Alletor.Crystal.Controls
{
	public interface ICrystalWaitUnpack
	{
		event EventHandler UnpackTerminated;

		CrystalCollector ImageCollector { get; set; }
		string ImageName { get; set; }

		void StartShow();
		void EndShow();
	}
}
