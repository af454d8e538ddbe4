/*
 * Runs a hidden tray application that copies what is on the desktop clipboard to a connected
 * mobile device through the OpenNETCF RAPI wrapper. A Windows Forms timer periodically takes a new
 * PasteData snapshot of the clipboard and recolours the tray icon to show the connection and data
 * state. Each time the tray menu opens, the Paste As submenu is rebuilt and a Hashtable is
 * refilled that maps every clickable item to its target path and format. A click, or a
 * double-click on the icon, goes through paste and PasteItem, which may ask for a file name, and
 * then CopyFile, which holds rapiLock for the whole copy while a second timer reports progress.
 * The bTransferring and bPreparingTransfer flags are shared between these paths, so a new paste
 * cannot start while one is under way.
 */
using System;
using OpenNETCF.Desktop.Communication;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Resources;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Drawing;

namespace PocketPasteNew
{
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemPasteAs;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Clipboard snapshot rebuilt by updateClipboard; null when building it threw, which every
        /// reader treats as "no data".
        /// </summary>
        private PasteData pasteData = null;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItemSettings;
        /// <summary>
        /// Device folders from the settings dialog, offered as paste targets under the tray menu;
        /// reloaded by UpdateSettings.
        /// </summary>
        private string[] remoteDirs;
        private Icon iconNormal, iconRed, iconGreen, iconAmber, iconTransfer;
        private System.Windows.Forms.Timer timer1;
        private System.Timers.Timer timer2;
        private System.Windows.Forms.MenuItem menuItemAbout;
        /// <summary>
        /// Current RAPI connection, replaced by rapiInit; null until the first successful
        /// construction.
        /// </summary>
        private RAPI rapi = null;
        /// <summary>
        /// Serialises replacing the RAPI object in rapiInit against a running copy in CopyFile, so
        /// the connection is not swapped mid-transfer.
        /// </summary>
        private object rapiLock = new object();
        /// <summary>
        /// Maps each clickable MenuItem of the current Paste As submenu to the Paste_Item it
        /// pastes; cleared and refilled on every menu popup, so it only holds items of the menu
        /// currently shown.
        /// </summary>
        private System.Collections.Hashtable lookUpPaste_Item;
        private System.Windows.Forms.MenuItem menuItem6;
        /// <summary>
        /// Position of the Paste As item in the tray menu, taken from the designer layout so each
        /// rebuilt item is inserted back at the same place.
        /// </summary>
        private int pasteAsIndex;
        private SettingsDialog settingsDlg = null;
        private bool bUseIcon;
        private ResourceManager rm;
        /// <summary>
        /// Local source and device target of the copy in progress; updateIcon reads them to compute
        /// the percentage shown in the tray tooltip.
        /// </summary>
        private string m_sTransferringFileSource = null,
            m_sTransferringFileTarget = null;
        /// <summary>
        /// True from the start of CopyFile until its finally block; updateIcon shows the transfer
        /// state and the menu refuses new pastes while it is set.
        /// </summary>
        private bool bTransferring;
        /// <summary>
        /// True while PasteItem is asking for names and preparing a copy, before CopyFile sets
        /// bTransferring, so the menu and double-click are blocked during the dialogs too.
        /// </summary>
        private bool bPreparingTransfer;

        /// <summary>
        /// A paste target: a device path and the clipboard format to write there. A null path, or
        /// one ending in a backslash, means the user is asked for a file name, with that folder (or
        /// the root) as the default.
        /// </summary>
        public struct Paste_Item{
            public string filename;
            public PasteFormats format;
        }

        /// <summary>
        /// Builds the tray form, loads icons and strings, applies the saved settings and opens the
        /// first RAPI connection; the settings dialog is created with a null RAPI and only gets the
        /// live one inside rapiInit.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            rapi = null;

            // This is a System.Timers.Timer, so its Elapsed handler runs on a thread-pool thread,
            // not the UI thread. It shows the progress of a copy, so it runs only while CopyFile
            // has it started.
            timer2 = new System.Timers.Timer(1000);
            timer2.AutoReset = true;
            timer2.Elapsed += new System.Timers.ElapsedEventHandler(timer2_Elapsed);
            
            // The Timer stays off until the first copy.
            timer2.Enabled = false;

            rm = new ResourceManager("PocketPasteNew.strings", Assembly.GetExecutingAssembly());
            // Read once here, before updateContextMenu ever replaces menuItemPasteAs, so it is the
            // designer's position (0).
            pasteAsIndex = menuItemPasteAs.Index;
            bTransferring = false;
            bPreparingTransfer = false;

