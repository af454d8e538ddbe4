/*
 * xUnit tests that drive Form1, PasteData and FilenameBox against a device folder on local disk.
 * They put data on the real clipboard, open the Paste As menu, click suggested names and check
 * what lands under My Documents. They also cover name numbering, size strings, text formats and
 * the guard against a double-click during a transfer. Form1 members are named by string here, so
 * renaming one in Form1 is not caught by the compiler.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PocketPasteNew.Tests
{
    public class PasteTests
    {
        /// <summary>
        /// Maps a name in the device's My Documents to its local path under dev, where the tests
        /// read the pasted files.
        /// </summary>
        static string Docs(string dev, string name)
        {
            return Path.Combine(dev, "My Documents", name);
        }

        [Fact]
        public void ClickingASuggestedNameCopiesTheTextAndDeletesTheTempFile()
        {
            string dev = Ui.Device();
            using (Form1 f = Ui.Start(dev))
            {
                Clipboard.SetText("hello world");
                MenuItem pasteAs = Ui.PasteAs(f);
                Assert.Equal(Ui.Strings.GetString("MenuClipboardData"), pasteAs.Text);
                // The first item shows the byte count and then the text; "hello world" is 11 bytes
                // in UTF-8.
                Assert.Equal("(11 bytes) hello world", pasteAs.MenuItems[0].Text);
                // Built from the current time with dd-MM-yy HHmm, the default date format that the
                // settings tests also expect.
                string date = DateTime.Now.ToString("dd-MM-yy HHmm");
                Assert.NotNull(Ui.Find(pasteAs, @"\Windows\Favorites\Text " + date + ".txt"));
                // The first item of the My Documents submenu ends with the enter-a-filename
                // prompt, so a typed name is offered ahead of the suggestions.
                Assert.EndsWith(Ui.Strings.GetString("MenuPasteEnterFilename"), Ui.Find(pasteAs, @"\My Documents\").MenuItems[0].Text);

                // After this click the text must be in the file and the temporary source file must
                // be gone. A fresh menu then moves on to number 2.
                Ui.Find(pasteAs, @"\My Documents\Text 1.txt").PerformClick();
                Assert.Equal("hello world", File.ReadAllText(Docs(dev, "Text 1.txt")));
                Assert.False(File.Exists((string)Ui.Get(f, "m_sTransferringFileSource")));
                Assert.NotNull(Ui.Find(Ui.PasteAs(f), @"\My Documents\Text 2.txt"));
            }
        }

        [Fact]
        public void SuggestedNamesTakeTheFirstFreeNumberAndAFreeDatedName()
        {
            string dev = Ui.Device();
            using (Form1 f = Ui.Start(dev))
            {
                Clipboard.SetText("x");
                Ui.Call(f, "updateClipboard");
                SettingsDialog dlg = (SettingsDialog)Ui.Get(f, "settingsDlg");
                dlg.SetSetting(configKeys.DateTimeFormat, "yyyy");
                string year = DateTime.Now.ToString("yyyy");
                // Worked example: N 1 and N 2 are taken, so the next number is 3. N <year>.txt and
                // N <year> (1).txt are taken, so the dated name gets (2).
                foreach (string n in new[] { "N 1.txt", "N 2.txt", "N " + year + ".txt", "N " + year + " (1).txt" })
                    File.WriteAllText(Docs(dev, n), "");
                // generateNames returns only the part between the prefix and .txt: the number
                // first, then the dated name.
                Assert.Equal(new[] { "3", year + " (2)" }, (string[])Ui.Call(f, "generateNames", @"\My Documents\N ", ".txt"));
                // An empty date format drops the dated suggestion and leaves only the number.
                dlg.SetSetting(configKeys.DateTimeFormat, "");
                Assert.Equal(new[] { "3" }, (string[])Ui.Call(f, "generateNames", @"\My Documents\N ", ".txt"));
            }
        }

        [Fact]
        public void TextFormatsAreReadInOrderAndSizedAsWritten()
        {
            // héllo holds one two-byte UTF-8 character, so its size is 6 bytes, not 5. Rtf is not
            // set, so the formats come out as Text and then Html.
            DataObject data = new DataObject();
            data.SetData(DataFormats.UnicodeText, "héllo");
            data.SetData(DataFormats.Html, "<b>héllo</b>");
            Clipboard.SetDataObject(data);
            PasteData p = new PasteData();
            Assert.Equal(new[] { PasteFormats.Text, PasteFormats.Html }, p.GetFormats());
            Assert.Equal(PasteFormats.Text, p.GetBestFormat());
            Assert.Equal(6, p.GetSize());
            Assert.Equal("6 bytes", p.GetSizeString());
            string tmp = p.GetReadFilename(PasteFormats.Html);
            Assert.Equal("<b>héllo</b>", File.ReadAllText(tmp));
            File.Delete(tmp);
            // Reflection is needed because GetSizeString is a non-public static member of Form1.
            var size = typeof(Form1).GetMethod("GetSizeString", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal("2 KB", size.Invoke(null, new object[] { 1500L }));
            // 3,500,000 / 1024 / 1024 is about 3.338, which shows as 3.34. The expected text uses
            // ToString, so the decimal separator follows the current culture.
            Assert.Equal((3.34).ToString() + " MB", size.Invoke(null, new object[] { 3500000L }));
        }

        [Fact]
        public void FilenameBoxOffersTheDefaultNameAndTheSize()
        {
            Clipboard.SetText("hello world");
            // The PasteData is read from the text set just above, so the size label must say 11
            // bytes.
            using (FilenameBox box = new FilenameBox(new PasteData(), @"\My Documents\Text.txt"))
            {
                Assert.Equal(@"\My Documents\Text.txt", box.getFilename());
                Assert.Contains(box.Controls.Cast<Control>(), c => c.Text.Contains("11 bytes"));
                // Enter and Escape reach OK and Cancel through the form's accept and cancel
                // buttons.
                Assert.Equal(DialogResult.OK, ((Button)box.AcceptButton).DialogResult);
                Assert.Equal(DialogResult.Cancel, ((Button)box.CancelButton).DialogResult);
            }
        }

        [Fact]
        public void ACopiedFileIsPastedUnderItsOwnNameAndKept()
        {
            string dev = Ui.Device();
            // The GUID gives a unique name; the file must be pasted under that same name and must
            // stay in place afterwards.
            string file = Path.Combine(Path.GetTempPath(), "pp-" + Guid.NewGuid().ToString("N") + ".dat");
            File.WriteAllText(file, "file data");
            using (Form1 f = Ui.Start(dev))
            {
                Clipboard.SetFileDropList(new StringCollection { file });
                MenuItem pasteAs = Ui.PasteAs(f);
                Assert.Equal(Ui.Strings.GetString("MenuClipboardFile"), pasteAs.Text);
                // "file data" is 9 bytes, and the item shows the source path in place of the text.
                Assert.Equal("(9 bytes) " + file, pasteAs.MenuItems[0].Text);
                Ui.Find(pasteAs, @"\My Documents\" + Path.GetFileName(file)).PerformClick();
                Assert.Equal("file data", File.ReadAllText(Docs(dev, Path.GetFileName(file))));
                Assert.True(File.Exists(file));
                // With a file on the clipboard, File is the only format and therefore the best
                // one.
                Assert.Equal(PasteFormats.File, new PasteData().GetBestFormat());
            }
        }

        [Fact]
        public void DoubleClickIsIgnoredDuringATransfer()
        {
            string dev = Ui.Device();
            using (Form1 f = Ui.Start(dev))
            {
                Clipboard.SetText("hello world");
                // A transfer marked as being prepared makes the double-click do nothing: no file
                // appears, and the menu shows the transferring text.
                Ui.Set(f, "bPreparingTransfer", true);
                Ui.Call(f, "notifyIcon1_DoubleClick", null, null);
                Assert.Empty(Directory.GetFiles(Path.Combine(dev, "My Documents")));
                Assert.Equal(Ui.Strings.GetString("MenuClipboardTransferring"), Ui.PasteAs(f).Text);
            }
        }

        [Fact]
        public void CopyGoesAheadWhenSpaceAndDirectoryAreThere()
        {
            string dev = Ui.Device();
            using (Form1 f = Ui.Start(dev))
            {
                Clipboard.SetText("hello world");
                Ui.Call(f, "updateClipboard");
                // Only 11 bytes are to be copied and My Documents is still empty, so the free
                // space is the full 32 MB default and the check passes.
                Assert.True((bool)Ui.Call(f, "checkFreeSpace", Ui.Get(f, "pasteData")));
                Assert.Equal(32L * 1024 * 1024, (long)Ui.Call(f, "getFreeSpace"));
                Assert.True((bool)Ui.Call(f, "IsDirValid", "/My Documents"));
                Assert.False((bool)Ui.Call(f, "IsDirValid", "/Missing"));
                // Rejected although that folder exists, so a leading separator is required.
                Assert.False((bool)Ui.Call(f, "IsDirValid", "My Documents"));
                string source = Path.GetTempFileName();
                // After the copy the file is on the device and the local source has been removed.
                Assert.True((bool)Ui.Call(f, "CopyFile", Ui.Get(f, "pasteData"), source, @"\My Documents\a.txt", true));
                Assert.True(File.Exists(Docs(dev, "a.txt")));
                Assert.False(File.Exists(source));
            }
        }
    }
}
