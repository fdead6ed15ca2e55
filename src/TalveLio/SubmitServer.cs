/*
 * Runs a loopback TCP server that receives submitted form data as FDF or XFDF and puts the form's
 * original path back in place of the temporary path inside it. It then saves the result either as
 * an FDF/XFDF file the user picks or as a filled, optionally flattened PDF built with iTextSharp.
 * RunServer reads each request, takes the temporary path out of it and asks the main form for the
 * original file name. It then calls SaveXFDFasOutput, or SaveXFDFasTemp followed by
 * AfterSubmitFormOrFlattenForm. Settings such as output format, preview, e-mail and language are
 * fetched from the main form through Control.Invoke whenever they are needed and kept in public
 * fields. TmpFileName and OrigFileName must be set before any save method runs, and the save
 * dialogs set Saved_XFDF_FileName or Saved_Form_FileName, which later steps open, preview and
 * e-mail.
 */
namespace TalveLio
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using iTextSharp.text;
    using iTextSharp.text.pdf;
    using System.Reflection;
    using System.Text;
    using System.Diagnostics;
    using Microsoft.Win32;
    using TalveLio;

    public class SubmitServer
    {
        /// <summary>
        /// Receives the raw request text when debug output is on; every call to it goes through its
        /// own Invoke.
        /// </summary>
        private Debug debugForm = null;
        /// <summary>
        /// Source of settings and UI actions; calls from the server loop go through mainForm.Invoke
        /// so they run on the form's thread.
        /// </summary>
        private Form1 mainForm = null;
        public bool bSerialNumber = false;
        public bool bEmailAsAttachment = false;
        public bool bPreview = true;
        public bool bNull = true;
        public bool bDebug = false;
        /// <summary>
        /// While true, AfterSubmitFormOrFlattenForm stamps a two-line gray notice at the bottom of
        /// each page of the output PDF.
        /// </summary>
        public bool bTrialVersion = true;
        /// <summary>
        /// Output mode, read from the main form for each request: 2 flattens the filled PDF and 4
        /// saves XFDF. For XFDF input, 3 is treated as 1. FDF input is saved as FDF whatever the
        /// value.
        /// </summary>
        public int iOutputFormat = 1;
        public int iLanguage = 1;
        /// <summary>
        /// Path picked in the FDF/XFDF save dialog; RunServer e-mails this file after a successful
        /// save.
        /// </summary>
        private string Saved_XFDF_FileName;
        /// <summary>
        /// Original form path returned by the main form for TmpFileName; the save methods read its
        /// first character as a drive letter, so it must not be empty.
        /// </summary>
        private string OrigFileName;
        /// <summary>
        /// Temporary path parsed from the request, in a form such as C:\tmp\a.tmp, or tmp:\x\a.tmp
        /// when there is no drive letter; set by RunServer before each save.
        /// </summary>
        private string TmpFileName;
        /// <summary>
        /// Target of the PDF save dialog; SavePDF sets it and AfterSubmitFormOrFlattenForm writes
        /// the filled PDF there.
        /// </summary>
        private string Saved_Form_FileName;

        /// <summary>
        /// Delegate types that let the private wrappers below be passed to Control.Invoke, one for
        /// each wrapped call.
        /// </summary>
        private delegate void DisplayDebugFormDelegate(string szMessage);
        private delegate void DisplayPDFDelegate(string strFileName);
        private delegate bool GetDebugDelegate();
        private delegate bool GetEmailAsAttachmentDelegate();
        private delegate int GetLanguageDelegate();
        private delegate string GetOrigFileNameDelegate(string strFileName);
        private delegate int GetOutputFormatDelegate();
        private delegate bool GetPreviewDelegate();
        private delegate void MyBringToFrontDelegate();
        private delegate void UpdateStatusMessageDelegate(string szMsg);

        /// <summary>
        /// Starts the external PDF viewer; it is called with a null application name, so the
        /// program is taken from the quoted first token of the command line.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool CreateProcess( string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, 
            string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        /// <summary>
        /// Returns the system OEM code page; GetFDFEncoding maps 950 to Big5 and 936 to GB2312 when
        /// the FDF names no encoding.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetOEMCP();
        
        /// <summary>
        /// Both forms must be non-null, since every method uses them without checks.
        /// </summary>
        public SubmitServer(Debug debugForm1, Form1 mainForm1)
        {
            debugForm = debugForm1;
            mainForm = mainForm1;
        }

        /// <summary>
        /// These wrappers are only wrapped in the delegates above and run on the main form's thread
        /// through Invoke.
        /// </summary>
        private void UpdateStatusMessage(string szMsg) {
            mainForm.UpdateStatusMessage(szMsg);
        }

        private bool GetEmailAsAttachment() {
            return mainForm.GetEmailAsAttachment();
        }

        private bool GetPreview() {
            return mainForm.GetPreview();
        }

        private void MyBringToFront() {
            mainForm.MyBringToFront();
        }

        private bool GetDebug() {
            return mainForm.GetDebug();
        }

        private int GetOutputFormat() {
            return mainForm.GetOutputFormat();
        }

        private string GetOrigFileName(string strFileName) {
            return mainForm.GetOrigFileName(strFileName);
        }

        private int GetLanguage() {
            return mainForm.GetLanguage();
        }

        private void DisplayPDF(string strFileName) {
            mainForm.LoadPDFFile(strFileName);
        }

        /// <summary>
        /// Runs on the debug form's thread when called through debugForm.Invoke.
        /// </summary>
        private void DisplayDebugForm(string szMessage) {
            debugForm.Debug_LoadMessage(szMessage);
        }

        /// <summary>
        /// Builds the viewer's executable path from the command registered in HKEY_CLASSES_ROOT for
        /// AcroExch.Document.7, first under the open verb and then under the read verb. It returns
        /// an empty string if a key is missing.
        /// </summary>
        private string GetAdobeReaderPath() {
            string strTempPath;
            string AdobeExe = "AcroRd32.exe";
            string thePath = "";
            
            RegistryKey skey = Registry.ClassesRoot;
            skey = skey.OpenSubKey("AcroExch.Document.7\\shell\\open\\command", false);
            if (skey == null) return thePath;
            // Example: a default value of "C:\R\AcroRd32.exe" "%1" loses its leading quote, the
            // exe name is found, everything from it on is cut and the name re-appended, giving
            // C:\R\AcroRd32.exe.
            strTempPath= skey.GetValue("").ToString();
            string strFilePath = strTempPath.Remove(0, 1);
            int pos = strFilePath.IndexOf(AdobeExe);
            // The read verb is tried only when the open command does not contain the exe name.
            if (pos < 0) {
                skey = Registry.ClassesRoot;
                skey = skey.OpenSubKey("AcroExch.Document.7\\shell\\read\\command", false);
                if (skey == null) return thePath;
                strTempPath = skey.GetValue("").ToString();
                strFilePath = strTempPath.Remove(0, 1);
                pos = strFilePath.IndexOf(AdobeExe);
            }
            if (pos >= 0) {
                thePath = strFilePath.Remove(pos, strFilePath.Length - pos);
                thePath += AdobeExe;
            }

            // Closes whichever key was opened last.
            skey.Close();

            return thePath;
        }

        /// <summary>
        /// Launches the viewer with the file as a second quoted argument, using a default
        /// STARTUPINFO and no creation flags, and returns without waiting for the process.
        /// </summary>
        public void InvokeAdobeReader(string theFileName) {
            
            string acPath;
            STARTUPINFO si = new STARTUPINFO();
            acPath = GetAdobeReaderPath();
            string commandLine = "\"" + acPath + "\" \"" + theFileName + "\"";
      
			PROCESS_INFORMATION pCmdPI = new PROCESS_INFORMATION();
            CreateProcess(null, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null, ref si, out pCmdPI);
        }

        /// <summary>
        /// Language 2 shows Traditional Chinese text, 3 Simplified Chinese and anything else
        /// English; every message helper below makes the same choice.
        /// </summary>
        private void ShowFileNameError() {
            int iLang = (int)mainForm.Invoke(new GetLanguageDelegate(GetLanguage));
            if (iLang == 2) {
                    MessageBox.Show("檔案名稱錯誤。", "錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } else if (iLang == 3) {
                    MessageBox.Show("档案名称错误。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } else {
                    MessageBox.Show("Invalid File Name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowOpenFileError() {
            int iLang = (int)mainForm.Invoke(new GetLanguageDelegate(GetLanguage));
            if(iLang == 2) {
                    MessageBox.Show("開啟檔案錯誤。", "錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } else if (iLang == 3) {
                    MessageBox.Show("开启档案错误。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } else {
                    MessageBox.Show("Error opening file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowConnectionMsg() {
            int iLang = (int)mainForm.Invoke(new GetLanguageDelegate(GetLanguage));
            if (iLang == 2) {
                    MessageBox.Show("正等候連線\r\n", "LorlaDex Form Filler");
            } else if (iLang == 3) {
                    MessageBox.Show("正等候连线\r\n", "LorlaDex Form Filler");
            } else {
                    MessageBox.Show("Waiting for connection\r\n", "LorlaDex Form Filler");
            }
        }

        /// <summary>
        /// Writes to the main form's status bar through Invoke rather than showing a dialog.
        /// </summary>
        private void ShowFileSaveSuccessMsg(string file) {

            string supStr;
            int iLang = (int)mainForm.Invoke(new GetLanguageDelegate(GetLanguage));
            if (iLang == 2) {
                    supStr = "檔案: \"" + file + "\" 成功儲存。";
            } else if (iLang == 3) {
                    supStr = "档案: \"" + file + "\" 成功储存。";
            } else {
                    supStr = "File: \"" + file + "\" successfully saved";		
            }      
            mainForm.Invoke(new UpdateStatusMessageDelegate(UpdateStatusMessage),
                    new object[] { supStr });	 

        }

        private string GetSaveFileTitle() {
            int iLang = (int)mainForm.Invoke(new GetLanguageDelegate(GetLanguage));
            if(iLang == 2) {
                return "另存為...";
            } else if (iLang == 3) {
                return "另存为...";
            } else {
                return "Save As ...";
            }
        }

        /// <summary>
        /// Picks the .NET encoding name for an FDF. An explicit /Encoding/BigFive or /Encoding/GBK
        /// marker wins, then the OEM code page, and otherwise ISO-8859-1, which is also the result
        /// for null input. A marker at position 0 is not recognised, because the test is &gt; 0.
        /// </summary>
        private string GetFDFEncoding(string S) {
            int iPos;

            if (S != null) {
                    iPos = S.IndexOf("/Encoding/BigFive");
                    if (iPos > 0) return "Big5";
                    iPos = S.IndexOf("/Encoding/GBK");
                    if (iPos > 0) return "GB2312";
                    if (GetOEMCP() == 950) return "Big5";
                    if (GetOEMCP() == 936) return "GB2312";
            }

            return "iso-8859-1";
        }

        /// <summary>
        /// Returns true as soon as one character has a code above 256; null or empty input gives
        /// false. Example: "abc" gives false, while any Han character gives true.
        /// </summary>
        private bool IsCJKString(string szInput) {
            int i = 0, ch = 0;
            if ( szInput == null || szInput == "") {
                return false;
            }

            do {
                ch = szInput[i];
                if (ch > 256) return true;
                i++;
            } while (i < szInput.Length);

            return false;
        }

        /// <summary>
        /// Turns the Windows-style path built by RunServer into the slash form used inside the
        /// submitted data. Example: C:\tmp\a.tmp with driveName /C becomes C:/tmp/a.tmp, loses C:,
        /// gains /C, and ends as /C/tmp/a.tmp.
        /// </summary>
        private string URLtoPath(string szInputString, string driveName) {
            // no drive letter (Mono on Linux): the path itself, less the ':' that RunServer put after its first folder
            if (szInputString.IndexOf(":\\") != 1) return "/" + szInputString.Replace(":\\", "/").Replace("\\", "/").TrimStart('/');
                
            return szInputString.Replace("\\", "/").Remove(0,2).Insert(0, driveName);
        }

        //Removes the /UF key in FDF, to support the Reformat NotesData action sent from IBM Notes Form
        private string RemoveFDF_UF_Key(string ReplaceString) {
                
            string RemoveString;
            string XF_KEY = "/UF";
            int i, ix = -1;
            
            // Only the first /UF entry is removed, and only if it starts after position 0.
            ix = ReplaceString.IndexOf(XF_KEY);
            
            if ( ix > 0) { //the key is found
                
                // The removal runs from the key through the first ) after it. Example:
                // "/T(a)/UF(x.pdf)/V(b)" becomes "/T(a)/V(b)".
                i = ReplaceString.IndexOf(")", ix, ReplaceString.Length - ix);
                if (i > 0) //the end of ")" is found
                {
                    RemoveString = ReplaceString.Remove(ix, i - ix +1); //remove the key and value
                }
                else
                {
                    RemoveString = ReplaceString;
                }
            }
            else
            {
                RemoveString = ReplaceString;
            }
            return RemoveString;
        }


        /// <summary>
        /// Writes the XFDF part of the request to a new file named like the one from
        /// Path.GetTempFileName plus .xfdf, and returns that path for AfterSubmitFormOrFlattenForm.
        /// It needs TmpFileName and OrigFileName to be set and theData to contain &lt;?xml.
        /// </summary>
        public string SaveXFDFasTemp(string theData) {

            int iIndex;
            string strTmpName;
            string strContent;
            string xfdfTempFilename;
            string strTmpPath;

            string szContentBegin = @"<?xml";
            
            iIndex = theData.IndexOf(szContentBegin);
            xfdfTempFilename = Path.GetTempFileName();
            strTmpName = xfdfTempFilename + ".xfdf";
            FileStream fs = new FileStream(strTmpName, FileMode.Create);
            // ISO-8859-1 maps each char from 0 to 255 to one byte, so the string's chars reach the
            // disk as the bytes they stand for.
            StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("iso-8859-1"));
            strContent = (theData.Remove(0, iIndex));
                   
            // The drive letter becomes a leading path segment, so C gives /C, matching how the
            // submitted data writes paths.
            string driveName = "/" + TmpFileName[0];
            string driveName2 = "/" + OrigFileName[0];

            strTmpPath = URLtoPath(TmpFileName, driveName);
            string strOrigPath = URLtoPath(OrigFileName, driveName2);

            // The original path is turned into UTF-8 bytes and read back as one char per byte, so
            // the ISO-8859-1 writer stores its UTF-8 form in the file.
            byte[] utf8bytes = Encoding.GetEncoding("utf-8").GetBytes(strOrigPath);
            string strEncodedOrigPath = Encoding.GetEncoding("iso-8859-1").GetString(utf8bytes);
            string strFormPath;

            int iPos;
            iPos = strEncodedOrigPath.IndexOf(@"_ConvertFormButton.");
            // Strips the 18-character _ConvertFormButton, so a_ConvertFormButton.pdf becomes
            // a.pdf, and only in that case rewrites button values of Off to 0.
            if (iPos > 0) {
                    //remove suffix _ConvertFormButton.pdf1
                    strFormPath = strEncodedOrigPath.Remove(iPos, 18);

                    //convert the "Off" button value into "0"
                    string szOldStr = @">Off</value";
                    string szNewStr = @">0</value";
                    // Replace already changes every occurrence, so the loop ends on its second
                    // pass; the > 0 test is enough because the content starts with <?xml.
                    while( true ) {
                            iPos = strContent.IndexOf(szOldStr);
                            if (iPos > 0) {
                                    strContent = strContent.Replace( szOldStr, szNewStr );
                            } else {
                                    break;
                            }
                    }
            } else {
                    strFormPath = strEncodedOrigPath;
            }
      
            // Points the data at the original form instead of the temporary copy that was
            // submitted.
            string XFDFFilledDataString = strContent.Replace(strTmpPath, strFormPath);
            sw.Write(XFDFFilledDataString);
            // The writer is closed before the stream so its buffered text is flushed first.
            sw.Close();
            sw = null;
            fs.Close();
            fs = null;

            return strTmpName;

        }

        /// <summary>
        /// Asks for a target file, then writes the request from szContentBegin onward with the
        /// temporary path replaced by the original one, and returns true only after the file is
        /// written. A type of "fdf" selects the FDF rules (encoding from GetFDFEncoding and /UF
        /// removal); any other value selects the XFDF rules. Only IOException is handled here;
        /// other exceptions reach the caller.
        /// </summary>
        public bool SaveXFDFasOutput(string theData, string filter, string szContentBegin, string type) {

            int iIndex;
            string strContent;
            string strTmpPath;
            string strOrigPath;
            
            // The main window is raised first so the save dialog comes up in front.
            mainForm.Invoke(new MyBringToFrontDelegate(MyBringToFront));

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            
            saveFileDialog1.Title = GetSaveFileTitle();

            saveFileDialog1.Filter = filter;
                           
            // The dialog is owned by the main form; Cancel returns false and leaves
            // Saved_XFDF_FileName unchanged.
            DialogResult rst = saveFileDialog1.ShowDialog(mainForm);
            saveFileDialog1.CheckFileExists = false;
            if(rst == DialogResult.Cancel) {

                return false;
            } else {
                
                    Saved_XFDF_FileName = saveFileDialog1.FileName;
                    if(Saved_XFDF_FileName == "" || Saved_XFDF_FileName == null) {
                                ShowFileNameError();
                                return false;
                    } else {
                        
                        try {

                                FileStream fs = new FileStream(Saved_XFDF_FileName, FileMode.Create);
                                StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("iso-8859-1"));
                                
                                // If the marker is missing, IndexOf gives -1 and Remove throws
                                // ArgumentOutOfRangeException, which the IOException handler does
                                // not catch.
                                iIndex = theData.IndexOf(szContentBegin);
                                strContent = theData.Remove(0, iIndex);
                        
                                string driveName = "/" + TmpFileName[0];
                                string driveName2 = "/" + OrigFileName[0];

                                strTmpPath = URLtoPath(TmpFileName, driveName);
                                strOrigPath = URLtoPath(OrigFileName, driveName2);
                                
                                // verify the type for removing the /UF key
                                if(type == @"fdf") {
                                        string strFinalFDFFile;
                                        // FDF keeps the path in the FDF's own code page: the Big5,
                                        // GB2312 or ISO-8859-1 bytes are carried as ISO-8859-1
                                        // chars so the writer stores them unchanged.
                                        string strFDFEncoding = GetFDFEncoding(theData);
                                        byte[] to_encoding = Encoding.GetEncoding(strFDFEncoding).GetBytes(strOrigPath);
                                        string strEncodedOrigPath = Encoding.GetEncoding("iso-8859-1").GetString(to_encoding);
                            
                                        string strFormPath;
                                        int iPos;
                                        iPos = strEncodedOrigPath.IndexOf(@"_ConvertFormButton.");
                                        if (iPos > 0) {
                                                //remove suffix _ConvertFormButton.pdf1
                                                strFormPath = strEncodedOrigPath.Remove(iPos, 18);

                                                //convert the "Off" button value into "0"
                                                string szOldStr = @">Off</value";
                                                string szNewStr = @">0</value";
                                                while( true ) {
                                                        iPos = strContent.IndexOf(szOldStr);
                                                        if (iPos > 0) {
                                                                strContent = strContent.Replace( szOldStr, szNewStr );
                                                        } else {
                                                                break;
                                                        }
                                                }
                                        } else {
                                                strFormPath = strEncodedOrigPath;
                                        }
                          
                                        string FDFFilledDataString = strContent.Replace(strTmpPath, strFormPath);
                                        // /UF is dropped after the path replacement, so the first
                                        // /UF in the final text is the one removed.
                                        strFinalFDFFile = RemoveFDF_UF_Key(FDFFilledDataString);
                                        sw.Write(strFinalFDFFile);
                                        
                                } else {

                                        // XFDF stores the path as UTF-8, handled the same way as
                                        // in SaveXFDFasTemp.
                                        byte[] to_encoding = Encoding.GetEncoding("utf-8").GetBytes(strOrigPath);
                                        string strEncodedOrigPath = Encoding.GetEncoding("iso-8859-1").GetString(to_encoding);
                                
                                        string strFormPath;
                                        int iPos;
                                        iPos = strEncodedOrigPath.IndexOf(@"_ConvertFormButton.");
                                        if (iPos > 0) {
                                                //remove suffix _ConvertFormButton.pdf1
                                                strFormPath = strEncodedOrigPath.Remove(iPos, 18);

                                                //convert the "Off" button value into "0"
                                                string szOldStr = @">Off</value";
                                                string szNewStr = @">0</value";
                                                while( true ) {
                                                        iPos = strContent.IndexOf(szOldStr);
                                                        if (iPos > 0) {
                                                                strContent = strContent.Replace( szOldStr, szNewStr );
                                                        } else {
                                                                break;
                                                        }
                                                }
                                        } else {
                                                strFormPath = strEncodedOrigPath;
                                        }
                          
                                        string XFDFFilledDataString = strContent.Replace(strTmpPath, strFormPath);
                                        sw.Write(XFDFFilledDataString);
                                }

                                sw.Close();
                                sw = null;
                                fs.Close();
                                fs = null;

                                // Preview opens the saved file in the external viewer, not in the
                                // main form.
                                bPreview = (bool)mainForm.Invoke(new GetPreviewDelegate(GetPreview));
                                if(bPreview) {
                                        InvokeAdobeReader(Saved_XFDF_FileName);
                                }
                                ShowFileSaveSuccessMsg(Saved_XFDF_FileName);
                        
                                return true;
                        }

                        catch (IOException) {

                                // Shown for any I/O failure while creating or writing the file.
                                ShowOpenFileError();
                                return false;
                        }
                    }
            }
       
        }

        /// <summary>
        /// Asks for the output PDF name and checks that it can be opened for writing, creating the
        /// file if it is absent and leaving it as it is otherwise. AfterSubmitFormOrFlattenForm
        /// later recreates the file with FileMode.Create and needs Saved_Form_FileName set here.
        /// </summary>
        public bool SavePDF() {

            mainForm.Invoke(new MyBringToFrontDelegate(MyBringToFront));

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Title = GetSaveFileTitle();

            saveFileDialog1.Filter = "PDF files (*.pdf)|*.pdf";
                           
            DialogResult rst = saveFileDialog1.ShowDialog(mainForm);
            saveFileDialog1.CheckFileExists = false;
            if(rst == DialogResult.Cancel) {
                    return false;
            } else {
                        
                    Saved_Form_FileName = saveFileDialog1.FileName;
                    if(Saved_Form_FileName == "" || Saved_Form_FileName == null) {
                                    ShowFileNameError();
                                    return false;
                    } else {
                        
                                    try {
    
                                            // The file is opened and closed at once to test
                                            // access; nothing is written here.
                                            FileStream fs = new FileStream(Saved_Form_FileName, FileMode.OpenOrCreate, FileAccess.Write);
                                            StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("iso-8859-1"));
    
                                            sw.Close();
                                            sw = null;
                                            fs.Close();
                                            fs = null;
    
                                            return true;
                                    }
                                    catch (IOException) {
                                            ShowOpenFileError();
                                            return false;
                                    }
                    }
            }
        }

        public void RunServer() {

            int iCnt = 1;
            TcpListener myList = null;
            try {
                    IPAddress ipAd = IPAddress.Parse("127.0.0.1");
                    
                    myList=new TcpListener(ipAd, 50000);
                    myList.Start();

                    while(true) {
                                bool isEOFFDF;

                                isEOFFDF = false;
                                
                                // The debug setting is read again for each request, so changing it
                                // in the form takes effect at the next connection.
                                bDebug = (bool)mainForm.Invoke(new GetDebugDelegate(GetDebug));
                                if(bDebug) {
                                        debugForm.Invoke(new DisplayDebugFormDelegate(DisplayDebugForm),
                                                new object[] { "Waiting for connection...\r\n" });
                                }
                                
                                Socket s = myList.AcceptSocket();
                                try {
                                NetworkStream ns = new NetworkStream(s);

                                // ISO-8859-1 turns each byte into one char of the same value, so
                                // hs holds the received bytes unchanged.
                                BinaryReader h = new BinaryReader(ns, Encoding.GetEncoding("iso-8859-1"));
                                string hs = "";
                                int bin = 0;
                                int iSF = -1;
                                // Reads byte by byte until the XFDF closing tag, the FDF %%EOF
                                // marker, a read failure such as end of stream, or a disconnect.
                                // Once the 14-character namespace adobe.com/xfdf is seen, the next
                                // /xfdf after it starts the closing tag, and reading stops before
                                // its >.
                                do {
                                        try {
                                                bin = h.ReadByte();
                                                hs = hs + (char)bin;
                                                if(iSF == -1) {
                                                        iSF = hs.IndexOf(@"adobe.com/xfdf");
                                                } else {
                                                        if(hs.IndexOf(@"/xfdf", iSF + 14 )>0) {
                                                                break;
                                                        }
                                                }
                                                // Checked on every byte, so FDF input ends right
                                                // after %%EOF arrives.
                                                if(hs.IndexOf(@"%%EOF")>0) {
                                                    isEOFFDF = true;
                                                    break;
                                                }
                                        } catch(Exception) {
                                                break;
                                        }
                                }while(s.Connected);

                                bDebug = (bool)mainForm.Invoke(new GetDebugDelegate(GetDebug));
                                if(bDebug) {
                                        debugForm.Invoke(new DisplayDebugFormDelegate(DisplayDebugForm),
                                                new object[] { hs });
                                }
                                iOutputFormat = (int)mainForm.Invoke(new GetOutputFormatDelegate(GetOutputFormat));
                
                                if(isEOFFDF) {
                                        
                                        // FDF: the temporary path follows /F( and ends with .tmp.
                                        // Example: /F(/C/tmp/a.tmp) skips /F( and the leading
                                        // slash, takes C/tmp/a.tmp, turns it into C\tmp\a.tmp and
                                        // inserts a colon at the first backslash, giving
                                        // C:\tmp\a.tmp.
                                        int iPos = hs.IndexOf(@"/F(");
                                        int iPos2 = iPos < 0 ? -1 : hs.IndexOf(".tmp", iPos);
                                        // A request with no .tmp path after /F( is rejected and
                                        // its socket closed before any save.
                                        if (iPos2 < 0) { s.Close(); ShowFileNameError(); continue; }
                                        string strTmpPath = hs.Substring(iPos + @"/F(".Length + 1, iPos2 + 4 - (iPos + @"/F(".Length + 1 ));
                                        strTmpPath = strTmpPath.Replace("/", "\\");
                                        int iPos3 = strTmpPath.IndexOf("\\");
                                        // Without a drive letter, /tmp/x/a.tmp becomes
                                        // tmp:\x\a.tmp here, which URLtoPath turns back into
                                        // /tmp/x/a.tmp.
                                        strTmpPath = strTmpPath.Insert(iPos3, ":");
                                        TmpFileName = strTmpPath;
                                        // The main form maps the temporary name to the form it was
                                        // made from; the save methods read this result.
                                        OrigFileName = (string)mainForm.Invoke(new GetOrigFileNameDelegate(GetOrigFileName), new object[] { TmpFileName });	

                                        string filter = "FDF files (*.fdf)|*.fdf";
                                        string szContentBegin = @"%FDF";

                                        // FDF input is saved as FDF whatever the output format.
                                        if(SaveXFDFasOutput(hs, filter, szContentBegin, "fdf")) {
                                                
                                                // The saved file is sent by MAPI mail only when the
                                                // save succeeded and the form's option is set.
                                                bEmailAsAttachment = (bool)mainForm.Invoke(new GetEmailAsAttachmentDelegate(GetEmailAsAttachment));
                                                if(bEmailAsAttachment) {
                                                    SendFileTo.MAPI.SendMail(Saved_XFDF_FileName, null);
                                                }
                                        }
                                } else {
                                        
                                        //Output Type is PDF then AFTER FDF
                                        if(iOutputFormat == 3) iOutputFormat = 1;
                                        // Restores the > of the closing </xfdf tag, where the read
                                        // loop stopped.
                                        hs = hs + ">";

                                        // XFDF: the path sits in <f href="...">. It ends at the
                                        // first .tmp in the whole text, and the char after the
                                        // quote, the leading slash, is skipped as in the FDF
                                        // branch.
                                        int iPos = hs.IndexOf(@"f href=""");
                                        int iPos2 = hs.IndexOf(".tmp");
                                        if (iPos < 0 || iPos2 < 0) { s.Close(); ShowFileNameError(); continue; }
                                        string strTmpPath = hs.Substring(iPos + @"f href=""".Length + 1, iPos2 + 4 - (iPos + @"f href=""".Length + 1 ));
                                        strTmpPath = strTmpPath.Replace("/", "\\");
                                        int iPos3 = strTmpPath.IndexOf("\\");
                                        strTmpPath = strTmpPath.Insert(iPos3, ":");
                                        TmpFileName = strTmpPath;
                                        OrigFileName = (string)mainForm.Invoke(new GetOrigFileNameDelegate(GetOrigFileName), new object[] { TmpFileName });

                                        // Format 4 saves the XFDF itself; any other value builds a
                                        // PDF from it, flattened only for 2.
                                        if(iOutputFormat == 4) {

                                                string filter = "XFDF files (*.xfdf)|*.xfdf";
                                                string szContentBegin = @"<?xml";

                                                if(SaveXFDFasOutput(hs, filter, szContentBegin, "xfdf")) {
                                                        bEmailAsAttachment = (bool)mainForm.Invoke(new GetEmailAsAttachmentDelegate(GetEmailAsAttachment));
                                                        if(bEmailAsAttachment) {
                                                            SendFileTo.MAPI.SendMail(Saved_XFDF_FileName, null);
                                                        }
                                                }
                                        } else {

                                                string xfdfTempFilename;
                                                // The XFDF goes to a temporary file because
                                                // AfterSubmitFormOrFlattenForm reads it with
                                                // XfdfReader from a path.
                                                xfdfTempFilename = SaveXFDFasTemp(hs);
                                                AfterSubmitFormOrFlattenForm(OrigFileName, xfdfTempFilename);
                                        }
                                }

                                h.Close();
                                ns.Close();
                                s.Close();
                                iCnt++;
                                } catch (Exception exe) { s.Close(); MessageBox.Show(exe.ToString()); }
                    }
            } catch (Exception exe) { MessageBox.Show(exe.ToString()); }
            finally { if (myList != null) myList.Stop(); }
        }

        /// <summary>
        /// Fills the form named by fname, less any _ConvertFormButton suffix, with the values from
        /// the XFDF file, and writes it to the name chosen in SavePDF, adding the trial notice and
        /// flattening as the fields say. The result can be previewed in the main form and e-mailed.
        /// Cancelling the dialog only closes the document. DocumentException and IOException are
        /// each shown as a message.
        /// </summary>
        private void AfterSubmitFormOrFlattenForm(string fname, string XFDFTempFileName) {
        
            // Nothing is written to this Document; its PageSize is used to place the trial notice.
            iTextSharp.text.Document doc = new iTextSharp.text.Document();

            try {

                    if(SavePDF()) {
                    //Open the PDF file for filling out
                        
                        BaseFont.AddToResourceSearch("iTextAsian.dll");
                        // The Asian resource assemblies are registered first so CreateFont can
                        // load STSong-Light with the UniGB-UCS2-H encoding; true requests
                        // embedding.
                        BaseFont.AddToResourceSearch("iTextAsianCmaps.dll");
                        BaseFont font = BaseFont.CreateFont("STSong-Light", "UniGB-UCS2-H", true);
                        doc.Open();
                                        
                        PdfReader reader;
                        PdfStamper stamper;

                        string newFName = fname;
                        // Same 18-character suffix removal as in the save methods, applied to the
                        // form path that is read from disk.
                        int iIndex = fname.IndexOf(@"_ConvertFormButton.");
                        if ( iIndex > 0) //this is found
                        {
                                //remove suffix
                                newFName = fname.Remove(iIndex, 18);
                        }


                        reader = new PdfReader(newFName);
                        // FileMode.Create truncates the file that SavePDF checked, so any earlier
                        // content is replaced.
                        FileStream fsForm = new FileStream(Saved_Form_FileName,FileMode.Create,FileAccess.Write);
                        stamper = new PdfStamper(reader,fsForm);
                        
                        if(bTrialVersion) {
                                    
                                // iTextSharp numbers pages from 1, so the loop runs from 1 to
                                // NumberOfPages inclusive.
                                for (int i = 1; i <= reader.NumberOfPages; i++) {
                                        
                                        iTextSharp.text.pdf.PdfContentByte over;
                                        iTextSharp.text.pdf.BaseFont bf;
                                        over = stamper.GetOverContent(i);
                                        bf = BaseFont.CreateFont(BaseFont.HELVETICA, "Cp1252", false); 
                                        over.BeginText();
                                                                over.SetFontAndSize(bf, 12);
                                                                // x comes from the Document's page size, not the
                                                                // stamped page's, so the notice has the same offset
                                                                // on every page; its two lines sit at y 25 and 10
                                                                // from the bottom.
                                                                over.SetTextMatrix(doc.PageSize.Width -580, 25);
                                                                over.SetColorFill(iTextSharp.text.BaseColor.Gray);
                                                                over.ShowText("This form is filled by the trial version of LorlaDex Form Filler (http://www.vendor.example), ");
                                                                over.SetTextMatrix(doc.PageSize.Width -580, 10);
                                                                over.ShowText("you may buy an unlock key to remove this remark.");
                                                                over.EndText(); 
                                }
                        }
                                        
                        XfdfReader xmlReader = new XfdfReader(XFDFTempFileName);
                        string theVal;
                        AcroFields form = stamper.AcroFields;

                        // Each field that has a value in the XFDF gets the CJK font if the value
                        // has a char above 256 and is cleared otherwise; a failure in either call
                        // also falls back to setting the CJK font.
                        foreach (string name in stamper.AcroFields.Fields.Keys) {
                                        theVal = xmlReader.GetFieldValue(name);
                                        if (theVal != null) {
                                                try {
                                                        if (IsCJKString(theVal)) {
                                                                form.SetFieldProperty(name, "textfont", font, null);
                                                        } else {
                                                                form.SetField(name, "");
                                                        }
                                                }
                                                catch {
                                                        form.SetFieldProperty(name, "textfont", font, null);
                                                }
                                        }
                        }
                                        
                        // All fields are filled from the XFDF after the font setup above, so CJK
                        // values are drawn with the Asian font.
                        form.SetFields(xmlReader);
                                        
                        // Only format 2 flattens; other values leave the fields editable.
                        if(iOutputFormat == 2) {
                                stamper.FormFlattening = true;
                        }

                        // The stamper is closed first so the PDF is complete before its stream is
                        // closed.
                        stamper.Close();
                        fsForm.Close();
                        doc.Close();
                                        
                        bPreview = (bool)mainForm.Invoke(new GetPreviewDelegate(GetPreview));
                        if (bPreview) {
                                    // Unlike the FDF/XFDF path, a PDF preview loads in the main
                                    // form.
                                    mainForm.Invoke(new DisplayPDFDelegate(DisplayPDF),
                                            new object[] { Saved_Form_FileName });
                        }

                        ShowFileSaveSuccessMsg(Saved_Form_FileName);

                        bEmailAsAttachment = (bool)mainForm.Invoke(new GetEmailAsAttachmentDelegate(GetEmailAsAttachment));
                            if(bEmailAsAttachment) {
                                    SendFileTo.MAPI.SendMail(Saved_Form_FileName, null);
                            }

                    } else {
                        doc.Close();
                    }


            }
            catch (iTextSharp.text.DocumentException de) {
                    // The error is shown and the method returns without preview, status message or
                    // mail.
                    System.Windows.Forms.MessageBox.Show(de.Message);
            }
            catch (System.IO.IOException ioe) {
                    System.Windows.Forms.MessageBox.Show(ioe.Message);
            }
             
        }
    }     
}
