/*
 * A modal prompt for a PDF file's password. The constructor shows the given file name and
 * localized labels. OK copies the masked text box into currentPass and closes the dialog with
 * DialogResult.OK. Cancel or Escape closes it with DialogResult.Cancel and leaves currentPass
 * unchanged.
 */
namespace TalveLio
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Asks for the password of a protected PDF file.
	/// </summary>
	public class Password : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelFile;
		private System.Windows.Forms.Label labelPass;
		private System.Windows.Forms.TextBox textBoxPass;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		// Initializing ResourceManager
		private System.Resources.ResourceManager m_ResourceManager = new System.Resources.ResourceManager("TalveLio.MyResource",
			System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// Stays empty unless OK is pressed; read it after ShowDialog returns OK.
		/// </summary>
		public string currentPass = "";

		public Password(string fileName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			UpdateUI();
			labelFile.Text = fileName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelFile = new System.Windows.Forms.Label();
			this.labelPass = new System.Windows.Forms.Label();
			this.textBoxPass = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelFile
			// 
			this.labelFile.Location = new System.Drawing.Point(8, 8);
			this.labelFile.Name = "labelFile";
			this.labelFile.Size = new System.Drawing.Size(312, 32);
			this.labelFile.TabIndex = 0;
			// 
			// labelPass
			// 
			this.labelPass.Location = new System.Drawing.Point(8, 48);
			this.labelPass.Name = "labelPass";
			this.labelPass.Size = new System.Drawing.Size(96, 23);
			this.labelPass.TabIndex = 1;
			// 
			// textBoxPass
			// 
			this.textBoxPass.Location = new System.Drawing.Point(112, 48);
			this.textBoxPass.Name = "textBoxPass";
			this.textBoxPass.PasswordChar = '*';
			this.textBoxPass.Size = new System.Drawing.Size(208, 20);
			this.textBoxPass.TabIndex = 2;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(168, 88);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(248, 88);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 4;
			// 
			// Password
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(328, 120);
			this.Controls.Add(this.labelFile);
			this.Controls.Add(this.labelPass);
			this.Controls.Add(this.textBoxPass);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Password";
			this.ResumeLayout(false);

		}
		#endregion

		private void UpdateUI()
		{
			labelPass.Text = m_ResourceManager.GetString("MsgPassword");
			buttonOK.Text = m_ResourceManager.GetString("ok");
			buttonCancel.Text = m_ResourceManager.GetString("cancel");
			this.Text = m_ResourceManager.GetString("PassTitle");
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			currentPass = textBoxPass.Text;
			// Setting DialogResult on a modal form closes it.
			this.DialogResult = DialogResult.OK;
		}
	}
}
