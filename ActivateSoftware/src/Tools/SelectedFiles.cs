using Microsoft.Win32;
using System.Collections.Generic;

namespace ActivateSoftware.Tools
{
	/// <summary>
	/// Class that exist file name using OpenFileDlg
	/// </summary>
	public class SelectedFiles
	{
		FileTypes _fileType;
		public FileTypes FileType { get => _fileType; set => _fileType = value; }

		private readonly OpenFileDialog _openFileDlg = new OpenFileDialog();
		
		/// <summary>
		/// Default Constructor - setting OpenFileDlg with Multiselect true and FileType to All
		/// </summary>
		public SelectedFiles()
		{
			_openFileDlg.Multiselect = true;
			_fileType = FileTypes.ftAll;
		}

		/// <summary>
		/// Writes DefaultExt and Filter from _fileType, replacing any earlier filter. An unlisted
		/// value leaves the previous filter in place.
		/// </summary>
		private void SetFileTypeFilter()
		{
			switch (_fileType)
			{
				case FileTypes.ftDOV9:
					_openFileDlg.DefaultExt = ".dof9";
					_openFileDlg.Filter = "Daily Organiser Files (.dof9)|*.dof9";
					break;
				case FileTypes.ftTTDV9:
					_openFileDlg.DefaultExt = ".ptf9";
					_openFileDlg.Filter = "Published Timetable Files(.ptf9)|*.ptf9"; // Filter files by extension
					break;
				case FileTypes.ftDOV10:
					_openFileDlg.DefaultExt = ".dfx";
					_openFileDlg.Filter = "Daily Organiser Files (.dfx)|*.dfx";
					break;
				case FileTypes.ftTTDV10:
					_openFileDlg.DefaultExt = ".tfx";
					// The V10 timetable choice lists two patterns, so the dialog starts on .tfx
					// and the user can switch to .tdf9.
					_openFileDlg.Filter = "V10 Timetable Files(.tfx)|*.tfx|V9 Timetable Files(.tdf9)|*.tdf9"; // Filter files by extension
					break;
				case FileTypes.ftAll:
					_openFileDlg.DefaultExt = "*.*";
					_openFileDlg.Filter = "All files (*.*)|*.*"; // Filter files by extension
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Must run after SetFileTypeFilter, because it appends to whatever that call left. Calling
		/// it twice without a reset would add the all-files entry twice.
		/// </summary>
		private void AppendShowAllFiles()
		{
			_openFileDlg.DefaultExt += "|*.*";
			// Filter entries come in "label|pattern" pairs, so this adds one more pair: label "
			// All files (*.*)", pattern "*.*".
			_openFileDlg.Filter += "| All files (*.*)|*.*"; // Filter files by extension
		}

		/// <summary>
		/// Displays OpenFileDialog filtered for FileType or selected to show all files
		/// </summary>
		/// <param name="showAllFiles">Default -> false: set to true to allow user to view all files in addition to the FileType selected</param>
		/// <returns>FileName or null if cancel</returns>
		public string ShowOpenFileDialog(bool showAllFiles = false)
		{
			// The filter is rebuilt on every call, so an all-files entry appended by an earlier
			// call does not carry over.
			SetFileTypeFilter();
			if (showAllFiles) AppendShowAllFiles();
			
			// ShowDialog returns a nullable bool; a closed or cancelled dialog counts as false and
			// gives null.
			if (_openFileDlg.ShowDialog().GetValueOrDefault())
			{
				// Multiselect is on, but only the first chosen file is returned here.
				return _openFileDlg.FileName;
			}
			return null;
		}

		/// <summary>
		/// Displays OpenFileDialog with selected file type filter
		/// </summary>
		/// <param name="fileTypes">FileType - see enum for values</param>
		/// <param name="showAllFiles">Default -> false: set to true to allow user to view all files in addition to the FileType selected</param>
		/// <returns>FileName or null if cancel</returns>
		public string ShowOpenFileDialog(FileTypes fileTypes, bool showAllFiles = false)
		{
			// The new type is kept in the instance, so later calls without a type reuse it.
			_fileType = fileTypes;
			// ShowOpenFileDialog(bool) rebuilds the filter itself, so this call is repeated work.
			SetFileTypeFilter();
			return ShowOpenFileDialog(showAllFiles);
		}
	}
}
