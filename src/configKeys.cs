namespace PocketPasteNew
{
	/// <summary>
	/// Indexes SettingsDialog's configKeyStrings and configDefaults: same names, same order.
	/// </summary>
	public enum configKeys
	{
		UseTrayIconStates, RunOnStartup, TimerInterval, Directories, DateTimeFormat
	}
}
