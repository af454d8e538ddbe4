/*
 * Edits the program's settings (startup, tray icon states, poll interval, file-name date format,
 * device upload directories) in a dialog backed by a string-keyed table that mirrors the registry.
 * LoadSettings reads the registry into the table, RefreshSettings pushes the table into the
 * controls, and ApplySettings copies the controls back into the table. SaveSettings writes the
 * table to the registry and is not called by the dialog itself. Directory checks go through the
 * RAPI connection to the device, which setRAPI can swap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using OpenNETCF.Desktop.Communication;

namespace PocketPasteNew
{
	public class SettingsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.ContextMenu contextMenuDirectory;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Parallel to configDefaults: a configKeys value cast to int indexes both arrays, so the
		/// enum's values must match these positions.
		/// </summary>
		private static string[] configKeyStrings = {
												  "UseTrayIconStates", "RunOnStartup", "TimerInterval", "Directories", "DateTimeFormat"
											 };

		/// <summary>
		/// Fallbacks used when a key is absent or null in the table: a 1-second interval and a
		/// semicolon-terminated directory list.
		/// </summary>
		private static object[] configDefaults = {
													 true,
													 false,
													 1,
													 @"\;\Windows\Favorites;\My Documents;", 
													 "dd-MM-yy HHmm"
												 };

		private System.Windows.Forms.MenuItem menuItemDelete;
		private System.Resources.ResourceManager rm;
		private RAPI rapi;
		/// <summary>
		/// Keys come from configKeyStrings; values are raw registry objects after LoadSettings
		/// (null when the value is missing) or strings after SetSetting.
		/// </summary>
		private System.Collections.Hashtable settingsTable;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TrackBar trackBarUpdateInterval;
		private System.Windows.Forms.CheckBox checkBoxUpdateInterval;
		private System.Windows.Forms.CheckBox checkBoxStartup;
		private System.Windows.Forms.CheckBox checkBoxIconStates;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.TextBox textBoxDir;
		private System.Windows.Forms.Button buttonDirAdd;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBoxDateTime;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelDateTimeFormatExample;
		private System.Windows.Forms.Panel panelGap1;
		private System.Windows.Forms.Panel panelGap2;
		private System.Windows.Forms.Panel panelIconUpdate;
		/// <summary>
		/// Cleared when the combo text fails as a DateTime format; GetDateTimeFormat then returns
		/// null.
		/// </summary>
		private bool bDateTimeValid=true;
		private Font illegalFont, goodFont;

		/// <summary>
		/// The constructor's order matters: controls must exist before their "!" texts are
		/// localized, and the table must be loaded before RefreshSettings reads it.
		/// </summary>
		public SettingsDialog(RAPI rapi)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			rm = new System.Resources.ResourceManager("PocketPasteNew.strings", System.Reflection.Assembly.GetExecutingAssembly());

			UpdateStrings(this.Controls);

			this.rapi = rapi;

			settingsTable = new Hashtable();
			LoadSettings();
			RefreshSettings();
		}

		/// <summary>
		/// A control whose text starts with "!" gets the resource string named by the rest, e.g.
		/// "!SettingsDialogRunOnStartup" looks up "SettingsDialogRunOnStartup". Only controls whose
		/// text was not replaced are searched for children.
		/// </summary>
		private void UpdateStrings(ICollection controls)
		{
			foreach (Control c in controls)
			{
				if (c != null && c.Text != null && c.Text.StartsWith("!"))
				{
					c.Text = rm.GetString(c.Text.Substring(1));
				}
				else if (c != null && c.Controls != null)
				{
					UpdateStrings(c.Controls);
				}
			}
		}


		private string AppGetTitle() 
		{
			return rm.GetString("AppTitle");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SettingsDialog));
			this.panel2 = new System.Windows.Forms.Panel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.panel5 = new System.Windows.Forms.Panel();
			this.labelDateTimeFormatExample = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.comboBoxDateTime = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.panelGap2 = new System.Windows.Forms.Panel();
			this.panelIconUpdate = new System.Windows.Forms.Panel();
			this.trackBarUpdateInterval = new System.Windows.Forms.TrackBar();
			this.checkBoxUpdateInterval = new System.Windows.Forms.CheckBox();
			this.checkBoxIconStates = new System.Windows.Forms.CheckBox();
			this.panelGap1 = new System.Windows.Forms.Panel();
			this.checkBoxStartup = new System.Windows.Forms.CheckBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.panel6 = new System.Windows.Forms.Panel();
			this.textBoxDir = new System.Windows.Forms.TextBox();
			this.buttonDirAdd = new System.Windows.Forms.Button();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.contextMenuDirectory = new System.Windows.Forms.ContextMenu();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panelIconUpdate.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarUpdateInterval)).BeginInit();
			this.tabPage2.SuspendLayout();
			this.panel6.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.buttonOK);
			this.panel2.Controls.Add(this.buttonCancel);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(4, 184);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(346, 32);
			this.panel2.TabIndex = 2;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.Location = new System.Drawing.Point(176, 8);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "&OK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(264, 8);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 23);
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.tabControl1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(4, 4);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(346, 180);
			this.panel3.TabIndex = 2;
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(346, 180);
			this.tabControl1.TabIndex = 2;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage1.Controls.Add(this.panel5);
			this.tabPage1.Controls.Add(this.panel4);
			this.tabPage1.Controls.Add(this.panelGap2);
			this.tabPage1.Controls.Add(this.panelIconUpdate);
			this.tabPage1.Controls.Add(this.checkBoxIconStates);
			this.tabPage1.Controls.Add(this.panelGap1);
			this.tabPage1.Controls.Add(this.checkBoxStartup);
			this.tabPage1.DockPadding.All = 4;
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(338, 154);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "General";
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.labelDateTimeFormatExample);
			this.panel5.Controls.Add(this.label3);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel5.Location = new System.Drawing.Point(4, 116);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(330, 24);
			this.panel5.TabIndex = 8;
			// 
			// labelDateTimeFormatExample
			// 
			this.labelDateTimeFormatExample.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelDateTimeFormatExample.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelDateTimeFormatExample.Location = new System.Drawing.Point(96, 0);
			this.labelDateTimeFormatExample.Name = "labelDateTimeFormatExample";
			this.labelDateTimeFormatExample.Size = new System.Drawing.Size(234, 24);
			this.labelDateTimeFormatExample.TabIndex = 10;
			this.labelDateTimeFormatExample.Text = "label4";
			this.labelDateTimeFormatExample.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Dock = System.Windows.Forms.DockStyle.Left;
			this.label3.Location = new System.Drawing.Point(0, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 24);
			this.label3.TabIndex = 9;
			this.label3.Text = "Example:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.comboBoxDateTime);
			this.panel4.Controls.Add(this.label2);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel4.Location = new System.Drawing.Point(4, 92);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(330, 24);
			this.panel4.TabIndex = 6;
			// 
			// comboBoxDateTime
			// 
			this.comboBoxDateTime.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxDateTime.Items.AddRange(new object[] {
																  "dd-MM-yy HHmm",
																  "MM-dd-yy HHmm",
																  "ddd, MMMM dd HHmm",
																  "HHmm",
																  "D"});
			this.comboBoxDateTime.Location = new System.Drawing.Point(96, 0);
			this.comboBoxDateTime.Name = "comboBoxDateTime";
			this.comboBoxDateTime.Size = new System.Drawing.Size(234, 21);
			this.comboBoxDateTime.TabIndex = 5;
			this.comboBoxDateTime.TextChanged += new System.EventHandler(this.comboBoxDateTime_TextChanged);
			// 
			// label2
			// 
			this.label2.Dock = System.Windows.Forms.DockStyle.Left;
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 24);
			this.label2.TabIndex = 0;
			this.label2.Text = "Date/Time format:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip1.SetToolTip(this.label2, "The date/time format to use when naming files.");
			// 
			// panelGap2
			// 
			this.panelGap2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelGap2.Location = new System.Drawing.Point(4, 84);
			this.panelGap2.Name = "panelGap2";
			this.panelGap2.Size = new System.Drawing.Size(330, 8);
			this.panelGap2.TabIndex = 10;
			// 
			// panelIconUpdate
			// 
			this.panelIconUpdate.Controls.Add(this.trackBarUpdateInterval);
			this.panelIconUpdate.Controls.Add(this.checkBoxUpdateInterval);
			this.panelIconUpdate.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelIconUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.panelIconUpdate.Location = new System.Drawing.Point(4, 60);
			this.panelIconUpdate.Name = "panelIconUpdate";
			this.panelIconUpdate.Size = new System.Drawing.Size(330, 24);
			this.panelIconUpdate.TabIndex = 5;
			// 
			// trackBarUpdateInterval
			// 
			this.trackBarUpdateInterval.Dock = System.Windows.Forms.DockStyle.Fill;
			this.trackBarUpdateInterval.Location = new System.Drawing.Point(200, 0);
			this.trackBarUpdateInterval.Minimum = 1;
			this.trackBarUpdateInterval.Name = "trackBarUpdateInterval";
			this.trackBarUpdateInterval.Size = new System.Drawing.Size(130, 24);
			this.trackBarUpdateInterval.TabIndex = 4;
			this.trackBarUpdateInterval.Value = 1;
			this.trackBarUpdateInterval.Scroll += new System.EventHandler(this.trackBarUpdateInterval_Scroll);
			// 
			// checkBoxUpdateInterval
			// 
			this.checkBoxUpdateInterval.Dock = System.Windows.Forms.DockStyle.Left;
			this.checkBoxUpdateInterval.Location = new System.Drawing.Point(0, 0);
			this.checkBoxUpdateInterval.Name = "checkBoxUpdateInterval";
			this.checkBoxUpdateInterval.Size = new System.Drawing.Size(200, 24);
			this.checkBoxUpdateInterval.TabIndex = 3;
			this.checkBoxUpdateInterval.Text = "!SettingsDialogIconInterval";
			this.toolTip1.SetToolTip(this.checkBoxUpdateInterval, "Set how often PocketPaste should check for a device connection and data in the cl" +
				"ipboard.");
			this.checkBoxUpdateInterval.CheckedChanged += new System.EventHandler(this.checkBoxUpdateInterval_CheckedChanged);
			// 
			// checkBoxIconStates
			// 
			this.checkBoxIconStates.Checked = true;
			this.checkBoxIconStates.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxIconStates.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxIconStates.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.checkBoxIconStates.Location = new System.Drawing.Point(4, 36);
			this.checkBoxIconStates.Name = "checkBoxIconStates";
			this.checkBoxIconStates.Size = new System.Drawing.Size(330, 24);
			this.checkBoxIconStates.TabIndex = 2;
			this.checkBoxIconStates.Text = "!SettingsDialogUseMultiStateIcon";
			this.toolTip1.SetToolTip(this.checkBoxIconStates, "When enabled, the system tray icon will change colour depending on whether your d" +
				"evice is connected and if there is data in your clipboard.");
			this.checkBoxIconStates.CheckedChanged += new System.EventHandler(this.checkBoxIconStates_CheckedChanged);
			// 
			// panelGap1
			// 
			this.panelGap1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelGap1.Location = new System.Drawing.Point(4, 28);
			this.panelGap1.Name = "panelGap1";
			this.panelGap1.Size = new System.Drawing.Size(330, 8);
			this.panelGap1.TabIndex = 9;
			// 
			// checkBoxStartup
			// 
			this.checkBoxStartup.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxStartup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.checkBoxStartup.Location = new System.Drawing.Point(4, 4);
			this.checkBoxStartup.Name = "checkBoxStartup";
			this.checkBoxStartup.Size = new System.Drawing.Size(330, 24);
			this.checkBoxStartup.TabIndex = 1;
			this.checkBoxStartup.Text = "!SettingsDialogRunOnStartup";
			this.toolTip1.SetToolTip(this.checkBoxStartup, "With this enabled, PocketPaste will start automatically each time you start your " +
				"computer.");
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.panel6);
			this.tabPage2.Controls.Add(this.listBox1);
			this.tabPage2.Controls.Add(this.label1);
			this.tabPage2.DockPadding.All = 4;
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(338, 154);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Directories";
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.textBoxDir);
			this.panel6.Controls.Add(this.buttonDirAdd);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.panel6.Location = new System.Drawing.Point(4, 118);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(330, 24);
			this.panel6.TabIndex = 5;
			// 
			// textBoxDir
			// 
			this.textBoxDir.AutoSize = false;
			this.textBoxDir.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxDir.Location = new System.Drawing.Point(0, 0);
			this.textBoxDir.MaxLength = 256;
			this.textBoxDir.Name = "textBoxDir";
			this.textBoxDir.Size = new System.Drawing.Size(282, 24);
			this.textBoxDir.TabIndex = 2;
			this.textBoxDir.Text = "";
			this.textBoxDir.WordWrap = false;
			this.textBoxDir.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxDir_KeyPress);
			// 
			// buttonDirAdd
			// 
			this.buttonDirAdd.Dock = System.Windows.Forms.DockStyle.Right;
			this.buttonDirAdd.Location = new System.Drawing.Point(282, 0);
			this.buttonDirAdd.Name = "buttonDirAdd";
			this.buttonDirAdd.Size = new System.Drawing.Size(48, 24);
			this.buttonDirAdd.TabIndex = 3;
			this.buttonDirAdd.Text = "&Add";
			this.buttonDirAdd.Click += new System.EventHandler(this.buttonDirAdd_Click);
			// 
			// listBox1
			// 
			this.listBox1.ContextMenu = this.contextMenuDirectory;
			this.listBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.listBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.listBox1.Location = new System.Drawing.Point(4, 36);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(330, 82);
			this.listBox1.Sorted = true;
			this.listBox1.TabIndex = 1;
			this.listBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listBox1_KeyUp);
			// 
			// contextMenuDirectory
			// 
			this.contextMenuDirectory.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                     this.menuItemDelete});
			this.contextMenuDirectory.Popup += new System.EventHandler(this.contextMenuDirectory_Popup);
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Index = 0;
			this.menuItemDelete.Text = "&Delete";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(330, 32);
			this.label1.TabIndex = 3;
			this.label1.Text = "Specify the directories on your device where files may be uploaded.";
			// 
			// SettingsDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(354, 220);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.DockPadding.All = 4;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsDialog";
			this.Text = "PocketPaste Settings";
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panelIconUpdate.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trackBarUpdateInterval)).EndInit();
			this.tabPage2.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		private void trackBarUpdateInterval_Scroll(object sender, System.EventArgs e)
		{
			updateUpdateIntervalText();
		}

		/// <summary>
		/// Fills the resource format's {0}: a value of 1 gives "second" and 5 gives "5 seconds".
		/// This overwrites the text set by UpdateStrings.
		/// </summary>
		private void updateUpdateIntervalText()
		{
			if (this.trackBarUpdateInterval.Value == 1)
			{
				this.checkBoxUpdateInterval.Text = string.Format(rm.GetString("SettingsDialogIconInterval"), "second");
			}
			else if (this.trackBarUpdateInterval.Value > 1)
			{
				this.checkBoxUpdateInterval.Text = string.Format(rm.GetString("SettingsDialogIconInterval"), this.trackBarUpdateInterval.Value + " seconds");
			}
		}



		/// <summary>
		/// Keeps only the entries whose attributes include the Directory bit. It gives an empty
		/// array when there is no RAPI object or the connection fails.
		/// </summary>
		private string[] getDirectories(string dir)
		{
			if (rapi != null)
			{
				rapi.Connect();
				if (rapi.Connected)
				{
					FileList files = rapi.EnumFiles(dir);
					ArrayList dirs = new ArrayList();
					foreach (FileInformation f in files)
					{
						if ((((int)System.IO.FileAttributes.Directory) & ((int)f.FileAttributes)) == ((int)System.IO.FileAttributes.Directory))
						{
							dirs.Add(f.FileName);
						}
					}
					return (string[])dirs.ToArray(typeof (string));
				}
			}
			return new string[0];
		}

		/// <summary>
		/// The syntax check comes first, so malformed paths never reach the device. A RAPIException
		/// raised here reaches the retry loop in buttonDirAdd_Click.
		/// </summary>
		private bool dirExists(string dir)
		{
			if (!isDirValid(dir))
			{
				return false;
			}
			if (rapi != null)
			{
				rapi.Connect();
				if (rapi.Connected)
				{
					FileList files = rapi.EnumFiles(dir);
					// A non-null listing is taken as proof that the directory exists.
					return !(null==files);
				}
				return false;
			}
			return false;
		}

		private bool isDirValid(string dir)
		{
			// Forward slashes count as separators, so "/Temp" passes and "Temp" fails.
			dir = dir.Replace("/", "\\");
			if (dir.Length == 0 || (dir.Length >= 1 && !dir.StartsWith(@"\")))
			{
				return false;
			}
			if (!System.IO.Path.IsPathRooted(dir))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The outer loop retries the whole check after a RAPIException if the user picks Retry.
		/// After a directory is created, the inner break falls back into the outer loop, so the
		/// next pass finds it with dirExists and adds it.
		/// </summary>
		private void buttonDirAdd_Click(object sender, System.EventArgs e)
		{
			while (true) 
			{
				try
				{
					string dir = this.textBoxDir.Text;
					dir = dir.Replace("/", "\\");
					// Trims one trailing separator except on the root, e.g. "/Temp/" becomes
					// "\Temp" while "\" stays "\". This keeps duplicate detection consistent.
					if (!dir.Equals(@"\") && dir.EndsWith(@"\"))
					{
						dir = dir.Substring(0, dir.Length - 1);
					}
					if (listBox1.Items.Contains(dir))
					{
						MessageBox.Show("That path already exists in the list.\n\nTo remove a path, right-click on it and choose 'delete' from the menu.", "Path Exists", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						break;
					}
					if (dirExists(dir))
					{
						listBox1.Items.Add(dir);
						this.textBoxDir.Text = "";
						break;
					}
					else
					{
						if (!isDirValid(dir))
						{
							string errorText = string.Format(rm.GetString("IllegalDirectory"), dir);
							MessageBox.Show(this, errorText, rm.GetString("IllegalDirectoryTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
							break;
						}
						string dmsg = string.Format(rm.GetString("UseDirNotExist"), dir);
						DialogResult res = MessageBox.Show(this, dmsg, rm.GetString("UseDirNotExistTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
						if (res == DialogResult.No)
						{
							break;
						}
						while (true) 
						{
							try 
							{
								// Cancel here returns from the handler entirely, skipping the
								// outer loop.
								rapi.CreateDeviceDirectory(dir);
								break;
							}
							catch (RAPIException) 
							{
								string text = string.Format(rm.GetString("CreateDirFail"), dir);
								DialogResult res2 = MessageBox.Show(this, text, rm.GetString("CreateDirFailTitle"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
								if (res2 == DialogResult.Cancel) 
								{
									return;
								}
							}
						}
					}
				}
				catch (RAPIException )
				{
					DialogResult res = MessageBox.Show("Could not confirm directory - could not connect to device!", "Device not connected", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
					if (res == DialogResult.Cancel)
					{
						break;
					}
				}
			}
		}

		private void checkBoxUpdateInterval_CheckedChanged(object sender, System.EventArgs e)
		{
			this.trackBarUpdateInterval.Enabled = this.checkBoxUpdateInterval.Checked;
		}

		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			deleteSelected();
		}

		/// <summary>
		/// Reselects the same index so the following item gets the selection. Example: with 3
		/// items, deleting index 2 leaves 2 items; 2 &lt; 2 fails, so nothing is selected.
		/// </summary>
		private void deleteSelected()
		{
			object o = listBox1.SelectedItem;
			int index = listBox1.SelectedIndex;
			if (o != null)
			{
				listBox1.Items.Remove(o);
				if (listBox1.Items.Count > 0 && index < listBox1.Items.Count)
				{
					listBox1.SetSelected(index, true);
				}
			}
		}

		private void contextMenuDirectory_Popup(object sender, System.EventArgs e)
		{
			string sel = (string)listBox1.SelectedItem;
			this.menuItemDelete.Enabled = !(null == sel);
		}

		/// <summary>
		/// Adds or removes the "PocketPaste" value under
		/// HKCU\Software\Microsoft\Windows\CurrentVersion\Run. Any exception, including a missing
		/// key in the chain, returns false. DeleteValue with false does not fail when the value is
		/// absent.
		/// </summary>
		private bool SetOnWindowsStartup(bool b)
		{
			try
			{
				using (RegistryKey HKCU = Registry.CurrentUser)
				using (RegistryKey software = HKCU.OpenSubKey("Software", true))
				using (RegistryKey ms = software.OpenSubKey("Microsoft", true))
				using (RegistryKey win = ms.OpenSubKey("Windows", true))
				using (RegistryKey cur = win.OpenSubKey("CurrentVersion", true))
				using (RegistryKey runKey = cur.OpenSubKey("Run", true))
				{
					if (b)
					{
						runKey.SetValue("PocketPaste", Application.ExecutablePath);
					}
					else
					{
						runKey.DeleteValue("PocketPaste", false);
					}
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Every value is stored as a string, e.g. "True" or "False". An interval of "0" means the
		/// interval checkbox is off. The list box is sorted, so directories are stored in sorted
		/// order.
		/// </summary>
		public void ApplySettings()
		{
			SetSetting(configKeys.RunOnStartup, this.checkBoxStartup.Checked.ToString());
			SetSetting(configKeys.UseTrayIconStates, this.checkBoxIconStates.Checked.ToString());
			if (checkBoxUpdateInterval.Checked)
			{
				SetSetting(configKeys.TimerInterval, this.trackBarUpdateInterval.Value.ToString());
			}
			else
			{
				SetSetting(configKeys.TimerInterval, "0");
			}
			SetSetting(configKeys.DateTimeFormat, comboBoxDateTime.Text);
			string[] res = new string[this.listBox1.Items.Count];
			for (int q=0; q<res.Length; q++)
			{
				res[q] = (string)listBox1.Items[q];
			}
			string dirs = GatherUploadDirectories(res);
			SetSetting(configKeys.Directories, dirs);
		}

		/// <summary>
		/// Re-registers the startup entry on every call, and reports a failure only after the
		/// controls are filled. An interval of 0 or below unchecks the box and parks the track bar
		/// at its minimum.
		/// </summary>
		public void RefreshSettings()
		{
			this.checkBoxStartup.Checked = bool.Parse(GetSetting(configKeys.RunOnStartup));
			bool bSetOnStartup = SetOnWindowsStartup(bool.Parse(GetSetting(configKeys.RunOnStartup)));

			this.checkBoxIconStates.Checked = bool.Parse(GetSetting(configKeys.UseTrayIconStates));
			comboBoxDateTime.Text = GetSetting(configKeys.DateTimeFormat);

			updateDateTimeFormatText();

			int t = int.Parse(GetSetting(configKeys.TimerInterval));
			if (t > 0)
			{
				this.checkBoxUpdateInterval.Checked = true;
				this.trackBarUpdateInterval.Value = t;
			}
			else
			{
				this.checkBoxUpdateInterval.Checked = false;
				this.trackBarUpdateInterval.Value = this.trackBarUpdateInterval.Minimum;
			}
			updateUpdateIntervalText();

			string s = GetSetting(configKeys.Directories);
			string[] directories = ParseUploadDirectories(s);
			listBox1.Items.Clear();
			foreach (string dir in directories)
			{
				listBox1.Items.Add(dir);
			}

			if (!bSetOnStartup)
			{
				string action;
				if (bool.Parse(GetSetting(configKeys.RunOnStartup)))
				{
					action = "add itself to";
				}
				else
				{
					action = "remove itself from";
				}
				MessageBox.Show("PocketPaste was unable to " + action + " the startup list.\n\nUnder Windows XP, you can run 'msconfig' in order to prevent PocketPaste from running on startup.", "Settings Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Out-of-range keys give null. A key that is present but null, as LoadSettings stores for
		/// missing registry values, falls back to its default just like an absent key.
		/// </summary>
		public string GetSetting(configKeys k)
		{
			int index = (int)k;
			if (index < 0 || index >= configKeyStrings.Length)
			{
				return null;
			}
			string strKey = configKeyStrings[index];
			if (settingsTable.Contains(strKey))
			{
				if (settingsTable[strKey] == null)
				{
					return configDefaults[index].ToString();
				}
				return settingsTable[strKey].ToString();
			}
			else
			{
				return configDefaults[index].ToString();
			}
		}

		/// <summary>
		/// Adds or overwrites the value; it returns false only when k falls outside
		/// configKeyStrings.
		/// </summary>
		public bool SetSetting(configKeys k, string val)
		{
			int index = (int)k;
			if (index < 0 || index >= configKeyStrings.Length)
			{
				return false;
			}
			string strKey = configKeyStrings[index];
			if (settingsTable.ContainsKey(strKey))
			{
				settingsTable[strKey] = val;
			}
			else
			{
				settingsTable.Add(strKey, val);
			}
			return true;
		}

		/// <summary>
		/// CreateSubKey opens the PocketPaste key or creates it if missing. Hashtable.Add needs an
		/// empty table, which the constructor provides. Access-denied errors are ignored, so
		/// GetSetting falls back to its defaults.
		/// </summary>
		public void LoadSettings()
		{
			try
			{
				using (RegistryKey HKCU = Registry.CurrentUser)
				{
					RegistryKey software = HKCU.OpenSubKey("Software", true);
					RegistryKey pp = software.CreateSubKey("PocketPaste");
					foreach (string k in configKeyStrings)
					{
						object o = pp.GetValue(k);
						settingsTable.Add(k, o);
					}
					pp.Close();
					software.Close();
				}
			}
			catch (System.UnauthorizedAccessException )
			{
			}
		}

		public void setRAPI(RAPI r)
		{
			this.rapi = r;
		}

		/// <summary>
		/// Null entries are skipped, so values that were never loaded or set stay as they are in
		/// the registry.
		/// </summary>
		public void SaveSettings()
		{
			using (RegistryKey HKCU = Registry.CurrentUser)
			{

				RegistryKey software = HKCU.OpenSubKey("Software", true);
				RegistryKey pp = software.CreateSubKey("PocketPaste");

				foreach (string k in configKeyStrings)
				{
					if (settingsTable.ContainsKey(k) && settingsTable[k] != null)
					{
						pp.SetValue(k, settingsTable[k]);
					}
				}
				pp.Close();
				software.Close();
			}
		}

		/// <summary>
		/// RefreshSettings runs after the table is updated, so it re-registers startup and
		/// normalizes the controls.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			ApplySettings();
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Hide();
			RefreshSettings();
		}

		/// <summary>
		/// The table is untouched, so refreshing from it discards the user's unapplied edits.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Hide();
			RefreshSettings();
		}

		public string GetDateTimeFormat()
		{
			if (bDateTimeValid)
			{
				return GetSetting(configKeys.DateTimeFormat);
			}
			return null;
		}

		public string[] GetUploadDirectories()
		{
			string s = GetSetting(configKeys.Directories);
			return ParseUploadDirectories(s);
		}

		/// <summary>
		/// Terminates each entry with ";", e.g. {"\", "\Windows"} gives "\;\Windows;", the form
		/// ParseUploadDirectories reads back.
		/// </summary>
		public string GatherUploadDirectories(string[] dirs)
		{
			string t = "";
			foreach (string s in dirs)
			{
				t += s + ";";
			}
			return t;
		}

		/// <summary>
		/// Drops empty and unrooted pieces. For example, the default string splits into "\",
		/// "\Windows\Favorites", "\My Documents" and a trailing "", which is dropped, leaving 3
		/// entries.
		/// </summary>
		public string[] ParseUploadDirectories(string sDir)
		{
			string[] res = sDir.Split(';');
			ArrayList list = new ArrayList();
			foreach (string s in res)
			{
				if (s.Length > 0 && System.IO.Path.IsPathRooted(s))
				{
					list.Add(s);
				}
			}
			return (string[])list.ToArray(typeof(string));
		}

		private void textBoxDir_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter runs the same path as the Add button.
			if (e.KeyChar == '\r')
			{
				buttonDirAdd_Click(sender, e);
			}
		}

		private void comboBoxDateTime_TextChanged(object sender, System.EventArgs e)
		{
			updateDateTimeFormatText();
		}

		private void updateDateTimeFormatText()
		{
			// An empty format is reported as disabled without changing bDateTimeValid. A format
			// that DateTime.ToString rejects clears bDateTimeValid.
			// The two fonts are made once, on the first call, and then shared by every later one.
			if (goodFont == null)
			{
				// Both fonts derive from the label's current font, so only the style differs.
				illegalFont = new Font(this.labelDateTimeFormatExample.Font, FontStyle.Italic);
				goodFont = new Font(this.labelDateTimeFormatExample.Font, FontStyle.Regular);
			}
			if (this.comboBoxDateTime.Text.Trim().Length == 0)
			{
				this.labelDateTimeFormatExample.Font = illegalFont;
				this.labelDateTimeFormatExample.Text = "Feature disabled.";
				return;
			}
			try
			{
				this.labelDateTimeFormatExample.Font = goodFont;
				// Shows a sample file name: with "HHmm" at 14:05, the label reads "Text 1405.txt".
				this.labelDateTimeFormatExample.Text = "Text " + DateTime.Now.ToString(this.comboBoxDateTime.Text) + ".txt";
				bDateTimeValid = true;
			}
			catch (Exception)
			{
				this.labelDateTimeFormatExample.Font = illegalFont;
				this.labelDateTimeFormatExample.Text = "Illegal format!";
				bDateTimeValid = false;
			}
		}

		private void listBox1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				deleteSelected();
			}
		}

		/// <summary>
		/// The interval controls live in panelIconUpdate, so turning off icon states disables them
		/// too.
		/// </summary>
		private void checkBoxIconStates_CheckedChanged(object sender, System.EventArgs e)
		{
			panelIconUpdate.Enabled = this.checkBoxIconStates.Checked;
		}
	}
}
