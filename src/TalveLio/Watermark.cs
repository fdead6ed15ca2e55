/*
 * Stamps a chosen PDF with a template PDF, or puts the template behind it, by running pdftk as a
 * child process. On load the form sets the UI culture from iLanguage and relabels its controls
 * from resources. It then lists the .pdf names from a per-language folder in a tree, under the
 * Ghostscript DLL folder or else the program folder. Selecting a tree node previews that template
 * in the embedded Acrobat control. Apply copies the input to a temp file, runs pdftk with stamp or
 * background depending on bWatermark, and waits for it to finish. It then copies the result to the
 * chosen output and can open it in Adobe Reader.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;
using iTextSharp.text.pdf;

/// <summary>
/// Marshalled as ANSI with fields in declaration order for the CreateProcess import; callers pass
/// it zero-initialized, so every field keeps its default.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public struct STARTUPINFO
{
	public uint cb;
	public string lpReserved;
	public string lpDesktop;
	public string lpTitle;
	public uint dwX;
	public uint dwY;
	public uint dwXSize;
	public uint dwYSize;
	public uint dwXCountChars;
	public uint dwYCountChars;
	public uint dwFillAttribute;
	public uint dwFlags;
	public short wShowWindow;
	public short cbReserved2;
	public IntPtr lpReserved2;
	public IntPtr hStdInput;
	public IntPtr hStdOutput;
	public IntPtr hStdError;
}

[StructLayout(LayoutKind.Sequential)]
public struct SECURITY_ATTRIBUTES
{
    public int length;
    public IntPtr lpSecurityDescriptor;
    public bool bInheritHandle;
}

/// <summary>
/// Filled by CreateProcess with the new process and thread handles and IDs; whoever keeps the
/// handles closes them with CloseHandle.
/// </summary>
public struct PROCESS_INFORMATION    
{    
    public IntPtr hProcess;    
    public IntPtr hThread;    
    public uint dwProcessId;    
    public uint dwThreadId;    
}

namespace TalveLio
{
	public class Watermark : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds one root node with the template names as children; AfterSelect drives the preview
		/// in axAcroPDF1.
		/// </summary>
		private System.Windows.Forms.TreeView treeViewWatermark;
		private System.Windows.Forms.Button Apply;
		private System.Windows.Forms.Panel panel1;

		/// <summary>
		/// Read once in Watermark_Load: 2 selects zh-TW, 3 selects zh-CN, and any other value
		/// selects en-US.
		/// </summary>
		public int iLanguage=1;
		/// <summary>
		/// True makes the root node the "Water" label and runs pdftk with stamp; false uses the
		/// "Back" label and pdftk background.
		/// </summary>
		public bool bWatermark=false;

		/// <summary>
		/// ActiveX Acrobat viewer inside panel1 that shows the selected template as a single fitted
		/// page.
		/// </summary>
		private AxAcroPDFLib.AxAcroPDF axAcroPDF1;
		private System.Windows.Forms.GroupBox groupBoxInput;
		private System.Windows.Forms.TextBox textBoxInputFile;
		private System.Windows.Forms.Button buttonBrowseInput;
		private System.Windows.Forms.GroupBox groupBoxOutput;
		private System.Windows.Forms.TextBox textBoxOutputFile;
		private System.Windows.Forms.Button buttonBrowseOutput;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.CheckBox checkBoxPreview;

		/// <summary>
		/// Each GetString call resolves against the thread's CurrentUICulture at that moment, so
		/// the culture has to be set before strings are read.
		/// </summary>
		private ResourceManager m_ResourceManager =
			new ResourceManager("TalveLio.MyResource",
			System.Reflection.Assembly.GetExecutingAssembly());

		private CultureInfo m_EnglishCulture =
			new System.Globalization.CultureInfo("en-US");

		private CultureInfo m_ChineseSimpCulture =
			new System.Globalization.CultureInfo("zh-CN");

		private CultureInfo m_ChineseTradCulture =
			new System.Globalization.CultureInfo("zh-TW");

		private System.Windows.Forms.Button Cancel;
		/// <summary>
		/// Set by the caller before the form loads; Watermark_Load copies it into the input box.
		/// </summary>
		public string PDFFileName="";

		/// <summary>
		/// Caption for every warning box shown by this form.
		/// </summary>
		static string szTitle="LorlaDex Form Filler";

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		//
		// Watermark Constructor
		//
		public Watermark()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		//
		// Clean up any resources being used.
		//
		protected override void Dispose( bool disposing )
		{
			axAcroPDF1 = null;
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		//
		// CreateProcess
		//
		[DllImport("kernel32.dll")]
		static extern bool CreateProcess(string lpApplicationName, string lpCommandLine,
			IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,bool bInheritHandles,
			uint dwCreationFlags,IntPtr lpEnvironment,string lpCurrentDirectory,
			ref STARTUPINFO lpStartupInfo,out PROCESS_INFORMATION lpProcessInformation);

		//
		// GetModuleFileName
		//
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		private static extern int GetModuleFileName(int hModule, 
			System.Text.StringBuilder strFullPath, int nSize);

		//
		// WaitForSingleObject
		//
		[DllImport("kernel32.dll")]
		static extern UInt32 WaitForSingleObject(IntPtr hObject,UInt32 dwMilliseconds);

		//
		// CloseHandle
		//
		[DllImport("kernel32.dll")]
		static extern int CloseHandle(IntPtr hObject);

		//
		// GetAdobeReaderPath
		//
		private String GetAdobeReaderPath()
		{
			String lpathName;
			String theFile="AcroRd32.exe";
			String strPath="";

			// Get the registry subkey.
			RegistryKey rk=Registry.ClassesRoot;
			// The default value of the open verb's command key holds the quoted reader command
			// line; a missing key yields an empty path.
			rk=rk.OpenSubKey("AcroExch.Document.7\\shell\\open\\command",false);
			if(rk==null) return strPath;
			lpathName=rk.GetValue("").ToString();
			// Remove(0,1) drops the leading quote: "D:\R\AcroRd32.exe" "%1" becomes
			// D:\R\AcroRd32.exe" "%1", where AcroRd32.exe is found at index 5.
			String strFullPath=lpathName.Remove(0,1);
			int index=strFullPath.IndexOf(theFile);
			// When the open verb does not name AcroRd32.exe, the read verb's command is tried the
			// same way.
			if(index<0){
				rk=Registry.ClassesRoot;
				rk=rk.OpenSubKey("AcroExch.Document.7\\shell\\read\\command",false);
				if(rk==null) return strPath;
				lpathName=rk.GetValue("").ToString();
				strFullPath=lpathName.Remove(0,1);
				index=strFullPath.IndexOf(theFile);
			}
			if(index>=0){
				// Cuts everything from the executable name onward and re-appends the name, so
				// index 5 above leaves D:\R\ and then D:\R\AcroRd32.exe.
				strPath=strFullPath.Remove(index,strFullPath.Length-index);
				strPath+=theFile;
			}
			// Close the key.
			rk.Close();  
			return strPath;
		}

		//
		// InvokeAdobeReader
		//
		public void InvokeAdobeReader(String theFileName)
		{
			PROCESS_INFORMATION pinfo;
			STARTUPINFO sinfo = new STARTUPINFO();   

			String lpathName=GetAdobeReaderPath();
			// Both the reader path and the file are quoted so that paths with spaces stay single
			// arguments.
			String cmdLine="\"" + lpathName + "\" \"" +theFileName + "\"";

			// With a null application name, CreateProcess takes the first quoted token of cmdLine
			// as the executable; the reader is started without waiting for it.
			CreateProcess(null,cmdLine,IntPtr.Zero,IntPtr.Zero,false,0,IntPtr.Zero,null,
				ref sinfo,out pinfo); 
		}

		//
		// GetGSPath
		//
		private String GetGSPath()
		{
			String lpathName;
			String theFile="gsdll32.dll";
			String strPath="";

			// Get the registry subkey.
			RegistryKey rk=Registry.LocalMachine;
			rk=rk.OpenSubKey("Software\\GPL Ghostscript\\8.56",false);
			if(rk!=null){
				// Returns the directory part of the GS_DLL value, trailing backslash included, so
				// D:\gs\bin\gsdll32.dll gives D:\gs\bin\; if the value lacks the DLL name, the
				// result is empty.
				lpathName=rk.GetValue("GS_DLL").ToString();
				int index=lpathName.IndexOf(theFile);
				if(index>=0) strPath=lpathName.Remove(index,lpathName.Length-index);
				rk.Close();  
			}
			return strPath;
		}

		#region Windows Form Designer generated code
		//
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		//
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Watermark));
			this.treeViewWatermark = new System.Windows.Forms.TreeView();
			this.Apply = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.axAcroPDF1 = new AxAcroPDFLib.AxAcroPDF();
			this.groupBoxInput = new System.Windows.Forms.GroupBox();
			this.buttonBrowseInput = new System.Windows.Forms.Button();
			this.textBoxInputFile = new System.Windows.Forms.TextBox();
			this.groupBoxOutput = new System.Windows.Forms.GroupBox();
			this.buttonBrowseOutput = new System.Windows.Forms.Button();
			this.textBoxOutputFile = new System.Windows.Forms.TextBox();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.checkBoxPreview = new System.Windows.Forms.CheckBox();
			this.Cancel = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).BeginInit();
			this.groupBoxInput.SuspendLayout();
			this.groupBoxOutput.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeViewWatermark
			// 
			this.treeViewWatermark.ImageIndex = -1;
			this.treeViewWatermark.Location = new System.Drawing.Point(8, 120);
			this.treeViewWatermark.Name = "treeViewWatermark";
			this.treeViewWatermark.SelectedImageIndex = -1;
			this.treeViewWatermark.Size = new System.Drawing.Size(208, 312);
			this.treeViewWatermark.TabIndex = 0;
			this.treeViewWatermark.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.LoadSelectItem);
			// 
			// Apply
			// 
			this.Apply.Location = new System.Drawing.Point(328, 448);
			this.Apply.Name = "Apply";
			this.Apply.Size = new System.Drawing.Size(72, 24);
			this.Apply.TabIndex = 1;
			this.Apply.Text = "&Apply";
			this.Apply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.axAcroPDF1);
			this.panel1.Location = new System.Drawing.Point(224, 120);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(264, 312);
			this.panel1.TabIndex = 4;
			// 
			// axAcroPDF1
			// 
			this.axAcroPDF1.ContainingControl = this;
			this.axAcroPDF1.Enabled = true;
			this.axAcroPDF1.Location = new System.Drawing.Point(8, 8);
			this.axAcroPDF1.Name = "axAcroPDF1";
			this.axAcroPDF1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axAcroPDF1.OcxState")));
			this.axAcroPDF1.Size = new System.Drawing.Size(248, 296);
			this.axAcroPDF1.TabIndex = 0;
			// 
			// groupBoxInput
			// 
			this.groupBoxInput.Controls.Add(this.buttonBrowseInput);
			this.groupBoxInput.Controls.Add(this.textBoxInputFile);
			this.groupBoxInput.Location = new System.Drawing.Point(8, 8);
			this.groupBoxInput.Name = "groupBoxInput";
			this.groupBoxInput.Size = new System.Drawing.Size(480, 48);
			this.groupBoxInput.TabIndex = 5;
			this.groupBoxInput.TabStop = false;
			this.groupBoxInput.Text = "Input File:";
			// 
			// buttonBrowseInput
			// 
			this.buttonBrowseInput.Location = new System.Drawing.Point(392, 16);
			this.buttonBrowseInput.Name = "buttonBrowseInput";
			this.buttonBrowseInput.Size = new System.Drawing.Size(72, 24);
			this.buttonBrowseInput.TabIndex = 1;
			this.buttonBrowseInput.Text = "Browse";
			this.buttonBrowseInput.Click += new System.EventHandler(this.buttonBrowseInput_Click);
			// 
			// textBoxInputFile
			// 
			this.textBoxInputFile.Location = new System.Drawing.Point(8, 16);
			this.textBoxInputFile.Name = "textBoxInputFile";
			this.textBoxInputFile.Size = new System.Drawing.Size(376, 20);
			this.textBoxInputFile.TabIndex = 0;
			this.textBoxInputFile.Text = "";
			// 
			// groupBoxOutput
			// 
			this.groupBoxOutput.Controls.Add(this.buttonBrowseOutput);
			this.groupBoxOutput.Controls.Add(this.textBoxOutputFile);
			this.groupBoxOutput.Location = new System.Drawing.Point(8, 64);
			this.groupBoxOutput.Name = "groupBoxOutput";
			this.groupBoxOutput.Size = new System.Drawing.Size(480, 48);
			this.groupBoxOutput.TabIndex = 6;
			this.groupBoxOutput.TabStop = false;
			this.groupBoxOutput.Text = "Output File:";
			// 
			// buttonBrowseOutput
			// 
			this.buttonBrowseOutput.Location = new System.Drawing.Point(392, 16);
			this.buttonBrowseOutput.Name = "buttonBrowseOutput";
			this.buttonBrowseOutput.Size = new System.Drawing.Size(72, 24);
			this.buttonBrowseOutput.TabIndex = 1;
			this.buttonBrowseOutput.Text = "Browse";
			this.buttonBrowseOutput.Click += new System.EventHandler(this.buttonBrowseOutput_Click);
			// 
			// textBoxOutputFile
			// 
			this.textBoxOutputFile.Location = new System.Drawing.Point(8, 16);
			this.textBoxOutputFile.Name = "textBoxOutputFile";
			this.textBoxOutputFile.Size = new System.Drawing.Size(376, 20);
			this.textBoxOutputFile.TabIndex = 0;
			this.textBoxOutputFile.Text = "";
			// 
			// checkBoxPreview
			// 
			this.checkBoxPreview.Checked = true;
			this.checkBoxPreview.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxPreview.Location = new System.Drawing.Point(8, 448);
			this.checkBoxPreview.Name = "checkBoxPreview";
			this.checkBoxPreview.Size = new System.Drawing.Size(120, 24);
			this.checkBoxPreview.TabIndex = 7;
			this.checkBoxPreview.Text = "Preview Output";
			// 
			// Cancel
			// 
			this.Cancel.Location = new System.Drawing.Point(416, 448);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(64, 24);
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "&Cancel";
			this.Cancel.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// Watermark
			// 
			this.AcceptButton = this.Apply;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(496, 482);
			this.Controls.Add(this.checkBoxPreview);
			this.Controls.Add(this.groupBoxOutput);
			this.Controls.Add(this.groupBoxInput);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.Apply);
			this.Controls.Add(this.treeViewWatermark);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Watermark";
			this.Text = "Toolbox";
			this.Load += new System.EventHandler(this.Watermark_Load);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).EndInit();
			this.groupBoxInput.ResumeLayout(false);
			this.groupBoxOutput.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		//
		// UpdateUI
		//
		private void UpdateUI()
		{
			// Every label is looked up under whatever UI culture the thread has when this runs.
			this.groupBoxInput.Text=m_ResourceManager.GetString("groupInput");
			this.groupBoxOutput.Text=m_ResourceManager.GetString("groupOutput");
			this.buttonBrowseInput.Text=m_ResourceManager.GetString("buttonBrowse");
			this.buttonBrowseOutput.Text=m_ResourceManager.GetString("buttonBrowse");
			this.checkBoxPreview.Text=m_ResourceManager.GetString("preview");
			this.Apply.Text=m_ResourceManager.GetString("apply");
			this.Cancel.Text=m_ResourceManager.GetString("cancel");
			this.Text=m_ResourceManager.GetString("Toolbox");
		}

		//
		// Watermark_Load
		//
		private void Watermark_Load(object sender, System.EventArgs e)
		{
			TreeNode rootNode;
			String lpath;
			String strPath="";

			// Get the Ghostscript path from the registry
			strPath=GetGSPath();
			// Application.StartupPath is the base folder when no Ghostscript registry path is
			// found.
			if(strPath==null || strPath=="") strPath=GetCurrentDirectory();

			//
			// Use ResourceManager to load the string resource from files
			//
			if(iLanguage==2){
				UpdateUI();
				lpath=strPath+"\\zh-TW\\";
				Thread.CurrentThread.CurrentUICulture=m_ChineseTradCulture;
			}
			else if(iLanguage==3){
				Thread.CurrentThread.CurrentUICulture=m_ChineseSimpCulture;
				UpdateUI();
				lpath=strPath+"\\zh-CN\\";
			}
			else{
				Thread.CurrentThread.CurrentUICulture=m_EnglishCulture;
				UpdateUI();
				lpath=strPath+"\\en-US\\";
			}

			// GetFiles throws DirectoryNotFoundException when the language folder is missing.
			DirectoryInfo directory = new DirectoryInfo(lpath);
			FileInfo[] files = directory.GetFiles();

			//
			// Load watermark file
			//
			if(bWatermark){
				rootNode=this.treeViewWatermark.Nodes.Add(m_ResourceManager.GetString("Water"));
				foreach(FileInfo file in files) {
					// Any name containing .pdf matches, case-sensitively; the last four characters
					// are then cut, so Draft.pdf is listed as Draft.
					if(file.Name.IndexOf(".pdf")!=-1){    
						String lfileName=file.Name.Remove(file.Name.Length-4,4);
						rootNode.Nodes.Add(lfileName);
					}
				}
			}
			//
			// Load background file
			//
			else{
				// Same listing as the watermark branch, under the background root label.
				rootNode=this.treeViewWatermark.Nodes.Add(m_ResourceManager.GetString("Back"));
				foreach(FileInfo file in files) {
					if(file.Name.IndexOf(".pdf")!=-1){    
						String lfileName=file.Name.Remove(file.Name.Length-4,4);
						rootNode.Nodes.Add(lfileName);
					}
				}
			}
			// Focus on 1st selected item
			treeViewWatermark.SelectedNode=rootNode.Nodes[0];
			// Set input path from main program
			this.textBoxInputFile.Text=PDFFileName;
		}

		//
		// SelectItemFileName
		//
		private String SelectItemFileName()
		{
			TreeNode selectedNode;
			String strFile="";
			String strPath="";

			// Get program path from regisry entry
			strPath=GetGSPath();
			if(strPath==null||strPath=="") strPath=GetCurrentDirectory();
			// Uses the same base-folder fallback as Watermark_Load, so preview and Apply resolve
			// templates alike.
			selectedNode=treeViewWatermark.SelectedNode;

			// Build the PDF path of the selected item
			if (!(selectedNode.Text.Equals("Watermark") || selectedNode.Text.Equals("Stamper")))
				strFile=strPath + "\\"
					+ m_ResourceManager.GetString("path") 
					+ selectedNode.Text + ".pdf";
			else
				strFile="";
			return strFile;
		}

		//
		// LoadSelectItem
		//
		private void LoadSelectItem(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			String lfileName="";

			// Get PDF path of the selected item
			lfileName=SelectItemFileName();
			// Selecting a root node yields no file, so the current preview stays.
			if(lfileName==null || lfileName=="") return;

			// Load and set appearances of PDF document
			axAcroPDF1.LoadFile(lfileName);
			// These view settings are applied after LoadFile so that the loaded document shows as
			// a bare single page fitted to the panel.
			axAcroPDF1.setShowToolbar(false);
			axAcroPDF1.setShowScrollbars(false);
			axAcroPDF1.setPageMode("none");
			axAcroPDF1.setView("Fit"); 
			axAcroPDF1.setLayoutMode("SinglePage");
		} 

		//
		// buttonClose_Click
		//
		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		//
		// buttonApply_Click
		//
		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			String cmd;
			String strPath="";
			String InputFile="";
			String OutputFile="";
			String lfileName="";

			// Check input & output path for watermark/stamper
			InputFile=this.textBoxInputFile.Text;
			InputFile=InputFile.Trim();
			if(InputFile==null || InputFile==""){
				System.Windows.Forms.MessageBox.Show(m_ResourceManager.GetString("MsgInput"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.textBoxInputFile.Focus();
				return;
			}
			if(!File.Exists(InputFile)){
				System.Windows.Forms.MessageBox.Show(m_ResourceManager.GetString("MsgFileNotExist"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.textBoxInputFile.Focus();
				return;
			}
			// GetTempFileName already creates an empty file, so the copy must overwrite it; pdftk
			// reads this copy, not the user's path.
			String pdftkInputFile=System.IO.Path.GetTempFileName();
			File.Copy(InputFile,pdftkInputFile,true);

			String pdftkOutputFile=System.IO.Path.GetTempFileName();
			// The output temp file is deleted so that its existence after pdftk runs marks success
			// in the check below.
			if(File.Exists(pdftkOutputFile)){
				File.Delete(pdftkOutputFile);
			}
			OutputFile=this.textBoxOutputFile.Text;
			OutputFile=OutputFile.Trim();
			if(OutputFile==null || OutputFile==""){
				System.Windows.Forms.MessageBox.Show(m_ResourceManager.GetString("MsgOutput"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this.textBoxOutputFile.Focus();
				return;
			}
			// Get Ghostscript path from registry entry
			strPath=GetGSPath();
			if(strPath==null ||strPath=="") strPath=GetCurrentDirectory();

			// Get Format PDF path
			lfileName=SelectItemFileName();

			// Generate command string for pdftk
			if(bWatermark)
				cmd="\"" + strPath + "\\pdftk.exe\" \""  
					+ pdftkInputFile + "\" stamp \"" 
					+ lfileName +"\" output \"" 
					+ pdftkOutputFile + "\"";
			else
				cmd="\"" + strPath + "\\pdftk.exe\" \""  
					+ pdftkInputFile + "\" background \"" 
					+ lfileName +"\" output \""
					+ pdftkOutputFile + "\"";

			// Invoke pdftk
			STARTUPINFO sinfo = new STARTUPINFO();
			PROCESS_INFORMATION info = new PROCESS_INFORMATION();
			// pdftk runs with the base folder as its working directory; if CreateProcess returns
			// false, nothing is copied and the form still closes.
			if(CreateProcess(null,cmd,IntPtr.Zero,IntPtr.Zero,false,0,IntPtr.Zero,strPath,
				ref sinfo,out info)){
				WaitForSingleObject(info.hProcess,0xFFFFFFFF); // INFINITE: until pdftk has written the output
				// Both the process and thread handles from PROCESS_INFORMATION are released once
				// pdftk has exited.
				CloseHandle(info.hProcess);    
				CloseHandle(info.hThread);

				// pdftk writes no output when it fails, as on an encrypted input
				if(!File.Exists(pdftkOutputFile)){
					System.Windows.Forms.MessageBox.Show(m_ResourceManager.GetString("MsgFailConvert"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// Copy temp file to output file
				File.Copy(pdftkOutputFile,OutputFile,true);

				// Invoke Acrobat PDF reader
				if(checkBoxPreview.Checked)
					InvokeAdobeReader(OutputFile);
			}
			// Close watermark dialog
			this.Close();
		}

		//
		// buttonBrowseInput_Click
		//
		private void buttonBrowseInput_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog theDialog = new OpenFileDialog();
			theDialog.Title = m_ResourceManager.GetString("openTitle");
			theDialog.Filter = "All files (*.*)|*.*|PDF files (*.pdf)|*.pdf";
			// FilterIndex is 1-based, so 2 preselects the PDF filter.
			theDialog.FilterIndex = 2;
			// RestoreDirectory puts the process's current directory back after the dialog closes.
			theDialog.RestoreDirectory = true;

			if(theDialog.ShowDialog() == DialogResult.OK)
			{
				// Display selected file
				this.textBoxInputFile.Text = theDialog.FileName;
			}
		}

		//
		// buttonBrowseOutput_Click
		//
		private void buttonBrowseOutput_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog theDialog = new SaveFileDialog();
			theDialog.Filter = "PDF files (*.pdf)|*.pdf";
			theDialog.Title = m_ResourceManager.GetString("saveTitle");
			// Only an OK result replaces the output path; Cancel leaves the box unchanged.
			DialogResult result = theDialog.ShowDialog();
			theDialog.CheckFileExists=false;
			if(result == DialogResult.OK)
			{
				// Display selected file
				this.textBoxOutputFile.Text = theDialog.FileName;
			}
		}

		//
		// public GetCurrentDirectory
		//
		public string GetCurrentDirectory()
		{
			// The folder of the running executable, used as the base path whenever the Ghostscript
			// lookup returns empty.
			return(Application.StartupPath);
		}

	} // end of watermark class
} // end of namespace
