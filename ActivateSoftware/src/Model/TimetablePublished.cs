/*
 * Record of one published timetable: names, folders, dates, comments, a deleted flag, group and
 * file path, held as public fields with one auto-property and no logic.
 */
using System;

namespace ActivateSoftware.Model
{
    /// <summary>
    /// Class for deserialize and serialize published timetables
    /// DON'T CHANGE NAMES!!!
    /// </summary>
    public class TimetablePublished
    {
        public string TimetableName;
        public string ArchiveName;
        public string Folder;
        public string GAFolder;
        public DateTime PublishDate;
        public DateTime StartDate;
        public string Comments;
        public bool Deleted;
        public string PublishedTimetableGroup;
        public string PublishedTimetableFilePath;
        public int SchoolName;

        public bool SaveV9
        {
            get;
            set;
        }
    }
}
