using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Temp folders, test images and a wait that keeps the message loop running
	/// </summary>
	static class TestSupport
	{
		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "alletor-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>Writes a one-colour image of the given size and format</summary>
		public static string MakeImage(string folder, string name, Color color, int width = 200, int height = 100)
		{
			string path = Path.Combine(folder, name);
			using (Bitmap bitmap = new Bitmap(width, height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
					g.Clear(color);
				bitmap.Save(path, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
			}
			return path;
		}

		/// <summary>Runs the message loop until the condition holds; false on timeout</summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
					return false;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}

		public static string DataFile(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}
	}
}
