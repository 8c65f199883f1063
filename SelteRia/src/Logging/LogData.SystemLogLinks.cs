/*
 * Reads change-log rows from the primary database and returns them as filtered, sorted and paged
 * results. Queries on SystemLogs, scoped by school plus data type or file, go through
 * GenerateLogEntries, which turns each row into a LogSummaryEntry with a readable message. The
 * per-entity history queries join a snapshot table to its link table and to SystemLog, and return
 * the snapshots stamped with the log's action date and user. Each method opens its own TDSContext
 * and disposes it before returning. Each count method starts from the same base conditions as its
 * matching page method, so counts and pages describe the same rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using SelteRia.Business;
using static SelteRia.Business.ImportExport;
using SelteRia.Data;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.SortingAndFiltering;
using static System.String;
using static SelteRia.Logging.Log;
using SystemLog = SelteRia.DBData.Primary.Model.SystemLog;

namespace SelteRia.Logging
{
    /// <summary>
    /// Holds only static members; the protected overloads of GenerateLogEntries can also be reached
    /// from derived classes.
    /// </summary>
    public class LogData
    {
        /// <summary>
        /// Counts SystemLogs rows for one school whose DataType is any of the given types, after
        /// the caller's filter is applied; it starts from the same base conditions as
        /// GetMultiLogData. An empty types array matches no rows, so the result is 0.
        /// </summary>
        public static async Task<int> CountLogData(int schoolId, DataType[] types, ChangeLogFilter filterExpression, int requestorId)
        {
            var   result    = 0;
            // DataType values are cast to int here because the DataType column is compared as an
            // int, and Contains on an int array becomes an IN list in the query.
            int[] workTypes = types.Select(p => (int)p).ToArray();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The count runs in the database, and the awaited result is read before the
                // context is disposed.
                result = await filterExpression.GenerateFilteredQuery(db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && workTypes.Contains(p.DataType))).CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns one page of summary entries for a single data type. Pages are zero-based:
        /// pageIndex 2 with pageSize 25 skips 50 rows and returns rows 51 to 75.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetLogData(int schoolId, DataType type, int pageIndex, int pageSize,
            ChangeLogSort sortExpression, ChangeLogFilter filterExpression, int requestorId)
        {
            // Awaited before the context is opened, so any exception from the access check ends
            // the method before the database is queried.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            // Runs before GenerateSortedQuery below, so the Date column is already part of the
            // sort when the ordering is built.
            sortExpression.AddSortedColumn(ChangeLogColumns.Date, ColumnSort.Direction.Descending);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The query is built in this order: school and type, then the caller's filter,
                // then the sort, then Skip and Take. ToArrayAsync loads the page, and
                // GenerateLogEntries then runs while db is still open.
                return await GenerateLogEntries((await sortExpression.GenerateSortedQuery(
                        filterExpression.GenerateFilteredQuery(
                            db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.DataType.Equals((int)type)))).Skip(pageIndex * pageSize)
                    .Take(pageSize).ToArrayAsync()), db);
            }
        }

        /// <summary>
        /// Works like GetLogData but accepts several data types, and it pages the same row set that
        /// CountLogData counts.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetMultiLogData(int schoolId, DataType[] types, int pageIndex, int pageSize,
            ChangeLogSort sortExpression, ChangeLogFilter filterExpression, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            int[] workTypes = types.Select(p => (int)p).ToArray();

            sortExpression.AddSortedColumn(ChangeLogColumns.Date, ColumnSort.Direction.Descending);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await GenerateLogEntries((await sortExpression.GenerateSortedQuery(
                        filterExpression.GenerateFilteredQuery(
                            db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && workTypes.Contains(p.DataType)))).Skip(
                        pageIndex * pageSize)
                    .Take(pageSize).ToArrayAsync()), db);
            }
        }

        /// <summary>
        /// Uses the student-style message format, not the file summary format.
        /// </summary>
        protected static async Task<IEnumerable<LogSummaryEntry>> GenerateLogEntries(IEnumerable<SystemLog> logData, TDSContext db)
        {
            return await GenerateLogEntries(logData, db, false);
        }

        /// <summary>
        /// Builds one LogSummaryEntry per row, in the order the rows arrive, and returns them as an
        /// array. isSystemLogSummary selects which message builder is used for every row.
        /// </summary>
        protected static async Task<IEnumerable<LogSummaryEntry>> GenerateLogEntries(IEnumerable<SystemLog> logData, TDSContext db,
            bool isSystemLogSummary)
        {
            var logEntryList = new List<LogSummaryEntry>();

            foreach (SystemLog entry in logData)
            {
                // Runs before either message builder, so both see the rewritten name; for example
                // "Balance2" becomes "Semester 2". A null FieldName throws a
                // NullReferenceException here.
                entry.FieldName = entry.FieldName.Replace("Balance", "Semester ");

                // Rows that carry a FileID are never flagged as new or deleted, even for Add and
                // Delete operations. Username is read through ActionUserNavigation, so the related
                // user must be present on each row.
                logEntryList.Add(new LogSummaryEntry()
                {
                    ActionDate = entry.ActionDate,
                    DataID     = entry.DataID,
                    Username   = entry.ActionUserNavigation.Username,
                    IsNew      = !entry.FileID.HasValue && entry.Operation == (int)Operation.Add,
                    IsDeleted  = !entry.FileID.HasValue && entry.Operation == (int)Operation.Delete,
                    Message    = isSystemLogSummary
                        ? GenerateSystemLogSummaryMessage(entry)
                        : GenerateStudentLogMessage(entry, GetTypeName(entry.DataType))
                });
            }

            return logEntryList.ToArray<LogSummaryEntry>();
        }

        /// <summary>
        /// Builds a sentence from the operation, the entity name, the friendly DataName and, when
        /// present, the DataCode in parentheses. For example, "Student", DataName "FirstYear" and
        /// DataCode "FY1" on an Add give "Student First Year (FY1) was added". Operation values
        /// with no case return an empty string.
        /// </summary>
        internal static string GenerateStudentLogMessage(SystemLog logEntry, string entityName)
        {
            string message = string.Empty;

            switch ((Operation)logEntry.Operation)
            {
                case Operation.Add:
                    // When DataCode is empty, the chosen format has no {2}, and string.Format
                    // ignores the extra argument.
                    message = string.Format(IsNullOrEmpty(logEntry.DataCode) ? "{0} {1} was added" : "{0} {1} ({2}) was added",
                        entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                    break;
                case Operation.Edit:
                    // The field name is split only where a lowercase letter meets an uppercase
                    // one, so "StartDate" becomes "Start Date" while digits stay attached. An
                    // empty start or end value shows as nothing; with StartValue "" and EndValue
                    // "5" the text reads "from nothing to \"5\"".
                    message = string.Format(IsNullOrEmpty(logEntry.DataCode)
                            ? "{0} {1} had its value for {3} changed from {4} to {5}"
                            : "{0} {1} ({2}) had its value for {3} changed from {4} to {5}", entityName, GetFriendlyName(logEntry.DataName),
                        logEntry.DataCode, Regex.Replace(logEntry.FieldName, "([a-z])([A-Z])", "$1 $2"),
                        IsNullOrEmpty(logEntry.StartValue) ? "nothing" : "\"" + logEntry.StartValue + "\"",
                        IsNullOrEmpty(logEntry.EndValue) ? "nothing" : "\"" + logEntry.EndValue + "\"");
                    break;
                case Operation.Recycle:
                    message = string.Format(IsNullOrEmpty(logEntry.DataCode) ? "{0} {1} was recycled" : "{0} {1} ({2}) was recycled",
                        entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                    break;
                case Operation.Restore:
                    message = string.Format(IsNullOrEmpty(logEntry.DataCode) ? "{0} {1} was restored" : "{0} {1} ({2}) was restored", entityName,
                        GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                    break;
                case Operation.Delete:
                    message = string.Format(IsNullOrEmpty(logEntry.DataCode) ? "{0} {1} was deleted" : "{0} {1} ({2}) was deleted", entityName,
                        GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                    break;
                case Operation.Publish:
                    message = string.Format(IsNullOrEmpty(logEntry.DataCode) ? "{0} {1} was published" : "{0} {1} ({2}) was published",
                        entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                    break;
                case Operation.Unpublish:
                    message = string.Format(IsNullOrEmpty(logEntry.DataCode) ? "{0} {1} was unpublished" : "{0} {1} ({2}) was unpublished",
                        entityName, GetFriendlyName(logEntry.DataName), logEntry.DataCode);
                    break;
            }

            return message;
        }

        /// <summary>
        /// Counts student snapshot and log pairs whose log entry refers to this student with
        /// DataType Student. Distinct runs after the filter, so a pair repeated by the join is
        /// counted once.
        /// </summary>
        public static async Task<int> GetStudentLogEntryCount(int studentId, StudentFilter filterExpression, int requestorId)
        {
            var result = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Each snapshot row joins to its link rows by ID, and each link leads to the
                // SystemLog row whose DataID and DataType pick the student.
                var query = from p in db.SystemLog_Students
                    join q in db.SystemLog_StudentLinks on p.ID equals q.StudentLogID
                    where q.SystemLog.DataID.Equals(studentId) && q.SystemLog.DataType.Equals((int)DataType.Student)
                    select new StudentLogDataSet
                    {
                        Student = p,
                        Log     = q.SystemLog
                    };

                // Distinct is applied to the filtered query before counting.
                result = await filterExpression.GenerateFilteredLogQuery(query).Distinct().CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns one zero-based page of student snapshots. No date column is added here, so the
        /// order comes only from the caller's sort.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Student>> GetStudentLogEntries(int studentId, int pageIndex, int pageSize,
            StudentSort sortExpression, StudentFilter filterExpression, int requestorId)
        {
            var result = new List<NORLAVEX_Student>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Students
                    join q in db.SystemLog_StudentLinks on p.ID equals q.StudentLogID
                    where q.SystemLog.DataID.Equals(studentId) && q.SystemLog.DataType.Equals((int)DataType.Student)
                    select new StudentLogDataSet
                    {
                        Student = p,
                        Log     = q.SystemLog
                    };

                // Distinct is applied first, then the filter, then the sort, and only then Skip
                // and Take, so the page is cut from rows that are already unique.
                foreach (StudentLogDataSet dbLog in await sortExpression.GenerateSortedLogQuery(filterExpression.GenerateFilteredLogQuery(query.Distinct())).Skip(pageIndex * pageSize)
                             .Take(pageSize)
                             .ToArrayAsync())
                {
                    // Each snapshot is wrapped in a new NORLAVEX_Student, and the log's action
                    // date and user are copied onto it as the edit stamp.
                    NORLAVEX_Student logEntry = new NORLAVEX_Student(dbLog.Student);
                    logEntry.EditedOn = dbLog.Log.ActionDate;
                    logEntry.EditedBy = dbLog.Log.ActionUser;
                    result.Add(logEntry);
                }
            }

            return result;
        }

        /// <summary>
        /// Counts teacher snapshot and log pairs by the same join pattern as the student count,
        /// using the teacher link table and DataType Teacher.
        /// </summary>
        public static async Task<int> GetTeacherLogEntryCount(int teacherId, TeacherFilter filterExpression, int requestorId)
        {
            var result = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Teachers
                    join q in db.SystemLog_TeacherLinks on p.ID equals q.TeacherLogID
                    where q.SystemLog.DataID.Equals(teacherId) && q.SystemLog.DataType.Equals((int)DataType.Teacher)
                    select new TeacherLogDataSet
                    {
                        Teacher = p,
                        Log     = q.SystemLog
                    };

                result = await filterExpression.GenerateFilteredLogQuery(query).Distinct().CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns a page of teacher snapshots; the query is applied in the same order as
        /// GetStudentLogEntries.
        /// </summary>
        public static async Task<IEnumerable<TDS_Teacher>> GetTeacherLogEntries(int teacherId, int pageIndex, int pageSize,
            TeacherSort sortExpression, TeacherFilter filterExpression, int requestorId)
        {
            var result = new List<TDS_Teacher>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Teachers
                    join q in db.SystemLog_TeacherLinks on p.ID equals q.TeacherLogID
                    where q.SystemLog.DataID.Equals(teacherId) && q.SystemLog.DataType.Equals((int)DataType.Teacher)
                    select new TeacherLogDataSet
                    {
                        Teacher = p,
                        Log     = q.SystemLog
                    };

                foreach (TeacherLogDataSet dbLog in await sortExpression.GenerateSortedLogQuery(filterExpression.GenerateFilteredLogQuery(query.Distinct())).Skip(pageIndex * pageSize)
                             .Take(pageSize)
                             .ToArrayAsync())
                {
                    // Each result is built from the teacher snapshot and stamped with the log's
                    // action date and user.
                    TDS_Teacher logEntry = new TDS_Teacher(dbLog.Teacher);
                    logEntry.EditedOn = dbLog.Log.ActionDate;
                    logEntry.EditedBy = dbLog.Log.ActionUser;
                    result.Add(logEntry);
                }
            }

            return result;
        }

        /// <summary>
        /// Counts subject snapshot and log pairs through the subject link table, with DataType
        /// Subject.
        /// </summary>
        public static async Task<int> GetSubjectLogEntryCount(int subjectId, SubjectFilter filterExpression, int requestorId)
        {
            var result = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Subjects
                    join q in db.SystemLog_SubjectLinks on p.ID equals q.SubjectLogID
                    where q.SystemLog.DataID.Equals(subjectId) && q.SystemLog.DataType.Equals((int)DataType.Subject)
                    select new SubjectLogDataSet
                    {
                        Subject = p,
                        Log     = q.SystemLog
                    };

                result = await filterExpression.GenerateFilteredLogQuery(query).Distinct().CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns a page of subject snapshots, built in the same order as the student and teacher
        /// versions.
        /// </summary>
        public static async Task<IEnumerable<TDS_Subject>> GetSubjectLogEntries(int subjectId, int pageIndex, int pageSize,
            SubjectSort sortExpression, SubjectFilter filterExpression, int requestorId)
        {
            var result = new List<TDS_Subject>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Subjects
                    join q in db.SystemLog_SubjectLinks on p.ID equals q.SubjectLogID
                    where q.SystemLog.DataID.Equals(subjectId) && q.SystemLog.DataType.Equals((int)DataType.Subject)
                    select new SubjectLogDataSet
                    {
                        Subject = p,
                        Log     = q.SystemLog
                    };

                foreach (SubjectLogDataSet dbLog in await sortExpression.GenerateSortedLogQuery(filterExpression.GenerateFilteredLogQuery(query.Distinct())).Skip(pageIndex * pageSize)
                             .Take(pageSize)
                             .ToArrayAsync())
                {
                    TDS_Subject logEntry = new TDS_Subject(dbLog.Subject);
                    logEntry.EditedOn = dbLog.Log.ActionDate;
                    logEntry.EditedBy = dbLog.Log.ActionUser;
                    result.Add(logEntry);
                }
            }

            return result;
        }

        /// <summary>
        /// Takes no filter, so this counts every distinct room snapshot and log pair for the room.
        /// </summary>
        public static async Task<int> GetRoomLogEntryCount(int roomId, int requestorId)
        {
            var result = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Rooms
                    join q in db.SystemLog_RoomLinks on p.ID equals q.RoomLogID
                    where q.SystemLog.DataID.Equals(roomId) && q.SystemLog.DataType.Equals((int)DataType.Room)
                    select new RoomLogDataSet
                    {
                        Room = p,
                        Log  = q.SystemLog
                    };

                result= await query.Distinct().CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Returns a page of room snapshots. The caller passes no sort or filter, so the order is
        /// fixed in the query.
        /// </summary>
        public static async Task<IEnumerable<TDS_Room>> GetRoomLogEntries(int roomId, int pageIndex, int pageSize, int requestorId)
        {
            var result = new List<TDS_Room>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Rooms
                    join q in db.SystemLog_RoomLinks on p.ID equals q.RoomLogID
                    where q.SystemLog.DataID.Equals(roomId) && q.SystemLog.DataType.Equals((int)DataType.Room)
                    select new RoomLogDataSet
                    {
                        Room = p,
                        Log  = q.SystemLog
                    };

                // The newest log entries come first; for example, pageIndex 0 with pageSize 10
                // returns the ten most recent edits.
                foreach (RoomLogDataSet dbLog in await query.Distinct().OrderByDescending(a => a.Log.ActionDate).Skip(pageIndex *
                    pageSize).Take(pageSize).ToArrayAsync())
                {
                    TDS_Room logEntry = new TDS_Room(dbLog.Room);
                    logEntry.EditedOn = dbLog.Log.ActionDate;
                    logEntry.EditedBy = dbLog.Log.ActionUser;
                    result.Add(logEntry);
                }
            }

            return result;
        }

        /// <summary>
        /// Counts user snapshot and log pairs through the user link table, with DataType User,
        /// after the caller's filter.
        /// </summary>
        public static async Task<int> GetUserLogEntryCount(int userId, UserFilter filterExpression, int requestorId)
        {
            var result = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = from p in db.SystemLog_Users
                    join q in db.SystemLog_UserLinks on p.ID equals q.UserLogID
                    where q.SystemLog.DataID.Equals(userId) && q.SystemLog.DataType.Equals((int)DataType.User)
                    select new UserLogDataSet
                    {
                        User = p,
                        Log  = q.SystemLog
                    };

                result = await filterExpression.GenerateFilteredLogQuery(query).Distinct().CountAsync();
            }

            return result;
        }

        /// <summary>
        /// Counts SystemLogs rows for one school that came from the given file type and file id,
        /// after the caller's filter; it uses the same three conditions as GetSystemLogSummaryData.
        /// </summary>
        public static async Task<int> CountSystemLogSummaryData(int schoolId, FileType fileType, int fileId, ChangeLogFilter filterExpression)
        {
            var result = 0;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                result = await filterExpression.GenerateFilteredQuery(
                    db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.FileType.Equals((int)fileType) && p.FileID.Equals(fileId))).CountAsync();
            }

            return result;

        }

        /// <summary>
        /// Returns one page of summary entries for a single file. Passing true to
        /// GenerateLogEntries selects the file summary message format.
        /// </summary>
        public static async Task<IEnumerable<LogSummaryEntry>> GetSystemLogSummaryData(int schoolId, FileType fileType, int fileId, int pageIndex, int pageSize,
            ChangeLogSort sortExpression, ChangeLogFilter filterExpression, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            sortExpression.AddSortedColumn(ChangeLogColumns.Date, ColumnSort.Direction.Descending);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The school, file and file type conditions are combined before the caller's
                // filter and sort are applied.
                IQueryable<SystemLog> query = db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.FileID.Equals(fileId) && p.FileType.Equals((int)fileType));

                return await GenerateLogEntries((await sortExpression.GenerateSortedQuery(filterExpression.GenerateFilteredQuery(query))
                    .Skip(pageIndex * pageSize)
                    .Take(pageSize)
                    .ToArrayAsync()), db, true);
            }
        }

        /// <summary>
        /// Builds a file summary sentence. Add quotes EndValue, because that is the value created;
        /// Recycle, Restore, Delete, Publish and Unpublish quote StartValue. For example, DataType
        /// Student, FieldName "ExamCode" and EndValue "A1" give "The Student with a Exam Code value
        /// of \"A1\" was created." Values are always quoted, so an empty one prints as "", and
        /// unmatched operations return an empty string.
        /// </summary>
        private static string GenerateSystemLogSummaryMessage(SystemLog logEntry)
        {
            string message;

            switch (logEntry.Operation)
            {
                case (int)Operation.Add:
                    message = $"The {GetDataTypeFriendlyName(logEntry.DataType)} with a {GetFriendlyName(logEntry.FieldName)} value of \"{logEntry.EndValue}\" was created.";
                    break;

                case (int)Operation.Edit:
                    message = $"The field {GetFriendlyName(logEntry.FieldName)} was changed from \"{logEntry.StartValue}\" to \"{logEntry.EndValue}\" for {GetDataTypeFriendlyName(logEntry.DataType)} {logEntry.DataCode}.";
                    break;

                case (int)Operation.Recycle:
                    message = $"The {GetDataTypeFriendlyName(logEntry.DataType)} with a {GetFriendlyName(logEntry.FieldName)} value of \"{logEntry.StartValue}\" was recycled.";
                    break;

                case (int)Operation.Restore:
                    message = $"The {GetDataTypeFriendlyName(logEntry.DataType)} with a {GetFriendlyName(logEntry.FieldName)} value of \"{logEntry.StartValue}\" was restored.";
                    break;

                case (int)Operation.Delete:
                    message = $"The {GetDataTypeFriendlyName(logEntry.DataType)} with a {GetFriendlyName(logEntry.FieldName)} value of \"{logEntry.StartValue}\" was deleted.";
                    break;

                case (int)Operation.Publish:
                    message = $"The {GetDataTypeFriendlyName(logEntry.DataType)} with a {GetFriendlyName(logEntry.FieldName)} value of \"{logEntry.StartValue}\" was published.";
                    break;

                case (int)Operation.Unpublish:
                    message = $"The {GetDataTypeFriendlyName(logEntry.DataType)} with a {GetFriendlyName(logEntry.FieldName)} value of \"{logEntry.StartValue}\" was unpublished.";
                    break;

                default:
                    message = Empty;
                    break;
            }

            return message;
        }

        /// <summary>
        /// Enum.GetName returns null for an int that matches no DataType member, and
        /// GetFriendlyName turns that null into an empty string.
        /// </summary>
        private static string GetDataTypeFriendlyName(int dataType)
        {
            return GetFriendlyName(Enum.GetName(typeof(DataType), dataType));
        }

        /// <summary>
        /// Inserts a space at three kinds of boundary: after an uppercase run that is followed by a
        /// capitalized word ("HTMLPage" becomes "HTML Page"), before an uppercase letter that
        /// follows a non-uppercase character ("firstName" becomes "first Name"), and between a
        /// letter and a non-letter ("Room12" becomes "Room 12"). Null becomes an empty string.
        /// </summary>
        private static string GetFriendlyName(string value)
        {
            return value != null
                ? new Regex("(?<=[A-Z])(?=[A-Z][a-z])|(?<=[^A-Z])(?=[A-Z])|(?<=[A-Za-z])(?=[^A-Za-z])").Replace(value, " ")
                : "";
        }
    }
}
