/*
 * Builds a serializable summary of a school's recent system-log activity by turning SystemLog rows
 * into short readable messages grouped by kind of record. Constructing it with a school ID runs
 * Load. Load opens one TDSContext and fills the teacher list from the five newest Teacher rows. It
 * then fills the DO list from the fifty newest rows across a fixed set of data-type codes, and
 * disposes the context. Each Process method queries the newest rows of its kind, looks up the
 * acting user's name for each row whose Operation it recognises, and appends a formatted entry.
 * Rows with any other Operation are left out.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

namespace SelteRia.Logging
{
    /// <summary>
    /// DataContractSerializer writes only members marked DataMember, so a property added here needs
    /// the attribute to travel with the rest.
    /// </summary>
    [DataContract]
    public class LogSummary
    {
        /// <summary>
        /// The four counts start at zero from the parameterless constructor.
        /// </summary>
        [DataMember]
        public int UnallocatedStudents { get; set; }
        [DataMember]
        public int UnallocatedTeachers { get; set; }
        [DataMember]
        public int UnallocatedSubjects { get; set; }
        [DataMember]
        public int UnallocatedRooms { get; set; }

        /// <summary>
        /// Each list is kept newest first, because rows are appended in the descending ActionDate
        /// order of the query that feeds it.
        /// </summary>
        [DataMember]
        public List<LogSummaryEntry> StudentMessages { get; set; }
        [DataMember]
        public List<LogSummaryEntry> TeacherMessages { get; set; }
        [DataMember]
        public List<LogSummaryEntry> SubjectMessages { get; set; }
        [DataMember]
        public List<LogSummaryEntry> RoomMessages { get; set; }
        [DataMember]
        public List<LogSummaryEntry> DOMessages { get; set; }
        
        /// <summary>
        /// Gives every list an empty instance so the Process methods and callers can Add or
        /// enumerate without null checks.
        /// </summary>
        public LogSummary()
        {
            UnallocatedStudents = 0;
            UnallocatedTeachers = 0;
            UnallocatedSubjects = 0;
            UnallocatedRooms = 0;

            StudentMessages = new List<LogSummaryEntry>();
            TeacherMessages = new List<LogSummaryEntry>();
            SubjectMessages = new List<LogSummaryEntry>();
            RoomMessages = new List<LogSummaryEntry>();
            DOMessages = new List<LogSummaryEntry>();
        }

        /// <summary>
        /// Chains to this() first so the lists exist before Load starts appending to them.
        /// </summary>
        public LogSummary(int schoolId, int requestorId) : this() {
            Load(schoolId, requestorId);
        }

        /// <summary>
        /// A single context serves both Process calls and is disposed when the using block ends, so
        /// those methods may use db only inside it. The two calls fill separate lists, so their
        /// order does not change either list's contents.
        /// </summary>
        internal void Load(int schoolId, int requestorId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                ProcessTeacherMessages(schoolId, db);
                ProcessDOMessages(schoolId, db);
            }
        }

        /// <summary>
        /// Takes the five newest Student rows for the school and appends one message per row whose
        /// Operation is Add, Edit, Recycle, Restore or Delete. Other operations add nothing, so the
        /// list can hold fewer than five entries even when five rows exist.
        /// </summary>
        void ProcessStudentMessages(int schoolId, TDSContext db)
        {
            // ToArray runs the log query to completion before the loop. Without it, the user
            // lookups inside the loop would run while the log query's reader is still open on the
            // same context.
            foreach (var logEntry in db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.DataType.Equals((int)Log.DataType.Student)).OrderByDescending(p => p.ActionDate).Take(5).ToArray())
            {
                // The lookup query is deferred and reaches the database only when Single is called
                // in a matching case, so skipped operations cost no lookup. With Take(1), Single
                // can only fail on zero rows, that is, when no user has the ActionUser ID.
                var userName = db.Users.Where(q => q.UserID.Equals(logEntry.ActionUser)).Select(q => q.Username).Take(1);
                switch ((Log.Operation)logEntry.Operation)
                {
                    case Log.Operation.Add:
                        // IsNew is true only when the row has no FileID: FileID null gives true,
                        // FileID 12 gives false. SpecifyKind labels the stored time as UTC without
                        // shifting its value.
                        StudentMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Added Student {0}", logEntry.EndValue), IsNew = !logEntry.FileID.HasValue });
                        break;
                    case Log.Operation.Edit:
                        // Example: FieldName Code, StartValue A1, EndValue B2 gives "Changed Code
                        // A1 to B2".
                        StudentMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Changed {0} {1} to {2}", logEntry.FieldName, logEntry.StartValue, logEntry.EndValue) });
                        break;
                    case Log.Operation.Recycle:
                        // Recycle and Delete name the record by StartValue, its value before the
                        // change. Add and Restore use EndValue, its value after.
                        StudentMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Recycled Student {0}", logEntry.StartValue) });
                        break;
                    case Log.Operation.Restore:
                        StudentMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Restored Student {0}", logEntry.EndValue) });
                        break;
                    case Log.Operation.Delete:
                        // IsDeleted uses the same no-FileID rule as IsNew and is set only for
                        // Delete.
                        StudentMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Deleted Student {0}", logEntry.StartValue), IsDeleted = !logEntry.FileID.HasValue });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same steps as the Student method, applied to Teacher rows and appended to
        /// TeacherMessages; Load calls this one.
        /// </summary>
        void ProcessTeacherMessages(int schoolId, TDSContext db)
        {
            foreach (var logEntry in db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.DataType.Equals((int)Log.DataType.Teacher)).OrderByDescending(p => p.ActionDate).Take(5).ToArray())
            {
                var userName = db.Users.Where(q => q.UserID.Equals(logEntry.ActionUser)).Select(q => q.Username).Take(1);
                switch ((Log.Operation)logEntry.Operation)
                {
                    case Log.Operation.Add:
                        TeacherMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Added Teacher {0}", logEntry.EndValue), IsNew = !logEntry.FileID.HasValue });
                        break;
                    case Log.Operation.Edit:
                        TeacherMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Changed {0} {1} to {2}", logEntry.FieldName, logEntry.StartValue, logEntry.EndValue) });
                        break;
                    case Log.Operation.Recycle:
                        TeacherMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Recycled Teacher {0}", logEntry.StartValue) });
                        break;
                    case Log.Operation.Restore:
                        TeacherMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Restored Teacher {0}", logEntry.EndValue) });
                        break;
                    case Log.Operation.Delete:
                        TeacherMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Deleted Teacher {0}", logEntry.StartValue), IsDeleted = !logEntry.FileID.HasValue });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same steps as the Student method, applied to Subject rows and appended to
        /// SubjectMessages.
        /// </summary>
        void ProcessSubjectMessages(int schoolId, TDSContext db)
        {
            foreach (var logEntry in db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.DataType.Equals((int)Log.DataType.Subject)).OrderByDescending(p => p.ActionDate).Take(5).ToArray())
            {
                var userName = db.Users.Where(q => q.UserID.Equals(logEntry.ActionUser)).Select(q => q.Username).Take(1);
                switch ((Log.Operation)logEntry.Operation)
                {
                    case Log.Operation.Add:
                        SubjectMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Added Subject {0}", logEntry.EndValue), IsNew = !logEntry.FileID.HasValue });
                        break;
                    case Log.Operation.Edit:
                        SubjectMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Changed {0} {1} to {2}", logEntry.FieldName, logEntry.StartValue, logEntry.EndValue) });
                        break;
                    case Log.Operation.Recycle:
                        SubjectMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Recycled Subject {0}", logEntry.StartValue) });
                        break;
                    case Log.Operation.Restore:
                        SubjectMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Restored Subject {0}", logEntry.EndValue) });
                        break;
                    case Log.Operation.Delete:
                        SubjectMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Deleted Subject {0}", logEntry.StartValue), IsDeleted = !logEntry.FileID.HasValue });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same steps as the Student method, applied to Room rows and appended to RoomMessages.
        /// </summary>
        void ProcessRoomMessages(int schoolId, TDSContext db)
        {
            foreach (var logEntry in db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && p.DataType.Equals((int)Log.DataType.Room)).OrderByDescending(p => p.ActionDate).Take(5).ToArray())
            {
                var userName = db.Users.Where(q => q.UserID.Equals(logEntry.ActionUser)).Select(q => q.Username).Take(1);
                switch ((Log.Operation)logEntry.Operation)
                {
                    case Log.Operation.Add:
                        RoomMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Added Room {0}", logEntry.EndValue), IsNew = !logEntry.FileID.HasValue });
                        break;
                    case Log.Operation.Edit:
                        RoomMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Changed {0} {1} to {2}", logEntry.FieldName, logEntry.StartValue, logEntry.EndValue) });
                        break;
                    case Log.Operation.Recycle:
                        RoomMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Recycled Room {0}", logEntry.StartValue) });
                        break;
                    case Log.Operation.Restore:
                        RoomMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Restored Room {0}", logEntry.EndValue) });
                        break;
                    case Log.Operation.Delete:
                        RoomMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("Deleted Room {0}", logEntry.StartValue), IsDeleted = !logEntry.FileID.HasValue });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the per-type methods, this one reads many data types at once and takes up to
        /// fifty rows. It names each record by its type name and DataCode instead of Start or
        /// EndValue, and it also reports Publish and Unpublish.
        /// </summary>
        void ProcessDOMessages(int schoolId, TDSContext db)
        {
            // Fixed set of 33 DataType codes; a row is included only when its DataType is one of
            // them.
            var doTypes = new int[]{
                46, 69, 36, 68, 64, 59, 61, 62, 38, 37, 45,
                60, 77, 35, 44, 83, 67, 82, 40, 70, 65, 71,
                43, 72, 75, 73, 66, 39, 81, 74, 78, 79, 80,
            };
            // The descending order runs across all 33 types together, so the fifty newest rows may
            // all come from one type. The Contains test is translated into the database filter
            // rather than run in memory.
            foreach (var logEntry in db.SystemLogs.Where(p => p.SchoolID.Equals(schoolId) && doTypes.Contains(p.DataType)).OrderByDescending(p => p.ActionDate).Take(50).ToArray())
            {
                var userName = db.Users.Where(q => q.UserID.Equals(logEntry.ActionUser)).Select(q => q.Username).Take(1);
                switch ((Log.Operation)logEntry.Operation)
                {
                    case Log.Operation.Add:
                        // Messages take the form "<type name> <DataCode> was added", where the
                        // type name comes from Log.GetTypeName for the row's DataType.
                        DOMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("{0} {1} was added", Log.GetTypeName(logEntry.DataType), logEntry.DataCode), IsNew = !logEntry.FileID.HasValue });
                        break;
                    case Log.Operation.Edit:
                        // The regex inserts a space wherever a lowercase letter is followed by an
                        // uppercase one: MaxPeriodsPerDay becomes Max Periods Per Day, while ABCd
                        // stays unchanged. Regex.Replace throws on a null FieldName, so Edit rows
                        // need one here.
                        DOMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("{0} {1} had its value for {2} changed from {3} to {4}", Log.GetTypeName(logEntry.DataType), logEntry.DataCode, System.Text.RegularExpressions.Regex.Replace(logEntry.FieldName, "([a-z])([A-Z])", "$1 $2"), logEntry.StartValue, logEntry.EndValue) });
                        break;
                    case Log.Operation.Recycle:
                        DOMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("{0} {1} was recycled", Log.GetTypeName(logEntry.DataType), logEntry.DataCode) });
                        break;
                    case Log.Operation.Restore:
                        DOMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("{0} {1} was restored", Log.GetTypeName(logEntry.DataType), logEntry.DataCode) });
                        break;
                    case Log.Operation.Delete:
                        // Publish and Unpublish set neither IsNew nor IsDeleted; only Add and
                        // Delete apply the FileID rule.
                        DOMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("{0} {1} was deleted", Log.GetTypeName(logEntry.DataType), logEntry.DataCode), IsDeleted = !logEntry.FileID.HasValue });
                        break;
                    case Log.Operation.Publish:
                        DOMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("{0} {1} was published", Log.GetTypeName(logEntry.DataType), logEntry.DataCode) });
                        break;
                    case Log.Operation.Unpublish:
                        DOMessages.Add(new LogSummaryEntry() { ActionDate = DateTime.SpecifyKind(logEntry.ActionDate, DateTimeKind.Utc), Username = userName.Single(), Message = String.Format("{0} {1} was unpublished", Log.GetTypeName(logEntry.DataType), logEntry.DataCode) });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Static shortcut for the loading constructor; the summary it returns already holds its
        /// messages.
        /// </summary>
        public static LogSummary GetLogSummary(int schoolId, int requestorId) {
            return new LogSummary(schoolId, requestorId);
        }
    }
}