            iconNormal = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("PocketPasteNew.iconGreen2.ico"));
            iconRed = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("PocketPasteNew.iconRed2.ico"));
            iconGreen = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("PocketPasteNew.iconGreen2.ico"));
            iconAmber = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("PocketPasteNew.iconAmber2.ico"));
            iconTransfer = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("PocketPasteNew.iconTransfer2.ico"));

            lookUpPaste_Item = new System.Collections.Hashtable();

            // Starts red, the "not connected" look, until the first timer tick or connection event
            // calls updateIcon.
            notifyIcon1.Icon = iconRed;

            settingsDlg = new SettingsDialog(rapi);
            // Needs timer1 from InitializeComponent and settingsDlg above; it starts or stops
            // polling according to the saved interval.
            UpdateSettings();

            rapiInit();
            notifyIcon1.Visible = true;

        }
			   
         /// <summary>
         /// Applies the settings dialog's values: the poll interval, whether the icon changes
         /// colour, and the upload folders.
         /// </summary>
         private void UpdateSettings()
        {
            int interval;

            string s = settingsDlg.GetSetting(configKeys.TimerInterval);

            // The setting is in seconds: "5" gives 5000 ms and starts polling, while "0" or a
            // negative value stops timer1, so the icon then only changes on connection events or
            // during a copy.
            interval = 1000 * int.Parse(s);
            if (interval > 0)
            {
                timer1.Interval = interval;
                timer1.Start();
            }
            else
            {
                timer1.Interval = 1000;
                timer1.Stop();
            }

            // When false, updateIcon still sets the tooltip text but always ends by showing the
            // green icon.
            bUseIcon = bool.Parse(settingsDlg.GetSetting(configKeys.UseTrayIconStates));
	
	    remoteDirs = settingsDlg.GetUploadDirectories();
        }
	
            
        /// <summary>
        /// Replaces the snapshot of the clipboard; any exception while reading it leaves pasteData
        /// null, which paste, pasteAsClick and the menu treat as nothing to paste.
        /// </summary>
        private void updateClipboard()
        {
         try
            {
                pasteData=new PasteData();
            }
            catch (Exception)
            {
                pasteData = null;
            }
        }


        /// <summary>
        /// Picks the tray icon and tooltip from four states in priority order: not connected (red),
        /// copying (transfer icon with a percentage), supported data (green) and anything else
        /// (amber).
        /// </summary>
        private void updateIcon()
        {
            if (rapi != null && rapi.Connected == true)
            {
                if (bTransferring)
                {
                    if (bUseIcon)
                    {
                        notifyIcon1.Icon = iconTransfer;
                    }

                    try
                    {
                        // Progress is the size of the partly written device file against the local
                        // source size. For example, 512000 bytes on the device of 2048000 local
                        // gives 25, shown as "25% of 1.95 MB".
                        long deviceSize = rapi.GetDeviceFileSize(m_sTransferringFileTarget);
                        long localSize = new System.IO.FileInfo(m_sTransferringFileSource).Length;
                        long percent = (deviceSize * 100) / localSize;

                        notifyIcon1.Text = string.Format(rm.GetString("TrayIconTransferring2"), rm.GetString("AppVersion"), percent + "% of "+GetSizeString(localSize) );
                    }
                    catch (Exception)
                    {
                        // Reached when the device size can't be read or the local size is zero
                        // (integer division by zero); the tooltip then shows the transfer without
                        // a percentage.
                        notifyIcon1.Text = String.Format(rm.GetString("TrayIconTransferring"), rm.GetString("AppVersion"));
                    }

                }
                else
                    if (pasteData != null && pasteData.IsSupported() == true)
                    {
                        if (bUseIcon == true)
                        {
                            notifyIcon1.Icon = iconGreen;
                        }

                        notifyIcon1.Text = String.Format(rm.GetString("TrayIconData"), rm.GetString("AppVersion"));
                    }
                    else
                    {
                        if (bUseIcon == true)
                        {
                            notifyIcon1.Icon = iconAmber;
                        }
                        notifyIcon1.Text = String.Format(rm.GetString("TrayIconNoData"), rm.GetString("AppVersion"));
                    }
            }
            else
            {
                if (bUseIcon == true)
                {
                    notifyIcon1.Icon = iconRed;
                }
                notifyIcon1.Text = String.Format(rm.GetString("TrayIconNotConnected"), rm.GetString("AppVersion"));
            }
            // Overrides the icon chosen above, so with the state icons turned off the icon stays
            // green whatever the state.
            if (bUseIcon == false)
                notifyIcon1.Icon = iconGreen;
        }


        private String AppGetTitle()
        {
            return rm.GetString("AppTitle");
        }

        /// <summary>
        /// Takes an ignored object argument so it fits single-argument delegate types; it just runs
        /// the parameterless overload.
        /// </summary>
        private void rapiInit(Object obj)
        {
            rapiInit();
        }

        /// <summary>
        /// Creates a new RAPI object under rapiLock and routes every connection and ActiveSync
        /// event to rapiConnected through asConnected. Because of the lock it waits for any copy
        /// running in CopyFile to finish.
        /// </summary>
        private void rapiInit()
        {

            lock (rapiLock)
            {
                try
                {
                    // The settings dialog is detached from the old connection before it is
                    // replaced, and is handed the new one once all handlers are attached.
                    if (rapi != null)
                        settingsDlg.setRAPI(null);

                    rapi = new RAPI();
                    rapi.RAPIConnected += new RAPIConnectedHandler(rapiConnected);
                    rapi.RAPIDisconnected += new RAPIConnectedHandler(rapiConnected);
                    rapi.ActiveSync.Active += new ActiveHandler(asConnected);
                    rapi.ActiveSync.Answer += new AnswerHandler(asConnected);
                    rapi.ActiveSync.Disconnect += new DisconnectHandler(asConnected);
                    rapi.ActiveSync.Error += new ErrorHandler(asConnected);
                    rapi.ActiveSync.Inactive += new InactiveHandler(asConnected);
                    rapi.ActiveSync.IPChange += new IPAddrHandler(ActiveSync_IPChange);
                    rapi.ActiveSync.Listen += new ListenHandler(asConnected);
                    rapi.ActiveSync.Terminated += new TerminatedHandler(asConnected);

                    settingsDlg.setRAPI(rapi);
                }
                catch (RAPIException)
                {

                }
            }
        }

        /// <summary>
        /// A RAPIException thrown while reading the Connected property counts as not connected
        /// rather than reaching the caller.
        /// </summary>
        private bool IsConnected()
        {
            try
            {
                return rapi != null && rapi.Connected;
            }
            catch (RAPIException)
            {
                return false;
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{

                    // Both timers are stopped before disposal so neither fires into a disposed
                    // form; timer2 was created outside the designer and is not in components, so
                    // it is disposed here.
                    timer1.Stop();

                    timer2.Stop();
                    timer2.Dispose();

                    // Mono's NotifyIcon does not add itself to components, so the tray icon is
                    // removed here.
                    notifyIcon1.Dispose();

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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItemPasteAs = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemSettings = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenu = this.contextMenu1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Initialising...";
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemPasteAs,
            this.menuItem1,
            this.menuItemSettings,
            this.menuItemAbout,
            this.menuItem6,
            this.menuItemExit});
            this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
            // 
            // menuItemPasteAs
            // 
            this.menuItemPasteAs.DefaultItem = true;
            this.menuItemPasteAs.Index = 0;
            this.menuItemPasteAs.Text = "&Paste As...";
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Index = 2;
            this.menuItemSettings.Text = "&Settings...";
            this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Index = 3;
            this.menuItemAbout.Text = "&About...";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 4;
            this.menuItem6.Text = "-";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 5;
            this.menuItemExit.Text = "E&xit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.Form1_Load);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
            // Exceptions not handled on the UI thread are shown in a plain message box by
            // Application_ThreadException.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			Application.Run(new Form1());
		}


        /// <summary>
        /// The form only hosts the tray icon and menu, so it is hidden as soon as it loads.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            base.Hide();
        }

        private void menuItemExit_Click(object sender, System.EventArgs e)
        {
             // Settings are saved before Dispose so they are written while the dialog still
             // exists; Dispose also removes the tray icon before the message loop ends.
             settingsDlg.SaveSettings();
            Dispose();
            Application.Exit();

        }


        /// <summary>
        /// The RAPIException is passed on to the caller; updateContextMenu catches it to show the
        /// not-connected item.
        /// </summary>
        bool CheckFileExists(String fn)
        {

            try
            {
                return rapi.DeviceFileExists(fn);
            }
            catch (RAPIException e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Suggests free device file names for a text paste: the first numbered name that doesn't
        /// exist yet and, if a date format is set, a date-stamped name. Returns nothing when
        /// disconnected, and just the clipboard file's own path when the clipboard holds a file.
        /// </summary>
        private string[] generateNames(string prefix, string suffix)
        {
            if (IsConnected() == false)
            {
                return new string[0];
            }

            string filename = null;

            if (pasteData.IsFile())
            {
                filename = pasteData.GetFilename();
            }

            if (filename != null)
            {
                string []output=new string[1];

                output[0] = filename;

                return output; 
            }

            ArrayList v = new ArrayList();

            // Tries prefix+1+suffix up to prefix+99+suffix. With prefix "\\Temp\\Text " and suffix
            // ".txt", if "Text 1.txt" and "Text 2.txt" exist, "3" is added; if all 99 exist, no
            // number is offered.
            for (int i = 1; i < 100; i++)
            {
                filename = prefix + i + suffix;

                if (!CheckFileExists(filename))
                {
                    v.Add("" + i);
                    break;
    
                }

            }

            string dateFormat = settingsDlg.GetDateTimeFormat();
            string fn = null,DTS=null;

            // An empty or blank date format offers no date-stamped name. A format that ToString
            // rejects leaves DTS null and is skipped the same way.
            if ((dateFormat == null) || (dateFormat.Trim().Length == 0))
            {
            }
            else
            {
                try
                {
                    DTS = DateTime.Now.ToString(dateFormat);
                    fn = prefix + DTS + suffix;

                }
                catch (Exception)
                {
                }
            }

            if (DTS != null)
            {

                // When the date-stamped name is taken, the suffixes " (1)" to " (9)" are tried in
                // turn and the first free one is offered. If all nine exist, no date name is
                // offered, so at most two names come back.
                if (CheckFileExists(fn))
                {
                    for (int i = 1; i < 10; i++)
                    {
                        fn = prefix + DTS + " (" + i + ")" + suffix;
                        if (!rapi.DeviceFileExists(fn))
                        {

                            v.Add(DTS + " (" + i + ")");
                            break;
                        }
                    }
                }
                else
                        v.Add(DTS);

            }

            String[] w = new String[v.Count];

            for (int i = 0; i < w.Length; i++)

                w[i] = v[i].ToString();

            return w;

        }

        /// <summary>
        /// Measures available physical memory on the device and uses that as its free space.
        /// </summary>
        private long getFreeSpace()
        {
            MEMORYSTATUS ms;
            rapi.GetDeviceMemoryStatus(out ms);

            return ms.dwAvailPhys;
        }

        /// <summary>
        /// Formats a byte count for display. 500 gives "500 bytes", 1500 gives "2 KB" (rounded up),
        /// and 3000000 gives "2.86 MB" (3000000/1048576, rounded to two places).
        /// </summary>
        internal static String GetSizeString(long sz)
        {
            if (sz < 1024)
                return sz + " bytes";
            else if (sz < 1048576)
                return Math.Ceiling(((double)sz) / 1024) + " KB";
            else
            {
                double d = sz / (1024.0 * 1024.0);
                d = System.Math.Round(d, 2);

                return d + " MB";
            }
        }


        /// <summary>
        /// Compares the data's size with the device's free memory. Retry measures again, Abort
        /// returns false, and Ignore falls through to the break and returns true, so the copy is
        /// tried anyway.
        /// </summary>
        private bool checkFreeSpace(PasteData data)
        {
            while (true)
            {

                long free = getFreeSpace();
                long needed = data.GetSize();

                if (needed <= free)
                    break;

                String s = String.Format(rm.GetString("NoSpace"), GetSizeString(needed), GetSizeString(free));
                DialogResult r;
                r = MessageBox.Show(s, rm.GetString("NoSpaceTitle"), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);

                if (r == DialogResult.Abort)
                    return false;

                if (r == DialogResult.Retry)
                    continue;

            break;


            }

            return true;
        }

        /// <summary>
        /// Click handler for the Paste As items built by updateContextMenu: it finds the clicked
        /// item's target in lookUpPaste_Item and passes it to PasteItem. An item missing from the
        /// table, or a lost connection, only shows a message.
        /// </summary>
        private void paste(Object sender, System.EventArgs e)
        {
            if (pasteData == null)

                return;

            if (IsConnected() == true)

            {

                MenuItem mi = (MenuItem)sender;

                if (lookUpPaste_Item.ContainsKey(mi))

                {

                    Object o = lookUpPaste_Item[mi];

                    if (o == null)

                    {

                        MessageBox.Show(this, rm.GetString("InternalError"), rm.GetString("InternalErrorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        return;

                    }

                    Paste_Item pi = (Paste_Item)o;

                    this.PasteItem(pi);

                }

                else

                {

                    MessageBox.Show(this, rm.GetString("Paste_ItemNotFound"), rm.GetString("Paste_ItemNotFoundTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            }
            else
            {
                MessageBox.Show(this, rm.GetString("NoConnectionReason"), rm.GetString("NoConnectionReasonTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        /// <summary>
        /// Turns a Paste_Item into a real copy. It finds the local source file for the format, asks
        /// for a name when the target is a folder or null, then calls CopyFile. The result is false
        /// on every path, and the callers don't use it.
        /// </summary>
        private bool PasteItem(Paste_Item pi)
        {
            string target;

            try
            {
                bPreparingTransfer = true;
                // Timer ticks renew the pasteData field while the dialogs are open, so the copy
                // keeps the snapshot taken here.
                PasteData data = pasteData;
                string actual = null;

                if (pi.format == PasteFormats.File)
                {
                    // A file on the clipboard is copied from its own path; any other format comes
                    // from a local file that PasteData writes for that format, which is removed
                    // afterwards.
                    actual = pasteData.GetFilename();
                }
                else
                {
                    actual = pasteData.GetReadFilename(pi.format);
                }

                target = pi.filename;

                if (target == null || target.EndsWith("\\"))
                {
                    if (pi.format == PasteFormats.File)
                    {
                        String sourceDir = "\\";
                        if (target != null)
                        {
                            sourceDir = target;
                        }

                        // The default name is the chosen folder plus the source's file name: with
                        // target "\\Temp\\" and a clipboard file "C:\\docs\\a.doc", the dialog
                        // starts at "\\Temp\\a.doc". A null target defaults to the device root.
                        String filename = System.IO.Path.GetFileName(actual);
                        target = getNewFilename(pasteData, sourceDir + filename);
                    }
                    else
                    {
                        String extension = "." + pasteData.LookupFormatExtension(pi.format);
                        String formatName = pasteData.LookupFormatName(pi.format);
                        String sourceDir = "\\";
                        if (target != null)
                        {
                            sourceDir = target;
                        }

                        // For data formats the default is the folder plus the format's name and
                        // extension.
                        target = getNewFilename(pasteData, sourceDir + formatName + extension);
                    }

                }

                if (target != null)
                {

                    // Only the temporary file written for a data format is deleted after the copy;
                    // a clipboard file is the user's own and is kept.
                    bool del = !(pi.format == PasteFormats.File);
                    CopyFile(data, actual, target, del);
                }
                else if (pi.format != PasteFormats.File)
                {
                    // Nothing is copied after a Cancel, so the temporary file is removed here.
                    File.Delete(actual);
                }

            }
            finally
            {
                bPreparingTransfer = false;
            }

            return false;
  
        }
  
        private void pasteAsClick(Object sender, System.EventArgs e)
        {
            if( pasteData == null )
                return;

            if (IsConnected() == true)
            {

                MenuItem mi = (MenuItem)sender;

                if (lookUpPaste_Item.Contains(mi)) 
  
  
                    {
    
                        Object o = lookUpPaste_Item[mi];

                        if (o == null)

                        {

                            MessageBox.Show(this, rm.GetString("InternalError"), rm.GetString("InternalErrorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            return;

                        }

                        Paste_Item pi = (Paste_Item)o;

                        this.PasteItem(pi);


                    }

                    else

                    {

                        MessageBox.Show(this, rm.GetString("Paste_ItemNotFound"), rm.GetString("Paste_ItemNotFoundTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    }

            }

            return;

        }

        /// <summary>
        /// Copies one local file to the device while holding rapiLock, and loops until it succeeds
        /// or the user gives up. Each pass checks free space, asks before overwriting, creates a
        /// missing parent folder on request, copies, and checks that the target now exists.
        /// </summary>
        private bool CopyFile(PasteData data, String source, String target, bool delete)
        {
             bool overwrite = false;

            try
            {
                lock (rapiLock)
                {
                    m_sTransferringFileSource = source;
                    m_sTransferringFileTarget = target;

                    bTransferring = true;

                    while (true)
                    {
                        // The free-space check measures the data being copied, not the pasteData
                        // field, which timer ticks renew while a dialog is open.
                        if (!checkFreeSpace(data))
                            break; // User chose to abort because there is not enough space

                        overwrite = false;
                        if (rapi.DeviceFileExists(target))
                        {
                            String m = String.Format(rm.GetString("OverwriteFile"), target);
                            DialogResult r = MessageBox.Show(this, m, rm.GetString("OverwriteFileTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                            if (r == DialogResult.No)
                                return false;

                            overwrite = true;
                        }

                        try
                        {
                            String parentDir = System.IO.Path.GetDirectoryName(target);
                            // Starts the progress updates via timer2_Elapsed; the finally block
                            // stops them on every exit, including a return from a dialog.
                            timer2.Start();
                            if (IsDirValid(parentDir) == true)
                            {
                                rapi.CopyFileToDevice(source, target, overwrite);

                                // The copy only counts as done if the file can be seen on the
                                // device afterwards; otherwise the thrown RAPIException goes to
                                // the Retry/Cancel prompt below.
                                if (rapi.DeviceFileExists(target))
                                {
                                    return true;
                                }
                                else
                                {
                                    throw new RAPIException("File not copied successfully.");
                                }

                            }
                            else
                            {
                                String m = String.Format(rm.GetString("PathNotExist"), target, parentDir);
                                DialogResult r = MessageBox.Show(this, m, rm.GetString("PathNotExistTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Error);

                                if (r == DialogResult.No)
                                    return false;

                                // After the folder is created, nothing returns, so the loop runs
                                // again from the free-space check and this time takes the copy
                                // branch.
                                rapi.CreateDeviceDirectory(parentDir);
                            }
                        }
                        catch (RAPIException e)
                        {
                            String m = String.Format(rm.GetString("WriteFail"), target, e.ToString());
                            DialogResult r = MessageBox.Show(this, m, rm.GetString("WriteFailTitle"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

                            // Retry goes round the loop again, including the free-space and
                            // overwrite checks.
                            if (r == DialogResult.Cancel)
                                return false;
                        }
                    }//while
                }//lock
            }//try
            finally
            {
                timer2.Stop();
                // Runs on every exit, so a temporary source is deleted even when the user declined
                // to overwrite or cancelled.
                if (delete)
                {
                    File.Delete(source);
                }
                bTransferring = false;
            }
            return false;
        }

        /// <summary>
        /// Shortens text for a menu label: a 25-character string with chars 20 becomes its first 20
        /// characters plus the suffix; strings of 20 or fewer come back unchanged.
        /// </summary>
        private String cutDown(string s, int chars, string suffix)
        {
            if (s.Length <= chars)
                return s;

            else
                return s.Substring(0, chars) + suffix;

        }

        private String cutDown(string s, int chars)
        {
            return cutDown(s, chars, ""); 
        }

        /// <summary>
        /// Shows the file name dialog, starting with def, until the user cancels or enters a rooted
        /// path that doesn't end in a backslash. For example, "notes.txt" (not rooted) and
        /// "\\Temp\\" (a folder) are both rejected and the dialog opens again.
        /// </summary>
        private String getNewFilename(PasteData data, String def)
        {
            FilenameBox fb;

            while (true)
            {  
                fb = new FilenameBox(data, def);

                DialogResult r = fb.ShowDialog(this);

                if (r != DialogResult.OK) // In fact, if the user cancels, then this method returns null.
                    return null; 

                if (fb.getFilename().Trim().EndsWith("\\")) // destination warrants a filename
                {
                    MessageBox.Show(this, rm.GetString("IllegalFilename"), rm.GetString("IllegalFilenameTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }
                else if (Path.IsPathRooted(fb.getFilename()) == false)
                {
                    MessageBox.Show(this, rm.GetString("IllegalFilename"), rm.GetString("IllegalFilenameTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }
                break;
            }
            return fb.getFilename();
        }


        private void contextMenu1_Popup(object sender, System.EventArgs e)
        {
            updateContextMenu();
        }

        /// <summary>
        /// Rebuilds the Paste As submenu on each popup from a new clipboard snapshot, and refills
        /// lookUpPaste_Item so that each clickable item maps to its target. Each key is a newly
        /// created MenuItem, so Add never hits a duplicate.
        /// </summary>
        private void updateContextMenu()
        {

            if (IsConnected() == true)

          {

            lookUpPaste_Item.Clear();



            updateClipboard();

            // The old item is removed and a new one is put back at pasteAsIndex, so the menu keeps
            // its order and no stale subitems or handlers remain.
            contextMenu1.MenuItems.Remove(menuItemPasteAs);

            menuItemPasteAs = new MenuItem();

            menuItemPasteAs.Text = rm.GetString("MenuClipboardNoData");

            menuItemPasteAs.MenuItems.Clear();

            menuItemPasteAs.Enabled = false;

            menuItemPasteAs.DefaultItem = true;

            contextMenu1.MenuItems.Add(pasteAsIndex, menuItemPasteAs);



            // The checks run in order. Unsupported data, or data still to be read, wins over an
            // active transfer, which wins over the file and text cases. Any other supported data
            // leaves the disabled placeholder text.
            if (pasteData == null || pasteData.IsSupported() == false)
            {
                menuItemPasteAs.Text = rm.GetString("MenuClipboardDataNotSupported");
            }
            else if (bTransferring == true || bPreparingTransfer == true)
            {
                menuItemPasteAs.Text = rm.GetString("MenuClipboardTransferring");
            }
            else if (pasteData.IsFile())
            {
                menuItemPasteAs.Text = rm.GetString("MenuClipboardFile");
                menuItemPasteAs.Enabled = true;

                EventHandler pasteHandler = new EventHandler(paste);


                String path = pasteData.GetFilename();
                String size = pasteData.GetSizeString();
                String filename = System.IO.Path.GetFileName(path);

                // The top item and the final "enter filename" item both map to pasteitem2 (null
                // name), which prompts for a name starting at the device root.
                MenuItem top = new MenuItem("(" + size + ") " + path, pasteHandler);

                menuItemPasteAs.MenuItems.Add(top);

                menuItemPasteAs.MenuItems.Add(new MenuItem("-"));


                foreach (string remoteDir in remoteDirs)
                {
                    string dir = remoteDir;
                    if (!dir.EndsWith("\\"))
                    {
                        dir = dir + "\\";
                    }

                    MenuItem dirmenu = new MenuItem(dir);

                    // Each folder submenu offers a direct paste to folder plus the file's own name
                    // (no prompt, since that path doesn't end in a backslash) and an "enter
                    // filename" item whose folder-only target opens the name dialog.
                    MenuItem nameItem = new MenuItem("" + dir + filename, pasteHandler);
                    dirmenu.MenuItems.Add(nameItem);
                    Paste_Item pasteitem0;
                    pasteitem0.filename = "" + dir + filename;
                    pasteitem0.format = PasteFormats.File;
                    lookUpPaste_Item.Add(nameItem, pasteitem0);

                    menuItemPasteAs.MenuItems.Add(dirmenu);




                    Paste_Item pasteitem;

                    pasteitem.filename = dir;
                    pasteitem.format = PasteFormats.File;
                    MenuItem m = new MenuItem(rm.GetString("MenuPasteEnterFilename"), pasteHandler);

                    lookUpPaste_Item.Add(m, pasteitem);

                    dirmenu.MenuItems.Add(m);
                }

                Paste_Item pasteitem2;
                pasteitem2.filename = null;
                pasteitem2.format = PasteFormats.File;
                MenuItem mm = new MenuItem(rm.GetString("MenuPasteEnterFilename"), pasteHandler);
                lookUpPaste_Item.Add(mm, pasteitem2);
                
                lookUpPaste_Item.Add(top, pasteitem2);
                

                menuItemPasteAs.MenuItems.Add(mm);

                menuItemPasteAs.Enabled = true;
            }

            else

            {

            try
            {

                if (pasteData.IsText() == true)
                {
                    EventHandler pasteHandler = new EventHandler(paste);

                    menuItemPasteAs.Text = rm.GetString("MenuClipboardData");
                    menuItemPasteAs.Enabled = true;

                    string txt = pasteData.GetText();

                    lookUpPaste_Item.Clear();

                    // The top item's target is the root folder "\\" with the format left at the
                    // enum's default value, so clicking it opens the name dialog at the root.
                    MenuItem top = new MenuItem("(" + pasteData.GetSizeString() + ") " + cutDown(txt, 20, "..."), pasteHandler);

                    Paste_Item topItem = new Paste_Item();
                    topItem.filename = "\\";
                    lookUpPaste_Item.Add(top, topItem);
                    menuItemPasteAs.MenuItems.Add(top);

                    menuItemPasteAs.MenuItems.Add(new MenuItem("-"));

                    PasteFormats[] formats = pasteData.GetFormats();

                    foreach (PasteFormats format in formats)
                    {
                        String fname = pasteData.LookupFormatName(format);

                        // The base of generated names is the format name plus a space: with a
                        // format name "Text", extension "txt" and folder "\\Temp\\", the offered
                        // names look like "\\Temp\\Text 3.txt".
                        String filename = "" + fname + " ";

                        MenuItem top_parent = new MenuItem(fname);

                        Paste_Item def;
                        def.filename = "\\";
                        def.format = format;
                        MenuItem m = new MenuItem("&0. " + rm.GetString("MenuPasteEnterFilename"), pasteHandler);
                        lookUpPaste_Item.Add(m, def);

                        // With more than one format, each gets its own submenu named after the
                        // format; with just one, its items go straight under Paste As.
                        if (formats.Length > 1)
                        {
                            top_parent.MenuItems.Add(m);
                            menuItemPasteAs.MenuItems.Add(top_parent);
                        }
                        else
                        {
                            menuItemPasteAs.MenuItems.Add(m);
                        }

                        int ii = 1;
                        foreach (string remoteDir in remoteDirs)
                        {

                            // Builds the menu access key: folders 1 to 9 use their digit, 10 to 35
                            // use 'A' to 'Z' (10 gives 'A'), and later ones get a space and no
                            // usable key.
                            char c = ii.ToString()[0];
                            if (ii > 9 && ii < 36)
                            {
                                c = (char)('A' + (ii - 10));
                            }
                            else if (ii >= 36)
                                c = ' ';

                            String dirPrefix = "&" + c + ". ";

                            ii++;

                            string dir = remoteDir;
                            if (!dir.EndsWith("\\"))
                            {
                                dir = dir + "\\";
                            }

                            MenuItem dirmenu = new MenuItem(dirPrefix + dir);

                            String extension = "." + pasteData.LookupFormatExtension(format);

                            Paste_Item pasteitem0;
                            pasteitem0.filename = dir;
                            pasteitem0.format = format;
                            MenuItem m0 = new MenuItem("&0. " + rm.GetString("MenuPasteEnterFilename"), pasteHandler);
                            lookUpPaste_Item.Add(m0, pasteitem0);
                            dirmenu.MenuItems.Add(m0);

                            // This can throw RAPIException through CheckFileExists if the device
                            // goes away while the menu is built; the catch below then swaps in a
                            // not-connected item.
                            string[] names = generateNames(dir + filename, extension);

                            int ij = 1;
                            foreach (string name in names)
                            {
                                char oc = ij.ToString()[0];
                                if (ij > 9 && ij < 36)
                                {
                                    oc = (char)('A' + (ij - 10));
                                }
                                else if (ij >= 36)
                                    ij = 32;


                                String namePrefix = "&" + oc + ". ";

                                ij++;

                                String file = dir + filename + name + extension;

                                MenuItem nameItem = new MenuItem(namePrefix + file, pasteHandler);


                                Paste_Item pasteitem;

                                pasteitem.filename = file;
                                pasteitem.format = format;

                                lookUpPaste_Item.Add(nameItem, pasteitem);

                                dirmenu.MenuItems.Add(nameItem);

                            }

                            {
                                if (formats.Length > 1)
                                {
                                    top_parent.MenuItems.Add(dirmenu);
                                }
                                else
                                {
                                    menuItemPasteAs.MenuItems.Add(dirmenu);
                                }
                            }

                        }

                    }
                    menuItemPasteAs.Enabled = true;

                }

            }
            catch (RAPIException) {
                // Replaces the partly built submenu with an item whose click explains that there
                // is no connection.
                contextMenu1.MenuItems.Remove(menuItemPasteAs);
                menuItemPasteAs = new MenuItem();
                menuItemPasteAs.Text = "Device not connected.";
                menuItemPasteAs.Click += new EventHandler(menuItemPasteAsNotConnected);
                menuItemPasteAs.MenuItems.Clear();
                menuItemPasteAs.DefaultItem = true;
                contextMenu1.MenuItems.Add(pasteAsIndex, menuItemPasteAs);
                return;
            }

            }

        }
            // no longer connected. Device is NOT present.

        else
        {
            // With no connection, the item stays enabled so that clicking it shows the reason
            // instead of doing nothing.
            contextMenu1.MenuItems.Remove(menuItemPasteAs);
            menuItemPasteAs = new MenuItem();
            menuItemPasteAs.Text = rm.GetString("MenuClipboardNotConnected");
            menuItemPasteAs.Enabled = true;
            menuItemPasteAs.Click += new EventHandler(menuItemPasteAsNotConnected);
            menuItemPasteAs.DefaultItem = true;
            contextMenu1.MenuItems.Add(pasteAsIndex, menuItemPasteAs);
        }


        }

        /// <summary>
        /// The icon is updated from the previous snapshot before the clipboard is read again, so it
        /// shows the state from one interval earlier.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            updateIcon();
            if (IsConnected() == true)
                updateClipboard();
        }




        private void menuItemPasteAsNotConnected(object sender, System.EventArgs e)
        {
            MessageBox.Show(this, rm.GetString("NoConnectionReason"), rm.GetString("NoConnectionReasonTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);

        }

        private void menuItemAbout_Click(object sender, System.EventArgs e)
        {
            AboutDialog dlg = new AboutDialog();
            dlg.ShowDialog();
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes, so UpdateSettings then applies whatever was
        /// changed; if it is already visible it is only raised, and the current values are applied
        /// again.
        /// </summary>
        private void menuItemSettings_Click(object sender, System.EventArgs e)
        {
            if (!settingsDlg.Visible)
            {
                settingsDlg.ShowDialog(this);
            }
            else
            {
                settingsDlg.BringToFront();
            }

            UpdateSettings();
        }



        /// <summary>
        /// A folder counts as valid when its path is rooted and RAPI can list it. For example,
        /// "\\Temp" is checked on the device, while "Temp" is rejected without a call.
        /// </summary>
        private bool IsDirValid(string dir)
        {
            if (Path.IsPathRooted(dir) == false)
            {
                return false;
            }

            if (IsConnected() == true)
            {
                FileList list;
                list = rapi.EnumFiles(dir);
                if (list != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A quick paste: the best format on the clipboard is sent with a null target, so the user
        /// is asked for a file name starting at the device root.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, System.EventArgs e)
        {
            if (IsConnected() == true)
            {
                if (bTransferring == true || bPreparingTransfer == true)
                {
                    // A transfer is already under way; the double-click is ignored.
                }
                else
                {

                    // Takes a new snapshot first, so the double-click pastes what is on the
                    // clipboard now, not what the last timer tick saw.
                    updateClipboard();
                    if (pasteData != null && pasteData.GetFormats().Length > 0)
                    {
                        Paste_Item pi;

                        pi.filename = null;
                        pi.format = pasteData.GetBestFormat();

                        this.PasteItem(pi);
                    }
                }
            }
            else
            {
                MessageBox.Show(this, rm.GetString("NoConnectionReason"), rm.GetString("NoConnectionReasonTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread every second while CopyFile has timer2 started, so the
        /// tooltip percentage keeps moving during the copy.
        /// </summary>
        private void timer2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            updateIcon();
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, "PocketPaste", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Handles both connection and disconnection: when connected it refreshes the snapshot and
        /// icon, and when disconnected with the device still present it asks RAPI to reconnect.
        /// </summary>
        private void rapiConnected()
        {
            if (rapi.Connected)
            {
                updateClipboard();
                updateIcon();

            }
            else if (rapi.DevicePresent)
                rapi.Connect(false, 5);	// Quietly try to reconnect a few times
        }

        /// <summary>
        /// Every ActiveSync event is handled alike; each only triggers a new check of the RAPI
        /// connection state.
        /// </summary>
        private void asConnected()
        {
            rapiConnected();


        }

        /// <summary>
        /// The new address is not used; an address change just triggers the same connection check.
        /// </summary>
        private void ActiveSync_IPChange(int IP)
        {
            asConnected();
        }
    }
}
