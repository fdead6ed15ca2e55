/*
 * Hosts the PDF viewer control and menus for opening a file, selecting pages, adding a watermark
 * or background, choosing output options and choosing a language. On load it starts the submission
 * server on a background STA thread, giving it this window and a Debug window. An opened file is
 * shown from a temporary copy, and the copy's file name maps back to the original path in a table.
 * Output format and language are stored as 1-based positions of menu items. A language change
 * swaps the UI thread's culture and reloads the menu texts.
 */
namespace TalveLio
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Main window: shows the PDF being filled and starts the local form-submission server.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private AxAcroPDFLib.AxAcroPDF axAcroPDF1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuOpen;
		private System.Windows.Forms.MenuItem menuToolbox;
		private System.Windows.Forms.MenuItem menuPDFSelect;
		private System.Windows.Forms.MenuItem menuWatermark;
		private System.Windows.Forms.MenuItem menuBackground;
		private System.Windows.Forms.MenuItem menuOptions;
		private System.Windows.Forms.MenuItem menuPDF;
		private System.Windows.Forms.MenuItem menuFlatten;
		private System.Windows.Forms.MenuItem menuFDF;
		private System.Windows.Forms.MenuItem menuXFDF;
		private System.Windows.Forms.MenuItem menuSeparator;
		private System.Windows.Forms.MenuItem menuPreview;
		private System.Windows.Forms.MenuItem menuEmail;
		private System.Windows.Forms.MenuItem menuDebug;
		private System.Windows.Forms.MenuItem menuLanguage;
		private System.Windows.Forms.MenuItem menuEnglish;
		private System.Windows.Forms.MenuItem menuChineseTrad;
		private System.Windows.Forms.MenuItem menuChineseSimp;

		// Initializing ResourceManager
		private System.Resources.ResourceManager m_ResourceManager = new System.Resources.ResourceManager("TalveLio.MyResource",
			System.Reflection.Assembly.GetExecutingAssembly());

		// Culture of each language: 1 English, 2 Traditional Chinese, 3 Simplified Chinese
		private CultureInfo[] m_Cultures = { new CultureInfo("en-US"), new CultureInfo("zh-TW"), new CultureInfo("zh-CN") };

		/// <summary>
		/// This is created in Form1_Load and never replaced; menuDebug_Click relies on it already
		/// being set.
		/// </summary>
		private Debug debugForm;
		/// <summary>
		/// Maps the bare file name of a temporary copy to the full path of the original it was
		/// copied from; an entry is added for each opened file and none are removed.
		/// </summary>
		private Hashtable origFileNames = new Hashtable();
		/// <summary>
		/// Holds the path of the most recently opened original file, and is empty until a file is
		/// opened. The page-selection and watermark dialogs get this path, not the copy.
		/// </summary>
		private string origFileName = "";
		/// <summary>
		/// Ranges from 1 to 4: the position of the checked format item in menuOptions plus one. It
		/// starts at 1 because menuPDF is checked in InitializeComponent.
		/// </summary>
		private int iOutputFormat = 1;
		/// <summary>
		/// Ranges from 1 to 3: the index into m_Cultures plus one. It starts at English.
		/// </summary>
		private int iLanguage = 1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			UpdateUI();
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// This call blocks, running the message loop until the main window closes.
			Application.Run(new Form1());
			// Mono aborts the server thread at exit, whose catch would then wait on a message box:
			// end here, as Windows ends background threads
			Environment.Exit(0);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.axAcroPDF1 = new AxAcroPDFLib.AxAcroPDF();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuToolbox = new System.Windows.Forms.MenuItem();
			this.menuPDFSelect = new System.Windows.Forms.MenuItem();
			this.menuWatermark = new System.Windows.Forms.MenuItem();
			this.menuBackground = new System.Windows.Forms.MenuItem();
			this.menuOptions = new System.Windows.Forms.MenuItem();
			this.menuPDF = new System.Windows.Forms.MenuItem();
			this.menuFlatten = new System.Windows.Forms.MenuItem();
			this.menuFDF = new System.Windows.Forms.MenuItem();
			this.menuXFDF = new System.Windows.Forms.MenuItem();
			this.menuSeparator = new System.Windows.Forms.MenuItem();
			this.menuPreview = new System.Windows.Forms.MenuItem();
			this.menuEmail = new System.Windows.Forms.MenuItem();
			this.menuDebug = new System.Windows.Forms.MenuItem();
			this.menuLanguage = new System.Windows.Forms.MenuItem();
			this.menuEnglish = new System.Windows.Forms.MenuItem();
			this.menuChineseTrad = new System.Windows.Forms.MenuItem();
			this.menuChineseSimp = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).BeginInit();
			this.SuspendLayout();
			// 
			// axAcroPDF1
			// 
			this.axAcroPDF1.ContainingControl = this;
			this.axAcroPDF1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.axAcroPDF1.Name = "axAcroPDF1";
			this.axAcroPDF1.TabIndex = 0;
			// 
			// statusBar1
			// 
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.TabIndex = 1;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuFile, this.menuToolbox, this.menuOptions, this.menuLanguage});
			this.menuFile.MenuItems.Add(this.menuOpen);
			this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
			this.menuToolbox.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuPDFSelect, this.menuWatermark, this.menuBackground});
			this.menuPDFSelect.Click += new System.EventHandler(this.menuPDFSelect_Click);
			this.menuWatermark.Click += new System.EventHandler(this.menuWatermark_Click);
			this.menuBackground.Click += new System.EventHandler(this.menuBackground_Click);
			// 
			// menuOptions: the output formats 1 to 4 come first, in that order
			// 
			this.menuOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuPDF, this.menuFlatten, this.menuFDF, this.menuXFDF,
				this.menuSeparator, this.menuPreview, this.menuEmail, this.menuDebug});
			this.menuPDF.Checked = true;
			this.menuPDF.RadioCheck = true;
			this.menuPDF.Click += new System.EventHandler(this.menuFormat_Click);
			this.menuFlatten.RadioCheck = true;
			this.menuFlatten.Click += new System.EventHandler(this.menuFormat_Click);
			this.menuFDF.RadioCheck = true;
			this.menuFDF.Click += new System.EventHandler(this.menuFormat_Click);
			this.menuXFDF.RadioCheck = true;
			this.menuXFDF.Click += new System.EventHandler(this.menuFormat_Click);
			this.menuSeparator.Text = "-";
			this.menuPreview.Checked = true;
			this.menuPreview.Click += new System.EventHandler(this.menuCheck_Click);
			this.menuEmail.Click += new System.EventHandler(this.menuCheck_Click);
			this.menuDebug.Click += new System.EventHandler(this.menuDebug_Click);
			// 
			// menuLanguage: languages 1 to 3, in that order
			// 
			this.menuLanguage.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuEnglish, this.menuChineseTrad, this.menuChineseSimp});
			this.menuEnglish.Checked = true;
			this.menuEnglish.RadioCheck = true;
			this.menuEnglish.Text = "English";
			this.menuEnglish.Click += new System.EventHandler(this.menuLanguage_Click);
			this.menuChineseTrad.RadioCheck = true;
			this.menuChineseTrad.Text = "繁體中文";
			this.menuChineseTrad.Click += new System.EventHandler(this.menuLanguage_Click);
			this.menuChineseSimp.RadioCheck = true;
			this.menuChineseSimp.Text = "简体中文";
			this.menuChineseSimp.Click += new System.EventHandler(this.menuLanguage_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 560);
			this.Controls.Add(this.axAcroPDF1);
			this.Controls.Add(this.statusBar1);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "LorlaDex Form Filler";
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		// Initializes the GUI texts in the current UI culture
		private void UpdateUI()
		{
			menuFile.Text = m_ResourceManager.GetString("MenuFile");
			menuOpen.Text = m_ResourceManager.GetString("MenuOpen");
			menuToolbox.Text = m_ResourceManager.GetString("Toolbox");
			menuPDFSelect.Text = m_ResourceManager.GetString("MenuPDFSelect");
			menuWatermark.Text = m_ResourceManager.GetString("Water");
			menuBackground.Text = m_ResourceManager.GetString("MenuBackground");
			menuOptions.Text = m_ResourceManager.GetString("MenuOptions");
			menuPDF.Text = m_ResourceManager.GetString("MenuPDF");
			menuFlatten.Text = m_ResourceManager.GetString("MenuFlatten");
			menuFDF.Text = m_ResourceManager.GetString("MenuFDF");
			menuXFDF.Text = m_ResourceManager.GetString("MenuXFDF");
			menuPreview.Text = m_ResourceManager.GetString("preview");
			menuEmail.Text = m_ResourceManager.GetString("MenuEmail");
			menuDebug.Text = m_ResourceManager.GetString("MenuDebug");
			menuLanguage.Text = m_ResourceManager.GetString("MenuLanguage");
			statusBar1.Text = m_ResourceManager.GetString("StatusReady");
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// The server calls back into both windows, so both need their handles
			debugForm = new Debug();
			// Reading Handle creates the native window on the UI thread without showing it.
			IntPtr hDebug = debugForm.Handle;
			SubmitServer server = new SubmitServer(debugForm, this);
			Thread serverThread = new Thread(new ThreadStart(server.RunServer));
			serverThread.SetApartmentState(ApartmentState.STA);
			// The thread is a background thread, so on its own it does not keep the process alive.
			serverThread.IsBackground = true;
			serverThread.Start();
		}

		public void UpdateStatusMessage(string szMsg)
		{
			statusBar1.Text = szMsg;
		}

		public int GetOutputFormat()
		{
			return iOutputFormat;
		}

		public bool GetPreview()
		{
			return menuPreview.Checked;
		}

		public bool GetEmailAsAttachment()
		{
			return menuEmail.Checked;
		}

		public bool GetDebug()
		{
			return menuDebug.Checked;
		}

		public int GetLanguage()
		{
			return iLanguage;
		}

		public void MyBringToFront()
		{
			this.Activate();
		}

		// Shows a temp copy of the file, so that the submission names the copy and not the original
		public void LoadPDFFile(string strFileName)
		{
			// GetTempFileName creates a new empty file with a unique name, so the copy below must
			// overwrite it.
			string tmpFileName = Path.GetTempFileName();
			File.Copy(strFileName, tmpFileName, true);
			// The key is the name without its directory, so GetOrigFileName can find the entry
			// from a path given in another form.
			origFileNames[Path.GetFileName(tmpFileName)] = strFileName;
			origFileName = strFileName;
			axAcroPDF1.LoadFile(tmpFileName);
		}

		// strFileName is the temp copy's path in DOS form
		public string GetOrigFileName(string strFileName)
		{
			// Looks up the text after the last backslash, or the whole string if there is none.
			// For example, C:\Temp\tmp5.tmp looks up tmp5.tmp. An unknown name gives null, because
			// a Hashtable indexer returns null for a missing key.
			return (string)origFileNames[strFileName.Substring(strFileName.LastIndexOf("\\") + 1)];
		}

		private void menuOpen_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = m_ResourceManager.GetString("openTitle");
			dlg.Filter = "PDF files (*.pdf)|*.pdf";
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				LoadPDFFile(dlg.FileName);
			}
		}

		private void menuPDFSelect_Click(object sender, System.EventArgs e)
		{
			DeletePage dlg = new DeletePage();
			// The dialog gets a reference back to this window and the original path, not the
			// temporary copy.
			dlg.form2Result = this;
			dlg.textBoxSrcPath.Text = origFileName;
			dlg.ShowDialog(this);
		}

		private void menuWatermark_Click(object sender, System.EventArgs e)
		{
			ShowWatermark(true);
		}

		private void menuBackground_Click(object sender, System.EventArgs e)
		{
			ShowWatermark(false);
		}

		private void ShowWatermark(bool bWatermark)
		{
			Watermark dlg = new Watermark();
			dlg.PDFFileName = origFileName;
			dlg.iLanguage = GetLanguage();
			dlg.bWatermark = bWatermark;
			dlg.ShowDialog(this);
		}

		private void menuFormat_Click(object sender, System.EventArgs e)
		{
			// The clicked item's position plus one, so the four format items must stay first in
			// menuOptions. For example, menuFDF at index 2 gives format 3.
			iOutputFormat = ((MenuItem)sender).Index + 1;
			// Only the item at i = iOutputFormat - 1 stays checked.
			for (int i = 0; i < 4; i++)
			{
				menuOptions.MenuItems[i].Checked = (i + 1 == iOutputFormat);
			}
		}

		private void menuCheck_Click(object sender, System.EventArgs e)
		{
			((MenuItem)sender).Checked = !((MenuItem)sender).Checked;
		}

		private void menuDebug_Click(object sender, System.EventArgs e)
		{
			// Unchecking leaves the window as it is; only checking it shows the window.
			menuDebug.Checked = !menuDebug.Checked;
			if (menuDebug.Checked)
			{
				debugForm.Show();
			}
		}

		private void menuLanguage_Click(object sender, System.EventArgs e)
		{
			// For example, menuChineseSimp at index 2 gives language 3, which selects
			// m_Cultures[2], zh-CN.
			iLanguage = ((MenuItem)sender).Index + 1;
			for (int i = 0; i < 3; i++)
			{
				menuLanguage.MenuItems[i].Checked = (i + 1 == iLanguage);
			}
			// This sets only this thread's UI culture, so the resource lookups in UpdateUI, and in
			// dialogs created later on this thread, use it.
			Thread.CurrentThread.CurrentUICulture = m_Cultures[iLanguage - 1];
			UpdateUI();
		}
	}
}
