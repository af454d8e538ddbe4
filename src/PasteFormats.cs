namespace PocketPasteNew
{
    /// <summary>
    /// The forms in which clipboard data can be pasted. Text comes first, since a Paste_Item
    /// left at the default value pastes as plain text.
    /// </summary>
    public enum PasteFormats
    {
        Text, Rtf, Html, File
    }
}
