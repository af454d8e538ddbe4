/*
 * xUnit tests for Form1's tray icon. They cover the tooltip and icon colour when no device is
 * docked, with an empty clipboard, with data and during a transfer, and the Paste As item while
 * undocked. They also cover docking and undocking seen through the device folder, the About
 * dialog, and the cleanup done by Exit.
 */
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PocketPasteNew.Tests
{
    public class TrayTests
    {
        /// <summary>
        /// Read once for the class; every expected tooltip contains this version.
        /// </summary>
        static string Version = Ui.Strings.GetString("AppVersion");

        [Fact]
        public void TrayTextAndIconFollowConnectionAndClipboard()
        {
            string dev = Ui.Device(false);
            using (Form1 f = Ui.Start(dev))
            {
                NotifyIcon icon = (NotifyIcon)Ui.Get(f, "notifyIcon1");
                Assert.True(icon.Visible);
                // 1000 ms is the one-second interval that the settings tests restore.
                Assert.Equal(1000, ((Timer)Ui.Get(f, "timer1")).Interval);
                // With no device docked, a tick gives the not-connected tooltip and the red icon.
                Ui.Call(f, "timer1_Tick", null, null);
                Assert.Equal(Ui.Text("TrayIconNotConnected", Version), icon.Text);
                Assert.Same(Ui.Get(f, "iconRed"), icon.Icon);

                // Creating the folder docks the device. RAPI checks for the folder once a second,
                // so the connection arrives later, not at once.
                Directory.CreateDirectory(dev);
                Assert.True(Ui.Pump(() => Ui.Connected(f)));
                Clipboard.Clear();
                Ui.Call(f, "timer1_Tick", null, null);
                Ui.Call(f, "timer1_Tick", null, null);
                // Connected with an empty clipboard gives amber; with text on the clipboard the
                // icon turns green.
                Assert.Equal(Ui.Text("TrayIconNoData", Version), icon.Text);
                Assert.Same(Ui.Get(f, "iconAmber"), icon.Icon);

                Clipboard.SetText("some text");
                Ui.Call(f, "timer1_Tick", null, null);
                Ui.Call(f, "timer1_Tick", null, null);
                Assert.Equal(Ui.Text("TrayIconData", Version), icon.Text);
                Assert.Same(Ui.Get(f, "iconGreen"), icon.Icon);
            }
        }

        [Fact]
        public void TransferShowsPercentOfSizeOrPlainTextWhenSourceIsEmpty()
        {
            string dev = Ui.Device();
            using (Form1 f = Ui.Start(dev))
            {
                string source = Path.GetTempFileName();
                // The source holds 200 bytes and the target 50 so far: 50 / 200 is 25%, shown with
                // the total size.
                File.WriteAllBytes(source, new byte[200]);
                File.WriteAllBytes(Path.Combine(dev, "My Documents", "part.txt"), new byte[50]);
                Ui.Set(f, "m_sTransferringFileSource", source);
                Ui.Set(f, "m_sTransferringFileTarget", @"\My Documents\part.txt");
                Ui.Set(f, "bTransferring", true);
                Ui.Call(f, "updateIcon");
                Assert.Equal(Ui.Text("TrayIconTransferring2", Version, "25% of 200 bytes"), Ui.Tip(f));
                Assert.Same(Ui.Get(f, "iconTransfer"), ((NotifyIcon)Ui.Get(f, "notifyIcon1")).Icon);

                // A zero-byte source drops the percentage and gives the plain transferring
                // tooltip.
                File.WriteAllBytes(source, new byte[0]);
                Ui.Call(f, "updateIcon");
                Assert.Equal(Ui.Text("TrayIconTransferring", Version), Ui.Tip(f));
                Ui.Set(f, "bTransferring", false);
                File.Delete(source);
            }
        }

        [Fact]
        public void IconStaysGreenWhenTrayIconStatesAreOff()
        {
            using (Form1 f = Ui.Start(Ui.Device(false)))
            {
                SettingsDialog dlg = (SettingsDialog)Ui.Get(f, "settingsDlg");
                // With icon states off, the icon stays green even with no device docked, and only
                // the tooltip shows the state.
                dlg.SetSetting(configKeys.UseTrayIconStates, "False");
                Ui.Call(f, "UpdateSettings");
                Ui.Call(f, "updateIcon");
                Assert.Equal(Ui.Text("TrayIconNotConnected", Version), Ui.Tip(f));
                Assert.Same(Ui.Get(f, "iconGreen"), ((NotifyIcon)Ui.Get(f, "notifyIcon1")).Icon);
            }
        }

        [Fact]
        public void PasteAsReadsNotConnectedWithoutDevice()
        {
            using (Form1 f = Ui.Start(Ui.Device(false)))
            {
                MenuItem item = Ui.PasteAs(f);
                Assert.Equal(Ui.Strings.GetString("MenuClipboardNotConnected"), item.Text);
                // While undocked, the item is still enabled, sits first in the menu and shows the
                // not-connected text.
                Assert.True(item.Enabled);
                Assert.Equal(0, item.Index);
            }
        }

        [Fact]
        public void DeviceDockingAndUndockingReachTheTray()
        {
            string dev = Ui.Device();
            using (Form1 f = Ui.Start(dev))
            {
                Assert.NotEqual(Ui.Text("TrayIconNotConnected", Version), Ui.Tip(f));
                // Deleting the folder undocks the device; Form1 learns of it on a later poll.
                Directory.Delete(dev, true);
                Assert.True(Ui.Pump(() => !Ui.Connected(f)));
                Ui.Call(f, "updateIcon");
                Assert.Equal(Ui.Text("TrayIconNotConnected", Version), Ui.Tip(f));
                Directory.CreateDirectory(dev);
                // Recreating the folder must reconnect with no call from the test, which moves the
                // tooltip off the not-connected text.
                Assert.True(Ui.Pump(() => Ui.Tip(f) != Ui.Text("TrayIconNotConnected", Version)));
            }
        }

        [Fact]
        public void AboutShowsTitleAndVersion()
        {
            using (AboutDialog about = new AboutDialog())
            {
                Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == Ui.Strings.GetString("AppTitle"));
                Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == Version);
            }
        }

        [Fact]
        public void ExitSavesSettingsAndRemovesTheTrayIcon()
        {
            // Exit must dispose the form, clear the icon so it leaves the tray, stop both timers
            // and write the date format to HKCU\Software\PocketPaste. The test then deletes that
            // value so other tests see the default.
            Ui.OnOwnThread(() =>
            {
                Form1 f = Ui.Start(Ui.Device(false));
                SettingsDialog dlg = (SettingsDialog)Ui.Get(f, "settingsDlg");
                dlg.SetSetting(configKeys.DateTimeFormat, "yyyy");
                Ui.Call(f, "menuItemExit_Click", null, null);
                Assert.True(f.IsDisposed);
                Assert.Null(((NotifyIcon)Ui.Get(f, "notifyIcon1")).Icon);
                Assert.False(((Timer)Ui.Get(f, "timer1")).Enabled);
                Assert.False(((System.Timers.Timer)Ui.Get(f, "timer2")).Enabled);
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\PocketPaste", true))
                {
                    Assert.Equal("yyyy", key.GetValue("DateTimeFormat"));
                    key.DeleteValue("DateTimeFormat");
                }
            });
        }
    }
}
