// Stand-in for Adobe Reader's ActiveX viewer (AxAcroPDFLib.AxAcroPDF): Mono has no ActiveX.
// It keeps the file and page it was asked to show and paints them, so that a look at the
// window, or its Text, shows what the viewer would display.
namespace AxAcroPDFLib
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	public class AxAcroPDF : Control, ISupportInitialize
	{
		private string fileName = "";
		private int page = 1;

		public ContainerControl ContainingControl;
		public AxHost.State OcxState;

		public void BeginInit() {}
		public void EndInit() {}

		public bool LoadFile(string strFileName)
		{
			fileName = strFileName;
			page = 1;
			ShowPage();
			return true;
		}

		public void setCurrentPage(int pageNum)
		{
			page = pageNum;
			ShowPage();
		}

		public void setShowToolbar(bool on) {}
		public void setShowScrollbars(bool on) {}
		public void setPageMode(string mode) {}
		public void setView(string view) {}
		public void setLayoutMode(string mode) {}

		private void ShowPage()
		{
			Text = fileName + "\r\nPage " + page;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Color.White);
			e.Graphics.DrawString(Text, Font, Brushes.Black, ClientRectangle);
		}
	}
}
