/*
 * Holds the record of one timetable file transfer: the keys linking the file, school and timetable
 * file, the name and path, the transfer mode and state, a timestamp, a message, and counts of
 * students, subjects and classes.
 */
using System;

namespace ZenvaFen
{
    public class FileInitialisationItem
    {
        #region Properties
        public string FileKey { get; set; }
        public string SchoolKey { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public string TimetableFileKey { get; set; }
        public string TransferMode { get; set; } 
        public TimetablerFileState TransferStatus { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }

        public int StudentTotal { get; set; }
        public int SubjectTotal { get; set; }
        public int ClassTotal { get; set; }

        /// <summary>
        /// Copies each argument into the matching property in one call, with fileFey becoming
        /// FileKey; nothing is validated, so nulls, empty strings and any counts pass through
        /// unchanged.
        /// </summary>
        public static FileInitialisationItem BuildFileInitialisationObject(string fileFey, string schoolKey, string fileName, string path, string timetableFileKey, string transferMode, TimetablerFileState transferStatus, DateTime timeStamp, string message, int studentTotal, int subjectTotal, int classTotal)
        {
            return new FileInitialisationItem
            {
                FileKey = fileFey,
                SchoolKey = schoolKey,
                FileName = fileName,
                Path = path,
                TimetableFileKey = timetableFileKey,
                TransferMode = transferMode,
                TransferStatus = transferStatus,
                TimeStamp = timeStamp,
                Message = message,
                StudentTotal = studentTotal,
                SubjectTotal = subjectTotal,
                ClassTotal = classTotal
            }; 
        }
        #endregion
    }
}
