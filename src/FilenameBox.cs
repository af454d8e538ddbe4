/*
 * A fixed-size Paste As dialog that states the clipboard data's size and pre-fills the path box
 * with the caller's default. getFilename returns the box text whether OK or Cancel closed the
 * dialog, so callers check the dialog result.
 */
using System;
using System.Windows.Forms;

namespace PocketPasteNew
{
	/// <summary>
	/// Asks for the device path and name under which the clipboard data is pasted.
	/// </summary>
	public class FilenameBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelSize;
		private System.Windows.Forms.TextBox textBoxFilename;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public FilenameBox(PasteData data, string def)
		{
			InitializeComponent();

			this.labelSize.Text = "Paste " + data.GetSizeString() + " to this device file:";
			this.textBoxFilename.Text = def;
		}

		public string getFilename()
		{
			return this.textBoxFilename.Text;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelSize = new System.Windows.Forms.Label();
			this.textBoxFilename = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelSize
			// 
			this.labelSize.Location = new System.Drawing.Point(8, 8);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(336, 16);
			this.labelSize.TabIndex = 0;
			// 
			// textBoxFilename
			// 
			this.textBoxFilename.Location = new System.Drawing.Point(8, 28);
			this.textBoxFilename.MaxLength = 256;
			this.textBoxFilename.Name = "textBoxFilename";
			this.textBoxFilename.Size = new System.Drawing.Size(336, 20);
			this.textBoxFilename.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(176, 56);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(264, 56);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "&Cancel";
			// 
			// FilenameBox
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(352, 88);
			this.Controls.Add(this.labelSize);
			this.Controls.Add(this.textBoxFilename);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilenameBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Paste As";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
