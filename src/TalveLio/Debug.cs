/*
 * A window with a read-only, scrolling text box that collects text passed to Debug_LoadMessage.
 * Closing the window only hides it, so the same instance keeps receiving text and can be shown
 * again.
 */
namespace TalveLio
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Debug window: shows what the submit server receives.
	/// </summary>
	public class Debug : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBoxMessage;

		// Initializing ResourceManager
		private System.Resources.ResourceManager m_ResourceManager = new System.Resources.ResourceManager("TalveLio.MyResource",
			System.Reflection.Assembly.GetExecutingAssembly());

		public Debug()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			UpdateUI();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.textBoxMessage = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBoxMessage
			// 
			this.textBoxMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxMessage.Multiline = true;
			this.textBoxMessage.Name = "textBoxMessage";
			this.textBoxMessage.ReadOnly = true;
			this.textBoxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxMessage.TabIndex = 0;
			// 
			// Debug
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 320);
			this.Controls.Add(this.textBoxMessage);
			this.Name = "Debug";
			this.Text = "Debug";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Debug_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		private void UpdateUI()
		{
			// This runs only from the constructor, so a later language change in Form1 does not
			// retitle this window.
			this.Text = m_ResourceManager.GetString("MenuDebug");
		}

		public void Debug_LoadMessage(string szMessage)
		{
			// AppendText adds to the end without clearing, so messages pile up for the life of the
			// window.
			textBoxMessage.AppendText(szMessage);
		}

		// The server keeps writing to this window: hide it instead of closing it
		private void Debug_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			this.Hide();
		}
	}
}
