using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PocketPasteNew
{
    /// <summary>
    /// A snapshot of the clipboard, taken when the object is made: either a copied file or text
    /// in one or more formats.
    /// </summary>
    public class PasteData
    {
        private static readonly Encoding encoding = new UTF8Encoding(false);
        private string filename = null;
        private Hashtable texts = new Hashtable();

        /// <summary>
        /// Throws when the clipboard cannot be read.
        /// </summary>
        public PasteData()
        {
            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
                throw new ExternalException("The clipboard could not be read.");

            // A string[] on Windows; Mono hands back the StringCollection that was set.
            IList files = data.GetData(DataFormats.FileDrop) as IList;
            if (files != null && files.Count > 0 && File.Exists((string)files[0]))
                filename = (string)files[0];

            string text = data.GetData(DataFormats.UnicodeText) as string;
            if (text == null)
                text = data.GetData(DataFormats.Text) as string;
            if (text != null)
            {
                texts[PasteFormats.Text] = text;
                Keep(PasteFormats.Rtf, data.GetData(DataFormats.Rtf));
                Keep(PasteFormats.Html, data.GetData(DataFormats.Html));
            }
        }

        private void Keep(PasteFormats f, object value)
        {
            if (value is string)
                texts[f] = value;
        }

        public bool IsFile()
        {
            return filename != null;
        }

        public bool IsText()
        {
            return texts.ContainsKey(PasteFormats.Text);
        }

        public bool IsSupported()
        {
            return IsFile() || IsText();
        }

        public string GetFilename()
        {
            return filename;
        }

        public string GetText()
        {
            return (string)texts[PasteFormats.Text];
        }

        /// <summary>
        /// [File] for a file; for text, every format held, in the enum's order.
        /// </summary>
        public PasteFormats[] GetFormats()
        {
            if (IsFile())
                return new PasteFormats[] { PasteFormats.File };
            ArrayList list = new ArrayList();
            foreach (PasteFormats f in Enum.GetValues(typeof(PasteFormats)))
            {
                if (texts.ContainsKey(f))
                    list.Add(f);
            }
            return (PasteFormats[])list.ToArray(typeof(PasteFormats));
        }

        public PasteFormats GetBestFormat()
        {
            return GetFormats()[0];
        }

        public string LookupFormatName(PasteFormats f)
        {
            switch (f)
            {
                case PasteFormats.Rtf: return "Rich Text";
                case PasteFormats.Html: return "HTML";
                case PasteFormats.File: return "File";
                default: return "Text";
            }
        }

        public string LookupFormatExtension(PasteFormats f)
        {
            switch (f)
            {
                case PasteFormats.Rtf: return "rtf";
                case PasteFormats.Html: return "htm";
                case PasteFormats.File: return Path.GetExtension(filename).TrimStart('.');
                default: return "txt";
            }
        }

        /// <summary>
        /// Writes the data in format f to a new temporary file and returns its path. The caller
        /// deletes the file.
        /// </summary>
        public string GetReadFilename(PasteFormats f)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, (string)texts[f], encoding);
            return path;
        }

        /// <summary>
        /// The bytes that will be copied: the file's length, or the text as written.
        /// </summary>
        public long GetSize()
        {
            if (IsFile())
                return new FileInfo(filename).Length;
            if (IsText())
                return encoding.GetByteCount(GetText());
            return 0;
        }

        public string GetSizeString()
        {
            return Form1.GetSizeString(GetSize());
        }
    }
}
