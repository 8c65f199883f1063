namespace ActivateSoftware.Tools
{
	/// <summary>
	/// File kinds offered by SelectedFiles: V9 and V10 Daily Organiser and timetable files, or all
	/// files.
	/// </summary>
	public enum FileTypes
	{
		ftDOV9,
		ftTTDV9,
		ftDOV10,
		ftTTDV10,
		ftAll
	}
}
