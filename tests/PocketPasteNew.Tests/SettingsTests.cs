/*
 * xUnit tests for SettingsDialog and for how Form1 applies it. Edits take effect only after OK
 * followed by Form1's UpdateSettings, and Cancel restores the last applied values. Settings
 * round-trip through HKCU\Software\PocketPaste across an exit and a fresh start. The run-at-logon
 * choice is checked as the PocketPaste value in the current user's Run key.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PocketPasteNew.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Null when no PocketPaste entry exists under the Run key.
        /// </summary>
        static object RunValue()
        {
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                return run.GetValue("PocketPaste");
        }

        [Fact]
        public void OkAppliesAndForm1RereadsCancelThrowsEditsAway()
        {
            using (Form1 f = Ui.Start(Ui.Device(false)))
            {
                SettingsDialog dlg = (SettingsDialog)Ui.Get(f, "settingsDlg");
                CheckBox startup = (CheckBox)Ui.Get(dlg, "checkBoxStartup");
                // The trackbar counts seconds: 3 must become a 3000 ms timer interval.
                startup.Checked = true;
                ((TrackBar)Ui.Get(dlg, "trackBarUpdateInterval")).Value = 3;
                ((CheckBox)Ui.Get(dlg, "checkBoxIconStates")).Checked = false;
                Ui.Call(dlg, "buttonOK_Click", null, null);
                // Form1 rereads the settings here; only then are its Run value, timer and icon
                // flag checked.
                Ui.Call(f, "UpdateSettings");
                Assert.Equal(Application.ExecutablePath, RunValue());
                Assert.Equal(3000, ((Timer)Ui.Get(f, "timer1")).Interval);
                Assert.False((bool)Ui.Get(f, "bUseIcon"));

                startup.Checked = false;
                ((CheckBox)Ui.Get(dlg, "checkBoxUpdateInterval")).Checked = false;
                // Cancel discards both cleared boxes: the startup box is checked again and the
                // stored interval is still 3.
                Ui.Call(dlg, "buttonCancel_Click", null, null);
                Assert.True(startup.Checked);
                Assert.Equal("3", dlg.GetSetting(configKeys.TimerInterval));

                startup.Checked = false;
                ((CheckBox)Ui.Get(dlg, "checkBoxUpdateInterval")).Checked = false;
                // This time OK applies the cleared boxes, which removes the Run value and stops
                // the timer rather than changing its interval.
                Ui.Call(dlg, "buttonOK_Click", null, null);
                Ui.Call(f, "UpdateSettings");
                Assert.Null(RunValue());
                Assert.False(((Timer)Ui.Get(f, "timer1")).Enabled);
            }
        }

        [Fact]
        public void IntervalTextAndDateExampleFollowTheControls()
        {
            using (SettingsDialog dlg = new SettingsDialog(null))
            {
                CheckBox interval = (CheckBox)Ui.Get(dlg, "checkBoxUpdateInterval");
                // The box text is a resource format filled with the interval: the bare word second
                // at first, then 5 seconds once the trackbar is at 5 and its Scroll handler has
                // run.
                Assert.Equal(Ui.Text("SettingsDialogIconInterval", "second"), interval.Text);
                ((TrackBar)Ui.Get(dlg, "trackBarUpdateInterval")).Value = 5;
                Ui.Call(dlg, "trackBarUpdateInterval_Scroll", null, null);
                Assert.Equal(Ui.Text("SettingsDialogIconInterval", "5 seconds"), interval.Text);
                Assert.DoesNotContain("!", ((CheckBox)Ui.Get(dlg, "checkBoxStartup")).Text + ((CheckBox)Ui.Get(dlg, "checkBoxIconStates")).Text);

                ComboBox format = (ComboBox)Ui.Get(dlg, "comboBoxDateTime");
                Label example = (Label)Ui.Get(dlg, "labelDateTimeFormatExample");
                // The example label shows a sample name, Text <date>.txt, in the typed format. A
                // lone % is not a valid .NET custom format, so the label reports it and
                // GetDateTimeFormat gives null. A blank format turns the feature off.
                format.Text = "yyyy";
                Assert.Equal("Text " + System.DateTime.Now.Year + ".txt", example.Text);
                format.Text = "%";
                Assert.Equal("Illegal format!", example.Text);
                Assert.Null(dlg.GetDateTimeFormat());
                format.Text = " ";
                Assert.Equal("Feature disabled.", example.Text);
            }
        }

        [Fact]
        public void DirectoriesAreAddedWhenTheyExistAndDeletedByKey()
        {
            string dev = Ui.Device();
            // Temp must exist on the device before it can be added.
            Directory.CreateDirectory(Path.Combine(dev, "Temp"));
            using (Form1 f = Ui.Start(dev))
            {
                SettingsDialog dlg = (SettingsDialog)Ui.Get(f, "settingsDlg");
                ListBox list = (ListBox)Ui.Get(dlg, "listBox1");
                TextBox box = (TextBox)Ui.Get(dlg, "textBoxDir");
                // The typed /Temp/ is stored as \Temp: slashes become backslashes and the trailing
                // one is dropped. Enter adds the entry and clears the box.
                box.Text = "/Temp/";
                Ui.Call(dlg, "textBoxDir_KeyPress", box, new KeyPressEventArgs('\r'));
                Assert.Contains(@"\Temp", list.Items.Cast<string>());
                Assert.Equal("", box.Text);

                // Paths without a leading separator are rejected, as are empty ones; dirExists is
                // false for a folder that is not on the device.
                Assert.False((bool)Ui.Call(dlg, "isDirValid", "Temp"));
                Assert.False((bool)Ui.Call(dlg, "isDirValid", ""));
                Assert.False((bool)Ui.Call(dlg, "dirExists", @"\Missing"));

                list.SelectedItem = @"\Temp";
                // Pressing Delete removes the selected entry.
                Ui.Call(dlg, "listBox1_KeyUp", list, new KeyEventArgs(Keys.Delete));
                Assert.DoesNotContain(@"\Temp", list.Items.Cast<string>());
            }
        }

        [Fact]
        public void SettingsSavedAtExitAreLoadedAtStartAndMissingOnesFallBack()
        {
            // The first instance changes two settings and exits, and exiting writes them to the
            // registry.
            Ui.OnOwnThread(() =>
            {
                Form1 f = Ui.Start(Ui.Device(false));
                SettingsDialog dlg = (SettingsDialog)Ui.Get(f, "settingsDlg");
                dlg.SetSetting(configKeys.TimerInterval, "7");
                dlg.SetSetting(configKeys.Directories, @"\Temp;");
                Ui.Call(f, "menuItemExit_Click", null, null);
            });
            // With DateTimeFormat deleted, the next start must fall back to dd-MM-yy HHmm.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\PocketPaste", true))
                key.DeleteValue("DateTimeFormat", false);
            using (Form1 f = Ui.Start(Ui.Device(false)))
            {
                SettingsDialog dlg = (SettingsDialog)Ui.Get(f, "settingsDlg");
                Assert.Equal(7000, ((Timer)Ui.Get(f, "timer1")).Interval);
                // The saved list \Temp; comes back as a single entry, so the trailing separator
                // adds no empty directory.
                Assert.Equal(new[] { @"\Temp" }, (string[])Ui.Get(f, "remoteDirs"));
                Assert.Equal("dd-MM-yy HHmm", dlg.GetSetting(configKeys.DateTimeFormat));
                // Puts back interval 1 and the three default directories and saves them, because
                // the registry keeps settings between tests and the tray tests expect a 1000 ms
                // timer.
                dlg.SetSetting(configKeys.TimerInterval, "1");
                dlg.SetSetting(configKeys.Directories, @"\;\Windows\Favorites;\My Documents;");
                dlg.SaveSettings();
            }
        }
    }
}
