using System;
using System.Drawing;
using System.Windows.Forms;
using Alletor.Crystal.Controls;

namespace AlletorExample
{
	/// <summary>
	/// The library's example: shows a folder or a .zip/.cbz/.rar/.cbr comic in a grid and a comic
	/// view. F11 goes full screen, Escape comes back, Page Down and Page Up turn the pages.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Form form = new Form { Text = "Alletor example", Size = new Size(1000, 700) };
			SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
			CrystalImageGridView grid = new CrystalImageGridView { Dock = DockStyle.Fill };
			CrystalComicShow comic = new CrystalComicShow { Dock = DockStyle.Fill };
			split.Panel1.Controls.Add(grid);
			split.Panel2.Controls.Add(comic);
			form.Controls.Add(split);

			CrystalComicShowController controller = new CrystalComicShowController();
			controller.GridView = grid;
			controller.PictureShow = comic;
			controller.ImageForm = form;
			controller.WaitUnpackForm = new WaitForm();
			controller.ImageDisplayed += (sender, info) => form.Text = "Alletor example - " + info.imageTitle;
			// Raised on the collector's thread once the first pages are ready for reading
			controller.CDisplayModeReady += delegate { form.BeginInvoke(new MethodInvoker(delegate { form.Text += " (ready)"; })); };

			form.KeyPreview = true;
			form.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.F11)
				{
					form.FormBorderStyle = FormBorderStyle.None;
					form.WindowState = FormWindowState.Maximized;
					split.Panel1Collapsed = true;
					controller.FullScreenMode();
				}
				else if (e.KeyCode == Keys.PageDown || e.KeyCode == Keys.PageUp)
				{
					controller.InitInitialImage(Math.Max(0, controller.GetSelectedItemIndex() + (e.KeyCode == Keys.PageDown ? 1 : -1)), true);
				}
				else if (e.KeyCode == Keys.Escape)
				{
					form.FormBorderStyle = FormBorderStyle.Sizable;
					form.WindowState = FormWindowState.Normal;
					split.Panel1Collapsed = false;
					controller.CurrentViewMode = CrystalViewMode.SplitView;
					comic.PageNumberCaption = string.Empty;
				}
			};
			form.Load += delegate { split.SplitterDistance = 300; };
			form.Shown += delegate { controller.InitCollector(args.Length > 0 ? args[0] : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)); };
			Application.Run(form);
		}
	}

	/// <summary>
	/// Shown while an archive unpacks; Cancel stops it
	/// </summary>
	class WaitForm : Form, ICrystalWaitUnpack
	{
		private readonly Label _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

		public WaitForm()
		{
			Text = "Unpacking";
			ClientSize = new Size(320, 90);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
			cancel.Click += delegate { if (UnpackTerminated != null) UnpackTerminated(this, EventArgs.Empty); };
			Controls.Add(_label);
			Controls.Add(cancel);
		}

		public event EventHandler UnpackTerminated;

		public CrystalCollector ImageCollector { get; set; }

		public string ImageName { get; set; }

		public void StartShow()
		{
			_label.Text = "Unpacking " + ImageName + " ...";
		}

		public void EndShow()
		{
			_label.Text = string.Empty;
		}
	}
}
