/*
 * Reads audit rows from the SystemLogs table and turns them into pages of display records and
 * readable change messages. Each public method opens its own primary-connection context, narrows
 * SystemLogs by school, record id, file or data type, and then counts or pages the rows. Where
 * they are given, the caller's filter and sort objects are applied in that order, and Skip/Take
 * paging comes last. Change-log and file-summary rows go through GenerateLogEntries, which builds
 * a message for each row. Student, teacher, subject and room rows are instead projected into small
 * data sets and copied into their model types.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Data;
using SelteRia.SortingAndFiltering;
using SelteRia.Business;
using static SelteRia.DBData.Primary.TDSContext;
using SystemLog = SelteRia.DBData.Primary.Model.SystemLog;

namespace SelteRia.Logging
{
    public class LogData
    {
        #region changelog
        /// <summary>
        /// Counts the rows that GetMultiLogData would page through, using the same school, type-set
        /// and filter conditions. Call it with the same filter to get a total that matches the
        /// pages. An empty types array matches no rows, so the result is 0.
        /// </summary>
        public static async Task<int> CountLogData(int schoolId, Log.DataType[] types, ChangeLogFilter filterExpression, int requestorId)
        {
            int rv = 0;
            // The enum values are cast to ints up front because the DataType column stores ints,
            // and EF can turn Contains on an int array into an SQL IN list.
            int[] workTypes = (from p in types select (int)p).ToArray();

            using (TDSContext db = new TDSContext(ConnectionType.Primary, enableSensitiveLogging: false, shouldSetRequestorAndSchool: false))
            {
                rv = await filterExpression.GenerateFilteredQuery(db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && workTypes.Contains(p.DataType))).CountAsync();
            }

            return rv;
        }

        /// <summary>
        /// Returns one page of change-log entries for a single data type in a school, newest first
        /// unless the caller's sort says otherwise. The school access check is awaited before any
        /// query runs.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetLogData(int schoolId, Log.DataType type, int pageIndex, int pageSize, ChangeLogSort sortExpression, ChangeLogFilter filterExpression, int requestorId)
        {
            await SelteRia.Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // Adds a descending Date column to the caller's sort object before the query is built.
            // The passed-in object is changed, not a copy.
            sortExpression.AddSortedColumn(ChangeLogColumns.Date, ColumnSort.Direction.Descending);

            using (TDSContext db = new TDSContext(ConnectionType.Primary, enableSensitiveLogging: false, shouldSetRequestorAndSchool: false))
            {
                // The filter is applied first, then the sort, then paging. Paging must come after
                // sorting, or the page contents would not be stable between requests. pageIndex is
                // zero-based: pageIndex 2 with pageSize 25 skips 50 rows and returns rows 51 to
                // 75.
                SystemLog[] queryResults = await sortExpression.GenerateSortedQuery(filterExpression.GenerateFilteredQuery(db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.DataType.Equals((int)type))))
                    .Skip(pageIndex * pageSize).Take(pageSize)
                    .ToArrayAsync();

                // Awaited inside the using block so the context is still alive while entries are
                // built from its entities.
                return await GenerateLogEntries(queryResults, db);
            }
        }

        /// <summary>
        /// Does the same as GetLogData, but for a set of data types, so one page can mix several
        /// kinds of records.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetMultiLogData(int schoolId, Log.DataType[] types, int pageIndex, int pageSize, ChangeLogSort sortExpression, ChangeLogFilter filterExpression, int requestorId)
        {
            await SelteRia.Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int[] workTypes = (from p in types select (int)p).ToArray();

            sortExpression.AddSortedColumn(ChangeLogColumns.Date, ColumnSort.Direction.Descending);

            using (TDSContext db = new TDSContext(ConnectionType.Primary, enableSensitiveLogging: false, shouldSetRequestorAndSchool: false))
            {
                SystemLog[] queryResults = await sortExpression.GenerateSortedQuery(filterExpression.GenerateFilteredQuery(db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && workTypes.Contains(p.DataType))))
                    .Skip(pageIndex * pageSize).Take(pageSize)
                    .ToArrayAsync();

                return await GenerateLogEntries(queryResults, db);
            }
        }
        /// <summary>
        /// Builds change-log (per-record) messages. It is the default overload used by GetLogData
        /// and GetMultiLogData.
        /// </summary>
        protected static async Task<IEnumerable<LogSummaryEntry>> GenerateLogEntries(IEnumerable<SystemLog> logData, TDSContext db)
        {
            return await GenerateLogEntries(logData, db, false);
        }

        /// <summary>
        /// Maps each log row to a LogSummaryEntry in input order. The flag selects which message
        /// builder is used: false gives the per-record change wording, and true gives the
        /// file-summary wording.
        /// </summary>
        protected static async Task<IEnumerable<LogSummaryEntry>> GenerateLogEntries(IEnumerable<SystemLog> logData, TDSContext db, bool isSystemLogSummary)
        {
            List<LogSummaryEntry> logEntryList = new List<LogSummaryEntry>();

            foreach (SystemLog sl in logData)
            {
                // Rewrites FieldName on the entity itself before any message uses it. For example,
                // "Balance1" becomes "Semester 1". FieldName must be non-null here because Replace
                // is called on it directly.
                sl.FieldName = sl.FieldName.Replace("Balance", "Semester ");

                // IsNew and IsDeleted are only set for rows without a FileID. Adds or deletes that
                // carry a file id are never flagged, even though they have the same operation.
                logEntryList.Add(new LogSummaryEntry()
                {
                    ActionDate = sl.ActionDate,
                    DataID = sl.DataID,
                    Username = sl.ActionUserNavigation.Username,
                    IsNew = sl.FileID == null && sl.Operation == (int)Log.Operation.Add,
                    IsDeleted = sl.FileID == null && sl.Operation == (int)Log.Operation.Delete,
                    Message = !isSystemLogSummary ? GenerateStudentLogMessage(sl, Log.GetTypeName(sl.DataType)) : GenerateSystemLogSummaryMessage(sl)
                });
            }

            return logEntryList.ToArray();
        }

        /// <summary>
        /// Builds a one-sentence change message for the row's operation. The code in parentheses is
        /// only included when DataCode is non-empty. For example, entity "Room", DataName
        /// "ScienceLab" and DataCode "R12" give "Room Science Lab (R12) was added". An operation
        /// not listed gives an empty string.
        /// </summary>
        internal static string GenerateStudentLogMessage(SystemLog logEntry, string entityName)
        {
            switch ((Log.Operation)logEntry.Operation)
            {
                case Log.Operation.Add: return String.Format((logEntry.DataCode != null && logEntry.DataCode.Length > 0) ? "{0} {1} ({2}) was added" : "{0} {1} was added", entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                // For edits, the field name is split at each lower-to-upper case boundary, so
                // "RoomName" becomes "Room Name". Empty start or end values are shown as the bare
                // word nothing; other values are quoted. Example: "...had its value for Room Name
                // changed from nothing to \"Lab\"".
                case Log.Operation.Edit: return String.Format((logEntry.DataCode != null && logEntry.DataCode.Length > 0) ? "{0} {1} ({2}) had its value for {3} changed from {4} to {5}" : "{0} {1} had its value for {3} changed from {4} to {5}", entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode, Regex.Replace(logEntry.FieldName, "([a-z])([A-Z])", "$1 $2"), (String.IsNullOrEmpty(logEntry.StartValue)) ? "nothing" : "\"" + logEntry.StartValue + "\"", (String.IsNullOrEmpty(logEntry.EndValue)) ? "nothing" : "\"" + logEntry.EndValue + "\"");
                case Log.Operation.Recycle: return String.Format((logEntry.DataCode != null && logEntry.DataCode.Length > 0) ? "{0} {1} ({2}) was recycled" : "{0} {1} was recycled", entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                case Log.Operation.Restore: return String.Format((logEntry.DataCode != null && logEntry.DataCode.Length > 0) ? "{0} {1} ({2}) was restored" : "{0} {1} was restored", entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                case Log.Operation.Delete: return String.Format((logEntry.DataCode != null && logEntry.DataCode.Length > 0) ? "{0} {1} ({2}) was deleted" : "{0} {1} was deleted", entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                case Log.Operation.Publish: return String.Format((logEntry.DataCode != null && logEntry.DataCode.Length > 0) ? "{0} {1} ({2}) was published" : "{0} {1} was published", entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                case Log.Operation.Unpublish: return String.Format((logEntry.DataCode != null && logEntry.DataCode.Length > 0) ? "{0} {1} ({2}) was unpublished" : "{0} {1} was unpublished", entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                default: return String.Empty;
            }
        }
        #endregion

        #region student

        /// <summary>
        /// Counts the Student-type log rows for one student id after the caller's filter. It pairs
        /// with GetStudentLogEntries for paging totals.
        /// </summary>
        public static async Task<int> GetStudentLogEntryCount(int studentId, StudentFilter filterExpression, int requestorId)
        {
            int rv = 0;

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                rv = await filterExpression.GenerateFilteredQuery(
                    db.SystemLogs
                        .Where(log => log.DataID.Equals(studentId) && log.DataType.Equals((int)Log.DataType.Student)))
                    .CountAsync();
            }

            return rv;
        }

        /// <summary>
        /// Returns one page of a student's log rows as student models. Only the modifier name,
        /// date, data id, code (as Ssid) and name (as FirstName) are filled; every other property
        /// keeps its default.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Student>> GetStudentLogEntries(int studentId, int pageIndex, int pageSize, StudentSort sortExpression, StudentFilter filterExpression, int requestorId)
        {
            List<NORLAVEX_Student> rv = new List<NORLAVEX_Student>();

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                // The projection runs in SQL after filtering and sorting, so the username comes
                // from a join on the acting user rather than from loading full entities.
                StudentLogDataSet[] queryResults = await sortExpression.GenerateSortedQuery(
                    filterExpression.GenerateFilteredQuery(
                        db.SystemLogs
                            .Where(log => log.DataID.Equals(studentId) && log.DataType.Equals((int)Log.DataType.Student))))
                    .Select(p => new StudentLogDataSet()
                        {
                            ActionUser = p.ActionUserNavigation.Username,
                            DataId = p.DataID,
                            Ssid = p.DataCode,
                            FirstName = p.DataName,
                            Date = p.ActionDate
                        })
                    .Skip(pageIndex * pageSize).Take(pageSize)
                    .ToArrayAsync();

                // Copies each projected row into a new model, keeping the query's order.
                foreach (StudentLogDataSet student in queryResults)
                {
                    NORLAVEX_Student newStudent = new NORLAVEX_Student();
                    newStudent.DateModified = student.Date;
                    newStudent.ModifierName = student.ActionUser;
                    newStudent.DataId = student.DataId;
                    newStudent.Ssid = student.Ssid;
                    newStudent.FirstName = student.FirstName;

                    rv.Add(newStudent);
                }
            }

            return rv;
        }

        #endregion

        #region teacher

        /// <summary>
        /// Counts the Teacher-type log rows for one teacher id after the caller's filter, matching
        /// the rows GetTeacherLogEntries pages through.
        /// </summary>
        public static async Task<int> GetTeacherLogEntryCount(int teacherId, TeacherFilter filterExpression, int requestorId)
        {
            int rv = 0;

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                rv = await filterExpression.GenerateFilteredQuery(
                    db.SystemLogs
                        .Where(log => log.DataID.Equals(teacherId) && log.DataType.Equals((int)Log.DataType.Teacher)))
                    .CountAsync();
            }

            return rv;
        }

        /// <summary>
        /// Returns one page of a teacher's log rows as teacher models. The log's DataCode becomes
        /// TeacherId and DataName becomes FirstName. Other properties stay at their defaults.
        /// </summary>
        public static async Task<IEnumerable<TDS_Teacher>> GetTeacherLogEntries(int teacherId, int pageIndex, int pageSize, TeacherSort sortExpression, TeacherFilter filterExpression, int requestorId)
        {
            List<TDS_Teacher> rv = new List<TDS_Teacher>();

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                TeacherLogDataSet[] queryResults = await sortExpression.GenerateSortedQuery(
                    filterExpression.GenerateFilteredQuery(
                        db.SystemLogs.Where(
                            log => log.DataID.Equals(teacherId) && log.DataType.Equals((int)Log.DataType.Teacher))))
                    .Select(p => new TeacherLogDataSet()
                        {
                            ActionUser = p.ActionUserNavigation.Username,
                            DataId = p.DataID,
                            TeacherId = p.DataCode,
                            FirstName = p.DataName,
                            Date = p.ActionDate
                        })
                    .Skip(pageIndex * pageSize).Take(pageSize)
                    .ToArrayAsync();

                // Builds the returned list in the sorted page order from the query.
                foreach (TeacherLogDataSet teacher in queryResults)
                {
                    TDS_Teacher newTeacher = new TDS_Teacher();
                    newTeacher.DateModified = teacher.Date;
                    newTeacher.ModifierName = teacher.ActionUser;
                    newTeacher.DataId = teacher.DataId;
                    newTeacher.TeacherId = teacher.TeacherId;
                    newTeacher.FirstName = teacher.FirstName;

                    rv.Add(newTeacher);
                }
            }

            return rv;
        }
        #endregion

        #region subject

        /// <summary>
        /// Counts the Subject-type log rows for one subject id after the caller's filter, for
        /// paging GetSubjectLogEntries.
        /// </summary>
        public static async Task<int> GetSubjectLogEntryCount(int subjectId, SubjectFilter filterExpression, int requestorId)
        {
            int rv = 0;

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                rv = await filterExpression.GenerateFilteredQuery(
                    db.SystemLogs
                        .Where(
                            log => log.DataID.Equals(subjectId) && log.DataType.Equals((int)Log.DataType.Subject)))
                    .CountAsync();
            }

            return rv;
        }

        /// <summary>
        /// Returns one page of a subject's log rows as subject models. DataCode maps to
        /// Abbreviation and DataName to Name, and DataID is carried through as DataId.
        /// </summary>
        public static async Task<IEnumerable<TDS_Subject>> GetSubjectLogEntries(int subjectId, int pageIndex, int pageSize, SubjectSort sortExpression, SubjectFilter filterExpression, int requestorId)
        {
            List<TDS_Subject> rv = new List<TDS_Subject>();

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                SubjectLogDataSet[] queryResults = await sortExpression.GenerateSortedQuery(
                    filterExpression.GenerateFilteredQuery(
                        db.SystemLogs.Where(
                            log => log.DataID.Equals(subjectId) && log.DataType.Equals((int)Log.DataType.Subject))))
                    .Select(p => new SubjectLogDataSet()
                        {
                            Id = p.DataID,
                            Abbreviation = p.DataCode,
                            Name = p.DataName,
                            Date = p.ActionDate,
                            ActionUser = p.ActionUserNavigation.Username
                        })
                    .Skip(pageIndex * pageSize).Take(pageSize)
                    .ToArrayAsync();

                // Only the modifier, date, id, abbreviation and name are copied; other subject
                // properties keep their defaults.
                foreach (SubjectLogDataSet subject in queryResults)
                {
                    TDS_Subject newSubject = new TDS_Subject();
                    newSubject.DateModified = subject.Date;
                    newSubject.ModifierName = subject.ActionUser;
                    newSubject.DataId = subject.Id;
                    newSubject.Abbreviation = subject.Abbreviation;
                    newSubject.Name = subject.Name;

                    rv.Add(newSubject);
                }
            }

            return rv;
        }
        #endregion

        #region room

        /// <summary>
        /// Counts all Room-type log rows for one room id. No filter is applied, so this matches the
        /// row set that GetRoomLogEntries pages through.
        /// </summary>
        public static async Task<int> GetRoomLogEntryCount(int roomId, int requestorId)
        {
            int rv = 0;

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                rv = await db.SystemLogs.Where(sl => sl.DataID.Equals(roomId) && sl.DataType.Equals((int)Log.DataType.Room)).CountAsync();
            }

            return rv;
        }

        /// <summary>
        /// Returns one page of a room's log rows as room models, always ordered newest first. It
        /// takes no caller sort or filter.
        /// </summary>
        public static async Task<IEnumerable<TDS_Room>> GetRoomLogEntries(int roomId, int pageIndex, int pageSize, int requestorId)
        {
            List<TDS_Room> rv = new List<TDS_Room>();

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                // The ordering is applied to the projected Date, before Skip/Take, so each page is
                // a stable slice of the date-descending list.
                RoomLogDataSet[] queryResults = await db.SystemLogs.Where(sl => sl.DataID.Equals(roomId) && sl.DataType.Equals((int)Log.DataType.Room))
                    .Select(p => new RoomLogDataSet()
                            {
                                ActionUser = p.ActionUserNavigation.Username,
                                DataId = p.DataID,
                                ObjectName = p.DataName,
                                Date = p.ActionDate
                            })
                    .OrderByDescending(g => g.Date)
                    .Skip(pageIndex * pageSize).Take(pageSize)
                    .ToArrayAsync();

                // Only the modifier, date, id and room name are set on each model.
                foreach (RoomLogDataSet room in queryResults)
                {
                    TDS_Room newRoom = new TDS_Room();
                    newRoom.DateModified = room.Date;
                    newRoom.ModifierName = room.ActionUser;
                    newRoom.DataId = room.DataId;
                    newRoom.RoomName = room.ObjectName;

                    rv.Add(newRoom);
                }
            }

            return rv;
        }
        #endregion

        #region user

        /// <summary>
        /// Counts the User-type log rows for one user id after the caller's filter.
        /// </summary>
        public static async Task<int> GetUserLogEntryCount(int userId, UserFilter filterExpression, int requestorId)
        {
            int rv = 0;

            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                rv = await filterExpression.GenerateFilteredQuery(db.SystemLogs.Where(log => log.DataID.Equals(userId) && log.DataType.Equals((int)Log.DataType.User)))
                    .CountAsync();
            }

            return rv;
        }
        #endregion

        #region system log summary
        /// <summary>
        /// Counts the log rows written for one file of a given file type in a school, after the
        /// filter. It uses the same conditions as GetSystemLogSummaryData.
        /// </summary>
        public static async Task<int> CountSystemLogSummaryData(int schoolId, ImportExport.FileType fileType, int fileId, ChangeLogFilter filterExpression)
        {
            int rv = 0;

            using (TDSContext db = new TDSContext(ConnectionType.Primary, enableSensitiveLogging: false, shouldSetRequestorAndSchool: false))
            {
                rv = await filterExpression.GenerateFilteredQuery(db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.FileType.Equals((int)fileType) && p.FileID.Equals(fileId))).CountAsync();
            }

            return rv;
        }

        /// <summary>
        /// Returns one page of the log rows tied to one file, with messages in the file-summary
        /// wording. The school access check runs first, and Date descending is added to the sort.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetSystemLogSummaryData(int schoolId, ImportExport.FileType fileType, int fileId, int pageIndex, int pageSize, ChangeLogSort sortExpression, ChangeLogFilter filterExpression, int requestorId)
        {
            await SelteRia.Business.DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            sortExpression.AddSortedColumn(ChangeLogColumns.Date, ColumnSort.Direction.Descending);

            using (TDSContext db = new TDSContext(ConnectionType.Primary, enableSensitiveLogging: false, shouldSetRequestorAndSchool: false))
            {
                // Builds the base query separately; the filter and then the sort wrap it before
                // paging.
                IQueryable<SystemLog> query = db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.FileID.Equals(fileId) && p.FileType.Equals((int)fileType));
                SystemLog[] queryResults = await sortExpression.GenerateSortedQuery(filterExpression.GenerateFilteredQuery(query)).Skip(pageIndex * pageSize).Take(pageSize).ToArrayAsync();

                // Passing true selects GenerateSystemLogSummaryMessage for every row in the page.
                return await GenerateLogEntries(queryResults, db, true);
            }
        }

        /// <summary>
        /// Builds the file-summary message from the data type name, the friendly field name and one
        /// value. Add quotes EndValue, and Edit quotes both StartValue and EndValue. Recycle,
        /// restore, delete, publish and unpublish quote StartValue. Unlike the per-record messages,
        /// empty values are shown as "" rather than nothing. Example edit: "The field Room Name was
        /// changed from \"A\" to \"B\" for Room R12."
        /// </summary>
        private static string GenerateSystemLogSummaryMessage(SystemLog logEntry)
        {
            switch ((Log.Operation)logEntry.Operation)
            {
                case Log.Operation.Add: return String.Format("The {0} with a {1} value of \"{2}\" was created.", GetDataTypeFriendlyName(logEntry.DataType), GetFriendlyName(logEntry.FieldName), logEntry.EndValue);
                case Log.Operation.Edit: return String.Format("The field {0} was changed from \"{1}\" to \"{2}\" for {3} {4}.", GetFriendlyName(logEntry.FieldName), logEntry.StartValue, logEntry.EndValue, GetDataTypeFriendlyName(logEntry.DataType), logEntry.DataCode);
                case Log.Operation.Recycle: return String.Format("The {0} with a {1} value of \"{2}\" was recycled.", GetDataTypeFriendlyName(logEntry.DataType), GetFriendlyName(logEntry.FieldName), logEntry.StartValue);
                case Log.Operation.Restore: return String.Format("The {0} with a {1} value of \"{2}\" was restored.", GetDataTypeFriendlyName(logEntry.DataType), GetFriendlyName(logEntry.FieldName), logEntry.StartValue);
                case Log.Operation.Delete: return String.Format("The {0} with a {1} value of \"{2}\" was deleted.", GetDataTypeFriendlyName(logEntry.DataType), GetFriendlyName(logEntry.FieldName), logEntry.StartValue);
                case Log.Operation.Publish: return String.Format("The {0} with a {1} value of \"{2}\" was published.", GetDataTypeFriendlyName(logEntry.DataType), GetFriendlyName(logEntry.FieldName), logEntry.StartValue);
                case Log.Operation.Unpublish: return String.Format("The {0} with a {1} value of \"{2}\" was unpublished.", GetDataTypeFriendlyName(logEntry.DataType), GetFriendlyName(logEntry.FieldName), logEntry.StartValue);
                default: return String.Empty;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Turns the stored int into the enum member name and spaces it out. An int with no
        /// matching Log.DataType member makes Enum.GetName return null, so the result is an empty
        /// string.
        /// </summary>
        private static string GetDataTypeFriendlyName(int dataType)
        {
            return GetFriendlyName(Enum.GetName(typeof(Log.DataType), dataType));
        }

        /// <summary>
        /// Inserts a space at three kinds of zero-width positions: before the last capital of a run
        /// that is followed by a lowercase letter ("HTMLFile" becomes "HTML File"); before any
        /// capital that follows a non-capital ("firstName" becomes "first Name"); and between a
        /// letter and a non-letter ("Room2" becomes "Room 2"). A null value gives an empty string.
        /// </summary>
        private static string GetFriendlyName(string value)
        {
            return (value != null ? new Regex("(?<=[A-Z])(?=[A-Z][a-z])" + "|" + "(?<=[^A-Z])(?=[A-Z])" + "|" + "(?<=[A-Za-z])(?=[^A-Za-z])").Replace(value, " ") : "");

        }
        #endregion
    }
}
