/*
 * Builds a dialog that writes a new PDF holding either every page of a source PDF except a typed
 * list of pages, or only the typed pages. A list such as "1,3-5" is split on commas and turned by
 * Action into a per-page mark array, from which buttonOK_Click builds the page string given to
 * iTextSharp's PdfReader.SelectPages before a PdfStamper writes the output. TestPDFPath probes the
 * source for user and owner passwords and sets the bRequirePass and bRequireOwnerPass flags read
 * later. When owner rights are missing, the file is first decrypted into a temporary copy by
 * running pdftk.exe. An optional preview panel, shown by widening the form, displays pages in an
 * embedded Acrobat control, and the finished file is handed to form2Result.LoadPDFFile.
 */
namespace TalveLio
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using AxAcroPDFLib;
    using System.Diagnostics;

    using System.IO;
    using System.Resources;
    using System.Globalization;

    using iTextSharp.text;
    using iTextSharp.text.pdf;

    /// <summary>
	/// Dialog for deleting or selecting a range of pages of a PDF file.
	/// </summary>
	public class DeletePage : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox textBoxSrcPath;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonBrowseSrc;
		private System.Windows.Forms.Button buttonBrowseDst;
		private System.Windows.Forms.TextBox textBoxDstPath;
		private System.Windows.Forms.RadioButton radioButtonDelete;
		private System.Windows.Forms.RadioButton radioButtonSelect;
		private System.Windows.Forms.TextBox textBoxDeleteRange;
		private System.Windows.Forms.TextBox textBoxSelectRange;
		private System.Windows.Forms.GroupBox groupBox1;
        private AxAcroPDFLib.AxAcroPDF axAcroPDF1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxPreviewPageNo;

        // Initializing ResourceManager
        private System.Resources.ResourceManager m_ResourceManager = new System.Resources.ResourceManager("TalveLio.MyResource",
                                                                                                               System.Reflection.Assembly.GetExecutingAssembly());

        // Initializing Culture information
        private System.Globalization.CultureInfo m_EnglishCulture = new System.Globalization.CultureInfo("en-US");
        private System.Globalization.CultureInfo m_ChineseSimpCulture = new System.Globalization.CultureInfo("zh-CN");
        private System.Globalization.CultureInfo m_ChineseTradCulture = new System.Globalization.CultureInfo("zh-TW");


        /// <summary>
        /// Password for the source file. TestPDFPath fills it only while it is empty or null, so
        /// once a check returns a password, later checks on any path reuse it instead of asking
        /// again.
        /// </summary>
        public String pwd_text = "";
        /// <summary>
        /// Set by TestPDFPath: false when the source opens without a password, true when opening
        /// fails or the path does not end in ".pdf".
        /// </summary>
        public bool bRequirePass = false;
        /// <summary>
        /// Set by TestPDFPath when the file opens but cannot be stamped, or opens with the user
        /// password but without full permissions; buttonOK_Click then decrypts through pdftk before
        /// selecting pages.
        /// </summary>
        private bool bRequireOwnerPass = false;

        /// <summary>
        /// Main window that receives the finished file through LoadPDFFile. It has to be assigned
        /// by whoever opens this dialog before Confirm can finish either action.
        /// </summary>
        public Form1 form2Result;
        /// <summary>
        /// Tracks whether the preview area is currently shown. preview_CheckedChanged toggles on
        /// this flag rather than on preview.Checked, so the form is grown and shrunk in strict
        /// alternation.
        /// </summary>
        private bool p_show = false;
        private System.Windows.Forms.Panel panel2;
        public System.Windows.Forms.CheckBox preview;
        public System.Windows.Forms.Label label4;

        /// <summary>
        /// Form size after the latest preview toggle. DeletePage_Load and preview_CheckedChanged
        /// recompute it by subtracting or adding 340 by 180 pixels.
        /// </summary>
        public int iWidth = 0;
        public int iHeight = 0;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
		public DeletePage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Has to run after InitializeComponent, because it writes into controls that
            // InitializeComponent creates; it overwrites the designer's English captions.
            UpdateUI();
		}

		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            axAcroPDF1 = null;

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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DeletePage));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxSrcPath = new System.Windows.Forms.TextBox();
            this.buttonBrowseSrc = new System.Windows.Forms.Button();
            this.textBoxDeleteRange = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonBrowseDst = new System.Windows.Forms.Button();
            this.textBoxDstPath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxSelectRange = new System.Windows.Forms.TextBox();
            this.radioButtonDelete = new System.Windows.Forms.RadioButton();
            this.radioButtonSelect = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.axAcroPDF1 = new AxAcroPDFLib.AxAcroPDF();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBoxPreviewPageNo = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.preview = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Input File:";
            // 
            // textBoxSrcPath
            // 
            this.textBoxSrcPath.Location = new System.Drawing.Point(104, 16);
            this.textBoxSrcPath.Name = "textBoxSrcPath";
            this.textBoxSrcPath.Size = new System.Drawing.Size(216, 20);
            this.textBoxSrcPath.TabIndex = 1;
            this.textBoxSrcPath.Text = "";
            this.textBoxSrcPath.TextChanged += new System.EventHandler(this.textBoxSrcPath_TextChanged);
            // 
            // buttonBrowseSrc
            // 
            this.buttonBrowseSrc.Location = new System.Drawing.Point(328, 16);
            this.buttonBrowseSrc.Name = "buttonBrowseSrc";
            this.buttonBrowseSrc.TabIndex = 2;
            this.buttonBrowseSrc.Text = "Browse";
            this.buttonBrowseSrc.Click += new System.EventHandler(this.buttonBrowseSrc_Click);
            // 
            // textBoxDeleteRange
            // 
            this.textBoxDeleteRange.Location = new System.Drawing.Point(168, 24);
            this.textBoxDeleteRange.Name = "textBoxDeleteRange";
            this.textBoxDeleteRange.Size = new System.Drawing.Size(136, 20);
            this.textBoxDeleteRange.TabIndex = 3;
            this.textBoxDeleteRange.Text = "";
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(232, 200);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 24);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "Confirm";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(312, 200);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // buttonBrowseDst
            // 
            this.buttonBrowseDst.Location = new System.Drawing.Point(328, 56);
            this.buttonBrowseDst.Name = "buttonBrowseDst";
            this.buttonBrowseDst.TabIndex = 9;
            this.buttonBrowseDst.Text = "Browse";
            this.buttonBrowseDst.Click += new System.EventHandler(this.buttonBrowseDst_Click);
            // 
            // textBoxDstPath
            // 
            this.textBoxDstPath.Location = new System.Drawing.Point(104, 56);
            this.textBoxDstPath.Name = "textBoxDstPath";
            this.textBoxDstPath.Size = new System.Drawing.Size(216, 20);
            this.textBoxDstPath.TabIndex = 8;
            this.textBoxDstPath.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 23);
            this.label3.TabIndex = 7;
            this.label3.Text = "Output File:";
            // 
            // textBoxSelectRange
            // 
            this.textBoxSelectRange.Location = new System.Drawing.Point(168, 56);
            this.textBoxSelectRange.Name = "textBoxSelectRange";
            this.textBoxSelectRange.Size = new System.Drawing.Size(140, 20);
            this.textBoxSelectRange.TabIndex = 12;
            this.textBoxSelectRange.Text = "";
            // 
            // radioButtonDelete
            // 
            this.radioButtonDelete.Location = new System.Drawing.Point(16, 24);
            this.radioButtonDelete.Name = "radioButtonDelete";
            this.radioButtonDelete.Size = new System.Drawing.Size(144, 24);
            this.radioButtonDelete.TabIndex = 13;
            this.radioButtonDelete.Text = "Delete a range of Page:";
            this.radioButtonDelete.CheckedChanged += new System.EventHandler(this.radioButtonDelete_CheckedChanged);
            // 
            // radioButtonSelect
            // 
            this.radioButtonSelect.Location = new System.Drawing.Point(16, 56);
            this.radioButtonSelect.Name = "radioButtonSelect";
            this.radioButtonSelect.Size = new System.Drawing.Size(144, 24);
            this.radioButtonSelect.TabIndex = 14;
            this.radioButtonSelect.Text = "Select a range of Page:";
            this.radioButtonSelect.CheckedChanged += new System.EventHandler(this.radioButtonSelect_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonSelect);
            this.groupBox1.Controls.Add(this.radioButtonDelete);
            this.groupBox1.Controls.Add(this.textBoxDeleteRange);
            this.groupBox1.Controls.Add(this.textBoxSelectRange);
            this.groupBox1.Location = new System.Drawing.Point(8, 88);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(384, 96);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Action";
            // 
            // axAcroPDF1
            // 
            this.axAcroPDF1.ContainingControl = this;
            this.axAcroPDF1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axAcroPDF1.Enabled = true;
            this.axAcroPDF1.Location = new System.Drawing.Point(0, 0);
            this.axAcroPDF1.Name = "axAcroPDF1";
            this.axAcroPDF1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axAcroPDF1.OcxState")));
            this.axAcroPDF1.Size = new System.Drawing.Size(332, 332);
            this.axAcroPDF1.TabIndex = 16;
            // 
            // panel1
            // 
            this.panel1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right);
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.axAcroPDF1);
            this.panel1.Location = new System.Drawing.Point(408, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(336, 336);
            this.panel1.TabIndex = 17;
            // 
            // textBoxPreviewPageNo
            // 
            this.textBoxPreviewPageNo.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.textBoxPreviewPageNo.Location = new System.Drawing.Point(192, 48);
            this.textBoxPreviewPageNo.Name = "textBoxPreviewPageNo";
            this.textBoxPreviewPageNo.Size = new System.Drawing.Size(32, 20);
            this.textBoxPreviewPageNo.TabIndex = 18;
            this.textBoxPreviewPageNo.Text = "";
            this.textBoxPreviewPageNo.TextChanged += new System.EventHandler(this.textBoxPreviewPageNo_TextChanged);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.label2.Location = new System.Drawing.Point(97, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 23);
            this.label2.TabIndex = 19;
            this.label2.Text = "Page Preview:";
            // 
            // preview
            // 
            this.preview.Location = new System.Drawing.Point(8, 200);
            this.preview.Name = "preview";
            this.preview.TabIndex = 20;
            this.preview.Text = "Preview";
            this.preview.CheckedChanged += new System.EventHandler(this.preview_CheckedChanged);
            // 
            // panel2
            // 
            this.panel2.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.textBoxPreviewPageNo);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Location = new System.Drawing.Point(408, 344);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(336, 80);
            this.panel2.TabIndex = 21;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(320, 16);
            this.label4.TabIndex = 20;
            // 
            // DeletePage
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(752, 430);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.preview);
            this.Controls.Add(this.textBoxDstPath);
            this.Controls.Add(this.textBoxSrcPath);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonBrowseDst);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonBrowseSrc);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DeletePage";
            this.Text = "Page Selection";
            this.Load += new System.EventHandler(this.DeletePage_Load);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion 
        // Initializes the GUI components         

        private void UpdateUI()
        {

            // ResourceManager.GetString looks up the current UI culture, so these captions follow
            // the thread's UI language and fall back to the neutral resources.
            label1.Text = m_ResourceManager.GetString("groupInput");
            label3.Text = m_ResourceManager.GetString("groupOutput");
            label2.Text = m_ResourceManager.GetString("pagePreview");

            buttonBrowseSrc.Text = m_ResourceManager.GetString("buttonBrowse");

            buttonBrowseDst.Text = m_ResourceManager.GetString("buttonBrowse");

            groupBox1.Text = m_ResourceManager.GetString("Action");

            radioButtonDelete.Text = m_ResourceManager.GetString("deleteRange");
            radioButtonSelect.Text = m_ResourceManager.GetString("selectRange");

            preview.Text = m_ResourceManager.GetString("preview");

            buttonOK.Text = m_ResourceManager.GetString("apply");

            buttonCancel.Text = m_ResourceManager.GetString("cancel");

            this.Text = m_ResourceManager.GetString("MenuPDFSelect");

        }

        /// <summary>
        /// Reads the default value of the shell open command registered for AcroExch.Document and
        /// reports true when it mentions "Acrobat 5.0". LoadSelectItem shows a preview only when
        /// this returns false.
        /// </summary>
        private static bool IsAcrobat5Exist()
        {
            string res;
            string strPos = "Acrobat 5.0";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot;
            key = key.OpenSubKey(@"AcroExch.Document\shell\open\command", false);
            if (key != null)
            {
                res = key.GetValue("").ToString();
                key.Close();
                int iPos = res.IndexOf(strPos);
                // The match must start after index 0. A command string that begins with the
                // searched text counts as no match.
                if (iPos > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Caption used for every message box this dialog shows.
        /// </summary>
        private static string szTitle = "LorlaDex Form Filler";
		private void DeletePage_Load(object sender, System.EventArgs e)
		{
            // The designer lays the form out with the preview area included, so loading removes
            // 340 by 180 pixels to hide the panels. preview_CheckedChanged adds the same amounts
            // back.
            iWidth = this.Width - 340;
            iHeight = this.Height - 180;
            this.Width = iWidth;
            this.Height = iHeight;
            // Deletion is the default action, so only the delete range box starts enabled.
            radioButtonDelete.Checked = true;
            textBoxDeleteRange.Enabled = true;
            radioButtonSelect.Checked = false;
            textBoxSelectRange.Enabled = false;
            panel1.Hide();
            panel2.Hide();
		}

        /// <summary>
        /// Returns the folder of the Ghostscript DLL named under one fixed version key in the
        /// machine registry, or an empty string when that key is absent. buttonOK_Click looks for
        /// pdftk.exe in that folder.
        /// </summary>
        private string GetGSPath()
        {
            string res;
            string strPos = "gsdll32.dll";
            string szPath = "";

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey(@"Software\GPL Ghostscript\8.56", false);
            if(key!= null)
            {
                res = key.GetValue("GS_DLL").ToString();
                int iPos = res.IndexOf(strPos);
                // Cuts the DLL file name off the stored path. For example, "C:\gs\bin\gsdll32.dll"
                // becomes "C:\gs\bin\", and the caller then appends "\pdftk.exe".
                if (iPos >= 0) szPath = res.Remove(iPos, res.Length - iPos);
                key.Close();
            }
            return szPath;
        }

        private void buttonBrowseSrc_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open";
            dlg.Filter = "All files (*.*)|*.*|PDF files (*.pdf)|*.pdf";
            // Index 2 selects the second filter pair, so the dialog opens filtered to *.pdf.
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Setting the text raises textBoxSrcPath_TextChanged. With preview checked, that
                // handler already checks the password and loads page 1 before the call below loads
                // it again.
                textBoxSrcPath.Text = dlg.FileName;

                if (preview.Checked)
                {
                   LoadSelectItem(textBoxSrcPath.Text, 1);
                }
                
                String Str;
                Str = textBoxSrcPath.Text; 
                // Proposes an output name next to the source. For example, "report.pdf" gives
                // "report-2.pdf". The match is case-sensitive, so for "REPORT.PDF" the output box
                // is left as it was.
                int iPos = Str.LastIndexOf(".pdf");

                if (iPos > 0)
                {
                    Str = Str.Substring(0, iPos) + "-2.pdf";
                    textBoxDstPath.Text = Str;
                }
            }
        }

        /// <summary>
        /// True when int.Parse accepts the text. Empty text, letters and values beyond the int
        /// range return false; surrounding spaces are accepted, so " 3" counts as numeric.
        /// </summary>
        public bool IsNumeric(String s)
        {
            try
            {
                int.Parse(s);
            }
            catch
            {
                return false;
            }

            return true;
        }

        // split is the values received from the TestBox
        public string[] Action(string[] split, int lastPage)
        {
            // Index equals page number, so the array has lastPage + 1 slots and slot 0 is not a
            // page. A page is marked with "Y", and unmarked slots stay null. For example, with
            // lastPage = 5 and split {"2", "4-5"}, slots 2, 4 and 5 are set.
            string[] inputPage = new string[lastPage + 1];
            
            for (int i = 0; i < split.Length; i++)
            {
                // Any token containing a hyphen is treated as a range. A bare negative number such
                // as "-3" therefore arrives here with an empty start and is reported as invalid.
                if (split[i].IndexOf("-") >= 0)
                {
                    string str;
                    int start;
                    int end;
                    int len;
                    int pagestart;
                    int pageend;

                    str = split[i].Substring(0, split[i].IndexOf("-"));
                    start = split[i].IndexOf("-");
                    len = split[i].Length;
                    // end is the length of the text after the hyphen. For "3-12": start = 1 and
                    // len = 4, so end = 2 and Substring(2, 2) gives "12".
                    end = len - start - 1;
                    // Either side that is empty or not an integer rejects the whole list. "3-"
                    // fails this way because the part after the hyphen is empty.
                    if (IsNumeric(str) == false || IsNumeric(split[i].Substring(start + 1, end)) == false)
                    {
                        MessageBox.Show(m_ResourceManager.GetString("MsgInvalidPage"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }
                    pagestart = Convert.ToInt32(str);
                    str = split[i].Substring(start + 1, end);
                    pageend = Convert.ToInt32(str);

                    // Only the upper bound is checked against the page count. A reversed range
                    // such as "5-2" passes, and the loop below then marks nothing.
                    if (pageend > lastPage)
                    {
                        inputPage = null;
                        MessageBox.Show(m_ResourceManager.GetString("MsgOutRange"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        textBoxSelectRange.Focus();
                        return null;
                    }
                    else
                    {
                        // Overlapping or repeated ranges just mark the same slots again, so
                        // duplicates collapse.
                        for (int j = pagestart; j <= pageend; j++)
                        {
                            inputPage[j] = "Y";
                        }
                    }
                }
                else
                {
                    if (IsNumeric(split[i]) == false)
                    {
                        inputPage = null;
                        MessageBox.Show(m_ResourceManager.GetString("MsgInvalidPage"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }
                    else
                    {
                        // Every failure path shows its own warning and returns null. The callers
                        // then also show MsgFailConvert and stop.
                        if (Convert.ToInt32(split[i]) > lastPage)
                        {
                            inputPage = null;
                            MessageBox.Show(m_ResourceManager.GetString("MsgOutRange"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            textBoxDeleteRange.Focus();
                            return null;
                        }
                        else
                        {
                            inputPage[Convert.ToInt32(split[i])] = "Y";
                        }
                    }
                }
            }
            // The marks do not keep the order in which pages were typed. "5,1-2" marks the same
            // slots as "1,2,5".
            return inputPage;
        }

        /// <summary>
        /// Runs the checks in a fixed order: source given, destination given, the two paths differ,
        /// the source exists, both names end in ".pdf", the password is known, and overwriting is
        /// allowed. Only then does it build the page list for the chosen action and write the file.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            int iPos;
            String sTemp;
            sTemp = textBoxSrcPath.Text;
            iPos = sTemp.LastIndexOf("\\");
            // Takes the file name after the last backslash, used only to name the file in the
            // extension warning.
            String pdfName = sTemp.Substring(iPos + 1);

            String szDst;
            szDst = textBoxDstPath.Text;
            // Non-negative only when the destination ends in ".pdf", because the search starts
            // four characters from the end. For "out.pdf" it returns 3. The match is
            // case-sensitive.
            int iPosDstPdf = szDst.Length >= 4 ? szDst.IndexOf(".pdf", szDst.Length - 4) : -1;

           //Validate if textSrcPath.Text == null or empty

            if (textBoxSrcPath.Text == null || textBoxSrcPath.Text == "") {
                MessageBox.Show(m_ResourceManager.GetString("MsgInput"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxSrcPath.Focus();
                return;
            }

            //Validate if textDstPath.Text == null or empty

            if (textBoxDstPath.Text == null || textBoxDstPath.Text == "")
            {
                MessageBox.Show(m_ResourceManager.GetString("MsgOutput"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxDstPath.Focus();
                return;
            }

            //Validate is the Input path and output path are same

            if (textBoxSrcPath.Text == textBoxDstPath.Text)
            {
                // The paths are compared as exact strings, so the same file written with different
                // letter case or a relative path is not caught here.
                MessageBox.Show(m_ResourceManager.GetString("MsgDeplicate"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxDstPath.Focus();
                return;
            }

            //Validate the source file exist

            if (!File.Exists(textBoxSrcPath.Text))
            {
                MessageBox.Show(m_ResourceManager.GetString("MsgFileNotExist"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxSrcPath.Focus();
                return;
            }

            //Validate destination and source files are PDF files by checking the path names

            if (iPosDstPdf < 0)
            {
                MessageBox.Show(m_ResourceManager.GetString("MsgPDFNeed"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxDstPath.Focus();
                return;
            }
            // WithPDFExtension also rejects a name that is nothing but ".pdf", because the match
            // must start after index 0.
            if (!WithPDFExtension(textBoxSrcPath.Text))
            {
                MessageBox.Show(pdfName + " " + m_ResourceManager.GetString("MsgPDFNeed"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxSrcPath.Focus();
                return;
            }

            //Retrieve source file password if required
            if (pwd_text == null || pwd_text == "")
            {
                // The password test runs only once per dialog while pwd_text is empty. It may
                // prompt the user and sets the two requirement flags tested next.
                pwd_text = TestPDFPath(textBoxSrcPath.Text);
            }

            //Validate if the pdf file is required password user or owner to open

            if ((bRequirePass && pwd_text == null) || (bRequireOwnerPass && pwd_text == null))
            {
                // A null pwd_text means the prompt was cancelled or the typed password failed, so
                // nothing can be read.
                MessageBox.Show(m_ResourceManager.GetString("RequirePass"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            //Validate destination file existed, then popup dialog to ask for overwrite

            if (File.Exists(textBoxDstPath.Text))
            {
                // The Yes or No answer is stored in the form's own DialogResult, which the caller
                // sees after the dialog closes.
                this.DialogResult = MessageBox.Show(m_ResourceManager.GetString("ReplaceDest"), szTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (this.DialogResult == DialogResult.No)
                {
                    return;
                }
            }
            //checking if the delete page is checked
            if (radioButtonDelete.Checked == true)
            {
                //Validate delete page textbox not empty

                if (textBoxDeleteRange.Text == null || textBoxDeleteRange.Text == "")
                {
                    MessageBox.Show(m_ResourceManager.GetString("MsgPageDelete"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    textBoxDeleteRange.Focus();
                    return;
                }

                PdfReader reader;

                try
                {
                    // The first attempt opens the file without a password. Only if that throws is
                    // the stored password tried, and if no password is stored the dialog closes.
                    reader = new PdfReader(textBoxSrcPath.Text);
                }
                catch
                {
                    if (pwd_text == null || pwd_text == "")
                    {
                        MessageBox.Show(m_ResourceManager.GetString("MsgFailPass"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        this.Close();
                        return;
                    }
                    else
                    {
                        // The password is passed as ASCII bytes through StrToByteArray.
                        reader = new PdfReader(textBoxSrcPath.Text, StrToByteArray(pwd_text));
                    }
                }

                // numOfPagesR is the page count that Action checks every entered number against.
                int numOfPagesR = reader.NumberOfPages;
                string[] pageOutput = new string[numOfPagesR];
                string selectedPage = "";

                // Validate if the delete range is 0 
                if (textBoxDeleteRange.Text == "0")
                {
                    MessageBox.Show(m_ResourceManager.GetString("MsgInvalidPage"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    textBoxDeleteRange.Focus();
                    return;
                }

                //point to the first page
                string ss = textBoxDeleteRange.Text;

                char[] splitter = { ',' };
                // split is the values received from the TestBox
                string[] inputPage = ss.Split(splitter);

                // Turns the typed list into per-page marks. For example, "2,4-5" on a 5-page file
                // marks pages 2, 4 and 5.
                pageOutput = Action(inputPage, numOfPagesR);


                if (pageOutput != null)
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Collects the pages that are not marked, starting from 1 because slot 0 is
                    // not a page. Deleting "2,4-5" from 5 pages leaves "1, 3" for SelectPages.
                    for (int i = 1; i < pageOutput.Length; i++)
                    {
                        if (pageOutput[i] != "Y")
                        {
                            if (selectedPage == "" | selectedPage == null)
                            {
                                selectedPage = selectedPage + i;
                            }
                            else
                            {
                                selectedPage = selectedPage + ", " + i;
                            }
                            
                        }
                    }
                    // An empty list means every page was marked for deletion, and a PDF with no
                    // pages is not written.
                    if (selectedPage == "" | selectedPage == null)
                    {
                        MessageBox.Show(m_ResourceManager.GetString("MsgMin"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        textBoxDeleteRange.Focus();
                        this.Cursor = Cursors.Default;
                        return;
                    }

                    //Decrypt owner-protected files
                    if (bRequireOwnerPass)
                    {
                        // pdftk.exe is looked for in the Ghostscript folder first and in the
                        // application's startup folder otherwise.
                        String ghostPath = GetGSPath();
                        
                        if (ghostPath == null || ghostPath == "")
                        {
                            ghostPath = GetCurrentDirectory();
                        }

                        // GetTempFileName creates an empty file to reserve a unique name. Deleting
                        // it lets pdftk write its output at that path.
                        string decTemp = Path.GetTempFileName();
                        if (File.Exists(decTemp))
                        {
                            File.Delete(decTemp);
                        }

                        //Decryption via pdftk
                        Process decProc = new Process();
                        decProc.StartInfo.WorkingDirectory = ghostPath;
                        // The executable path is a plain concatenation of the folder and
                        // "\pdftk.exe". GetGSPath returns a folder ending in a backslash, so that
                        // path contains a doubled separator.
                        decProc.StartInfo.FileName = ghostPath + "\\pdftk.exe";
                        // Builds the command as source path, input_pw with the password, then
                        // output with the temporary path, each in quotes. Quotes inside the
                        // password are escaped with a backslash.
                        decProc.StartInfo.Arguments = "\"" + textBoxSrcPath.Text + "\" input_pw \"" + pwd_text.Replace("\"", "\\\"") + "\" output \"" + decTemp + "\"";
                        decProc.StartInfo.UseShellExecute = false;
                        decProc.StartInfo.RedirectStandardOutput = true;
                        decProc.StartInfo.RedirectStandardError = true;
                        decProc.StartInfo.CreateNoWindow = true;
                        try
                        {
                            decProc.Start();

                            this.Cursor = Cursors.WaitCursor;

                            // Standard output is read to its end before WaitForExit. This keeps
                            // pdftk from blocking on a full output pipe.
                            decProc.StandardOutput.ReadToEnd();
                            decProc.WaitForExit();

                            // From here the reader points at the decrypted copy, so the stamper
                            // below writes from it instead of the protected original.
                            reader = new PdfReader(decTemp);
                        }
                        catch
                        {
                            // pdftk is missing or failed, as on a wrong password, and wrote no output
                            MessageBox.Show(m_ResourceManager.GetString("MsgFailConvert"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            this.Cursor = Cursors.Default;
                            reader.Close();
                            return;
                        }

                        decProc.Close();
                    }


                    // An existing destination is removed first; the user has already agreed to
                    // overwrite it.
                    File.Delete(textBoxDstPath.Text);
                    FileStream fsDst = new FileStream(textBoxDstPath.Text, FileMode.Create, FileAccess.Write);
                    PdfStamper stamper = new PdfStamper(reader,
                            fsDst);

                    // The stamper writes its pages on Close, so this selection, made on the reader
                    // just before, decides which pages the output keeps.
                    reader.SelectPages(selectedPage);

                    // Closing the stamper writes the document. The file stream is closed after it.
                    stamper.Close();
                    fsDst.Close();

                    this.Cursor = Cursors.Default;
                    // Opens the written file in the main window before the dialog closes.
                    form2Result.LoadPDFFile(textBoxDstPath.Text);
                    reader.Close();
                    this.Close();
                }
                else
                {
                    // Reached when Action rejected the list; its own warning has already been
                    // shown.
                    MessageBox.Show(m_ResourceManager.GetString("MsgFailConvert"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    reader.Close();
                    return;
                }
            }
            if (radioButtonSelect.Checked == true)
            {

                if (textBoxSelectRange.Text == null || textBoxSelectRange.Text == "")
                {
                    MessageBox.Show(m_ResourceManager.GetString("MsgPageSelect"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    textBoxSelectRange.Focus();
                    return;
                }

                PdfReader reader;

                try
                {
                    reader = new PdfReader(textBoxSrcPath.Text);
                }
                catch
                {
                    if (pwd_text == null || pwd_text == "")
                    {
                        MessageBox.Show(m_ResourceManager.GetString("MsgFailPass"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        this.Close();
                        return;
                    }
                    else
                    {
                        reader = new PdfReader(textBoxSrcPath.Text, StrToByteArray(pwd_text));
                    }
                }

                int numOfPagesR = reader.NumberOfPages;
                string[] pageOutput = new string[numOfPagesR];
                string selectedPage = "";


                if (textBoxSelectRange.Text == "0")
                {
                    MessageBox.Show(m_ResourceManager.GetString("MsgInvalidPage"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    textBoxDeleteRange.Focus();
                    return;
                }

                //point to the first page

                string ss = textBoxSelectRange.Text;

                char[] splitter = { ',' };
                // split is the values received from the TestBox
                string[] inputPage = ss.Split(splitter);

                // Uses the same parsing and page-count checks as the delete action.
                pageOutput = Action(inputPage, numOfPagesR);

                if (pageOutput != null)
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Keeps only the marked pages, in ascending order with duplicates merged.
                    // Selecting "5,1-2" from a 5-page file produces "1, 2, 5".
                    for (int i = 0; i < pageOutput.Length; i++)
                    {
                        if (pageOutput[i] == "Y")
                        {
                            if (selectedPage == "" | selectedPage == null)
                            {
                                selectedPage = selectedPage + i;
                            }
                            else
                            {
                                selectedPage = selectedPage + ", " + i;
                            }
                               }
                    }

                    // Same pdftk decryption step as in the delete action, run when owner rights
                    // are missing.
                    if (bRequireOwnerPass)
                    {
                        String ghostPath = GetGSPath();

                        if (ghostPath == null || ghostPath == "")
                        {
                            ghostPath = GetCurrentDirectory();
                        }

                        string decTemp = Path.GetTempFileName();
                        if (File.Exists(decTemp))
                        {
                            File.Delete(decTemp);
                        }
                        
                        //Decryption via pdftk
                        Process decProc = new Process();
                        decProc.StartInfo.WorkingDirectory = ghostPath;
                        decProc.StartInfo.FileName = ghostPath + "\\pdftk.exe";
                        decProc.StartInfo.Arguments = "\"" + textBoxSrcPath.Text + "\" input_pw \"" + pwd_text.Replace("\"", "\\\"") + "\" output \"" + decTemp + "\"";
                        decProc.StartInfo.UseShellExecute = false;
                        decProc.StartInfo.RedirectStandardOutput = true;
                        decProc.StartInfo.RedirectStandardError = true;
                        decProc.StartInfo.CreateNoWindow = true;
                        try
                        {
                            decProc.Start();
                            this.Cursor = Cursors.WaitCursor;

                            decProc.StandardOutput.ReadToEnd();
                            decProc.WaitForExit();

                            reader = new PdfReader(decTemp);
                        }
                        catch
                        {
                            // pdftk is missing or failed, as on a wrong password, and wrote no output
                            MessageBox.Show(m_ResourceManager.GetString("MsgFailConvert"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            this.Cursor = Cursors.Default;
                            reader.Close();
                            return;
                        }

                        decProc.Close();
                    }
                    // Writes the output exactly as the delete action does, but keeps the listed
                    // pages instead of dropping them.
                    File.Delete(textBoxDstPath.Text);
                    FileStream fsDst = new FileStream(textBoxDstPath.Text, FileMode.Create, FileAccess.Write);
                    PdfStamper stamper = new PdfStamper(reader,
                            fsDst);

                    reader.SelectPages(selectedPage);

                    stamper.Close();
                    fsDst.Close();

                    this.Cursor = Cursors.Default;
                    form2Result.LoadPDFFile(textBoxDstPath.Text);
                    reader.Close();

                    this.Close();
                }
                else
                {
                    MessageBox.Show(m_ResourceManager.GetString("MsgFailConvert"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    reader.Close();
                }
            }
        }

        private void buttonBrowseDst_Click(object sender, System.EventArgs e)
        {         
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save As...";
            dlg.Filter = "All files (*.*)|*.*|PDF files (*.pdf)|*.pdf";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;
            // The overwrite prompt is left to buttonOK_Click, which asks when the destination
            // already exists.
            dlg.OverwritePrompt = false;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                textBoxDstPath.Text = dlg.FileName;
            }
            

        }

        
		/// <summary>
		/// Both radio handlers set the same two boxes, so whichever button is checked, only its
		/// range box stays enabled.
		/// </summary>
		private void radioButtonDelete_CheckedChanged(object sender, System.EventArgs e)
		{
			textBoxDeleteRange.Enabled = true;
			textBoxSelectRange.Enabled = false;
		}

		private void radioButtonSelect_CheckedChanged(object sender, System.EventArgs e)
		{
			textBoxDeleteRange.Enabled = false;
			textBoxSelectRange.Enabled = true;
		}

       
        public void LoadSelectItem(String strFileName, int pageNum)
        {

            // The preview is loaded only when the registered open command does not name Acrobat
            // 5.0; otherwise the control is left as it is.
            if (IsAcrobat5Exist() == false)
            {
                axAcroPDF1.LoadFile(strFileName);
                axAcroPDF1.setCurrentPage(pageNum);
                axAcroPDF1.setShowToolbar(false);
                axAcroPDF1.setShowScrollbars(false);
                // Hides the toolbar, scrollbars and side panes and fits one page to the view, so
                // the small panel shows a single page at a time.
                axAcroPDF1.setPageMode("none");
                axAcroPDF1.setView("Fit");
                axAcroPDF1.setLayoutMode("SinglePage");

            }
        }

        /// <summary>
        /// Moves the already loaded preview to another page without reloading the file.
        /// </summary>
        private void LoadSelectItemPage(int pageNum)
        {
            axAcroPDF1.setCurrentPage(pageNum);
        }

        public static byte[] StrToByteArray(string str)
        {
            // ASCII encoding turns every character outside 7-bit ASCII into '?', so such
            // characters in a password reach PdfReader as '?' bytes.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Runs on every edit of the page box. Clearing the box before typing a new number
        /// therefore shows the numeric warning.
        /// </summary>
        private void textBoxPreviewPageNo_TextChanged(object sender, System.EventArgs e)
        {
            if (textBoxSrcPath.Text == null || textBoxSrcPath.Text == "")
            {
                MessageBox.Show(m_ResourceManager.GetString("MsgInput"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxSrcPath.Focus();
                return;
            }

            if (!File.Exists(textBoxSrcPath.Text))
            {
                MessageBox.Show(m_ResourceManager.GetString("MsgFileNotExist"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxSrcPath.Focus();
                return;
            }

            if (!IsNumeric(textBoxPreviewPageNo.Text))
            {
                MessageBox.Show(m_ResourceManager.GetString("MsgNumberNeed"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxPreviewPageNo.Focus();
                return;
            }
            PdfReader reader;

            try
            {
                // The file is opened only to learn its page count. The shown page itself comes
                // from the Acrobat control.
                reader = new PdfReader(textBoxSrcPath.Text);
            }
            catch
            {
                if (pwd_text == null || pwd_text == "")
                {
                    MessageBox.Show(m_ResourceManager.GetString("MsgFailPass"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Close();
                    return;
                }
                else
                {
                    reader = new PdfReader(textBoxSrcPath.Text, StrToByteArray(pwd_text));
                }
            }

            int numOfPagesR = reader.NumberOfPages;

            // Only the upper bound is checked here; 0 and negative numbers go straight to the
            // control.
            if (Convert.ToInt32(textBoxPreviewPageNo.Text) > numOfPagesR)
            {
                MessageBox.Show(m_ResourceManager.GetString("MsgPageRange"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                textBoxPreviewPageNo.Focus();
            }
            else
            {
                LoadSelectItemPage(Convert.ToInt32(textBoxPreviewPageNo.Text));
            }
            reader.Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {

            this.Close();
        }

        private void preview_CheckedChanged(object sender, System.EventArgs e)
        {
            // Showing the preview adds 340 by 180 pixels, which undoes the shrink in
            // DeletePage_Load, then tests the password and loads page 1.
            if (!p_show)
            {
                iWidth = this.Width + 340;
                iHeight = this.Height + 180;
                this.Width = iWidth;
                this.Height = iHeight;

                panel1.Show();
                panel2.Show();
                p_show = true;
                // The preview path can call TestPDFPath, and so prompt for a password, before
                // Confirm is pressed.
                if (pwd_text == null || pwd_text == "")
                {
                    pwd_text = TestPDFPath(textBoxSrcPath.Text);
                }
                LoadSelectItem(textBoxSrcPath.Text, 1);
            }
            else
            {
                iWidth = this.Width - 340;
                iHeight = this.Height - 180;
                this.Width = iWidth;
                this.Height = iHeight;

                panel1.Hide();
                panel2.Hide();
                p_show = false;
            }
           
        }

        private bool WithPDFExtension(String szInput)
        {
            // True only when the path ends in ".pdf" with at least one character before it.
            int iPos = szInput.IndexOf(".pdf", szInput.Length - 4);
            if (iPos <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private string TestPDFPath(String szInput)
        {
            // The extension test guards against paths shorter than four characters by returning -1
            // for them.
            int iPos = szInput.Length >= 4 ? szInput.IndexOf(".pdf", szInput.Length - 4) : -1;
            if (iPos > 0)
            {
                try
                {
                    // Probes the file in two steps. Opening without a password shows whether a
                    // user password is needed, and stamping a copy shows whether owner rights are
                    // missing. It returns the password the user typed, or null when none was
                    // needed, the prompt was cancelled or the password failed.
                    PdfReader readerI = new PdfReader(szInput);
                    bRequirePass = false;
                    try
                    {
                        String szDummyOutput = System.IO.Path.GetTempFileName();
                        // The stamp goes to a temporary file only to test permissions; its content
                        // is not used.
                        PdfStamper stamper = new PdfStamper(readerI,
                            new FileStream(szDummyOutput, FileMode.Create, FileAccess.Write));
                        stamper.Close();
                    }
                    catch
                    {
                        // The file opens but cannot be stamped, so the owner password is asked for
                        // and returned without a further check.
                        bRequireOwnerPass = true;

                        Password dlgPassword = new Password(szInput);
                        if (dlgPassword.ShowDialog() == DialogResult.OK)
                        {
                            return dlgPassword.currentPass;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    readerI.Close();
                    return null;
                }
                catch
                {
                    // Opening without a password failed, so the user is asked for one.
                    bRequirePass = true;
                    Password dlgPassword = new Password(szInput);
                    if (dlgPassword.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // the user password opens the file without the owner's rights, which pdftk's decryption gives
                            PdfReader readerP = new PdfReader(szInput, StrToByteArray(dlgPassword.currentPass));
                            // Full permissions mean the typed password is the owner password, and
                            // no pdftk decryption is needed.
                            bRequireOwnerPass = !readerP.IsOpenedWithFullPermissions;
                            readerP.Close();
                        }
                        catch
                        {
                            // a wrong password
                            return null;
                        }
                        return dlgPassword.currentPass;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                // A path not ending in ".pdf" is marked as needing a password and gets none.
                // buttonOK_Click then reports RequirePass if the extension check has not already
                // stopped it.
                bRequirePass = true;
                return null;
            }
        }

        private void textBoxSrcPath_TextChanged(object sender, System.EventArgs e)
        {
            // Nothing happens while the text is not an existing file, so typing a path character
            // by character stays quiet until it names a real file.
            if (File.Exists(textBoxSrcPath.Text))
            {
                // Only a ".pdf" ending, with at least one character before it, refreshes the
                // preview. Any other existing file gets the MsgPDFNeed warning on each change.
                int iPos = textBoxSrcPath.Text.IndexOf(".pdf", textBoxSrcPath.Text.Length - 4);
                if (iPos > 0)
                {
                    if (preview.Checked)
                    {
                        if (pwd_text == null || pwd_text == "")
                        {
                            pwd_text = TestPDFPath(textBoxSrcPath.Text);
                        }
                        LoadSelectItem(textBoxSrcPath.Text, 1); 
                    }
                }
                else
                {
                    MessageBox.Show(m_ResourceManager.GetString("MsgPDFNeed"), szTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    
                }
            }
        }

        public string GetCurrentDirectory()
        {
            // The folder the application started from, used when the registry yields no
            // Ghostscript folder.
            return System.Windows.Forms.Application.StartupPath;
        }
	}
}
