/*
 * Records audit entries in the SystemLogs table of the primary TDSContext. Each entry describes an
 * Operation on a record of a given DataType by a user, with optional file, field and before/after
 * values. There are two families of methods: those that open their own context and save at once
 * (AddLog returning an ID, MultiLog, LogChangeSet), and overloads that take the caller's
 * TDSContext and only add entries, so the entries are committed with the caller's own save.
 * Shorter overloads fill in nulls and forward to the fullest version. Each entry's school comes
 * from an explicit value, from the DO calendar of a DOF file, or from the first school linked to
 * the acting user's person. MultiLog reads ids, codes and values from arbitrary objects by
 * reflection, and builds names from a {Property.Path} template.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ZenvaFen;
using SelteRia.Base;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Security;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using static SelteRia.Business.ImportExport;
using SelteRia.SortingAndFiltering;

namespace SelteRia.Logging
{
    /// <summary>
    /// All members are static, so the class holds no state between calls, and each call works only
    /// on the context it opens or is given.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Values are stored in SystemLog.DataType as their int, while the StringEnumConverter
        /// makes JSON carry the member name. Renumbering or inserting members changes how stored
        /// rows read back.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum DataType
        {
            Address, //0
            Class, //1
            ClassEvent, //2
            ClassEventTeacher, //3
            ClassStudent, //4
            ClientSystem, //5
            CompletedSubject, //6
            Constraint, //7
            Contact, //8
            Day, //9
            EmailAddress, //10
            Faculty, //11
            Folder, //12
            Number, //13
            Period, //14
            Person, //15
            Preference, //16
            PreferenceGroup, //17
            PreferenceReceipt, //18
            Prerequisite, //19
            PrerequisiteLogic, //20
            Restriction, //21
            Room, //22
            School, //23
            SOF, //24
            Student, //25
            StudentGroup, //26
            StudentSet, //27
            Subject, //28
            TDF, //29
            Teacher, //30
            Timetable, //31
            Line, //32
            User, //33
            UserGroup, //34
            Calendar, //35
            CalendarActivity, //36
            CalendarActivityTeacher, //37
            CalendarActivityStudent, //38
            TeacherAbsence, //39
            LessonCancellation, //40
            None_1, //41
            AttendanceChange, //42
            RoomAvailabilityReason, //43
            CancellationReason, //44
            CalendarActivityTeacherRoomLink, //45
            DOF, //46
            None_2, //47
            None_3, //48
            None_4, //49
            Task, //50
            PublishAction, //51
            Occurrence, //52
            Execution, //53
            YearLevel, //54
            RollClass, //55
            ClassGroup, //56
            MRCG, //57
            EmergencyTeacherYardDutyAvailability, //58
            CalendarActivityDay, //59
            CalendarActivityTimeframe, //60
            CalendarActivityRollClass, //61
            CalendarActivityRoom, //62
            None_5, //63
            CalendarActivityAdditionalTeacher, //64
            ReminderMessage, //65
            StudentAttendanceChange, //66
            EmergencyTeacherAvailability, //67
            CalendarActivityAdditionalRoom, //68
            BulletinMessage, //69
            LoadAdjustment, //70
            RoomAvailability, //71
            RoomEdit, //72
            RoomReplacement, //73
            TeacherDetails, //74
            RoomExtension, //75
            PeriodReplacement, //76
            CalendarDayEdit, //77
            TeacherReplacement, //78
            UnsupervisedClass, //79
            YardDutyCancellation, //80
            TeacherAbsenceReason, //81
            EmergencyTeacher, //82
            DOSetting, //83
            RoomArchive, //84
            PeriodArchive, //85
            DayArchive, //86
            TimetableArchive, //87
            StudentsArchive, //88
            EmailServer, //89
            SendFromAddress, //90
            Email, //91
            EmailRecipient, //92
            Query, //93
            AlertAction, //94
            SAMLIdentityProvider, //95
            ArchiveGroup, //96
            Lock, //97
            CalendarPublished, //98
            STFile, //99
            STTeacher, //100
            STSubject, //101
            STFaculty, //102
            STClass, //103
            STConstraint, //104
            Site, //105
            OrganisationUnit, //106
            ProductSubscription, //107
            LissConsumption, //108
            TTFile, //TT #109
            TTDay, //110
            TTPeriod, //111
            TTRoom, //112
            TTFaculty, //113
            TTSubject, //114
            TTTeacher, //115
            TTYearLevel, //116
            TTRollClass, //117
            TTClass, //118
            TTCourse, //119
            TTRollClassGroup, //120
            TTStudent, //121
            TTMultiRollClassGroup, //122
            TTMeeting, //123
            SOFile, //124
            /// <summary>
            /// Explicit values interrupt the running count. After SOLink = 160, SOSubject = 125
            /// gives SOStudent 126, SOView is 159, and SOLine = 155 gives SOOption 156,
            /// SOConstraint 157 and SOSubgridConstraint 158.
            /// </summary>
            SOLink = 160,
            SOSubject = 125,
            SOStudent, //126
            SOView = 159,
            SOLine = 155,
            SOOption, //156
            SOConstraint, //157
            SOSubgridConstraint, //158
            /// <summary>
            /// WPFile = 127 restarts the count, so WPSubject through WPStream are 128 to 132 and
            /// TTField onward follow from 133. StatusAction is 143, and WPParentConfirmation
            /// through CMFile run from 145 to 149 without notes.
            /// </summary>
            WPFile = 127,
            WPSubject, //128
            WPStudent, //129
            WPGroup, //130
            WPRule, //131
            WPStream, //132
            TTField, //133
            TTYardDutyArea, //134
            TTYardDutySession, //135
            STYearLevel, //136
            TTSetting, //137
            LISSConsumptionConfig, //138
            MaintenanceMessage, //139
            LISSResolutionRule, //140
            EmailAction, //141
            ReportAction, //142
            StatusAction,
            STTeacherClassAssociation, //144
            WPParentConfirmation,
            WPClass,
            WPLine, 
            WPConstraint,
            CMFile,
            Dashboard, //150
            /// <summary>
            /// Campus = 153 makes TermDates 154. No member takes 151 or 152.
            /// </summary>
            Campus = 153,
            TermDates,
            /// <summary>
            /// Area = 161 follows SOLink's 160, and Undefined = 999 lies outside the run.
            /// </summary>
            Area = 161,
            Undefined = 999
        }

        /// <summary>
        /// Stored as an int in SystemLog.Operation: Add 0, Edit 1, Recycle 2, Restore 3, Delete 4,
        /// then Publish 5, Unpublish 6 and View 7 from the later explicit value, and Archive 8.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Operation
        {
            Add,
            Edit,
            Recycle,
            Restore,
            Delete,
            Archive = 8,
            Publish = 5,
            Unpublish,
            View
        }
        
        /// <summary>
        /// Casts a stored int back to DataType; an int that names no member passes through the cast
        /// unchanged.
        /// </summary>
        public static string GetTypeName(int type)
        {
            return GetTypeName((DataType) type);
        }
        
        /// <summary>
        /// Inserts a space wherever a lowercase letter is followed by an uppercase one, so
        /// ClassEventTeacher becomes "Class Event Teacher", while capitals-only runs such as TTFile
        /// or SOF stay whole. For an undefined value Enum.GetName returns null, and Regex.Replace
        /// throws on a null input.
        /// </summary>
        public static string GetTypeName(DataType type)
        {
            return Regex.Replace(Enum.GetName(typeof(DataType), type), "([a-z])([A-Z])", "$1 $2");
        }
        
        public static string GetOperationName(int type)
        {
            return GetOperationName((Operation)type);
        }
        /// <summary>
        /// Returns the bare member name without spacing; for an int with no member, Enum.GetName
        /// gives null.
        /// </summary>
        public static string GetOperationName(Operation type)
        {
            return Enum.GetName(typeof(Operation), type);
        }
        
        /// <summary>
        /// Forwards with no file and no secondary id to the full overload, which opens its own
        /// context and saves before returning.
        /// </summary>
        public static async Task<long> AddLog(Operation operation, DataType type, long dataId, string dataName,
            string dataCode, string fieldName, object startValue, object endValue, int userId)
        {
            return await AddLog(operation, type, null, null, dataId, null, dataName, dataCode, fieldName, startValue, endValue, userId);
        }
        
        /// <summary>
        /// Forwards with a null secondary id to the full own-context overload.
        /// </summary>
        public static async Task<long> AddLog(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, string dataName,
            string dataCode, string fieldName, object startValue, object endValue, int userId)
        {
            return await AddLog(operation, type, fileType, fileId, dataId, null, dataName, dataCode, fieldName, startValue, endValue, userId);
        }
        
        /// <summary>
        /// Forwards with no file type or file id to the full own-context overload.
        /// </summary>
        public static async Task<long> AddLog(Operation operation, DataType type, long dataId, long? secondaryDataId, string dataName,
            string dataCode, string fieldName, object startValue, object endValue, int userId)
        {
            return await AddLog(operation, type, null, null, dataId, secondaryDataId, dataName, dataCode, fieldName, startValue, endValue, userId);
        }
        
        /// <summary>
        /// Writes one entry in a fresh primary context and saves it before returning, so it is not
        /// part of any caller's unit of work. The result is the entry's ID. Start and end values
        /// are turned into text with ToString, passed through DataCleansing.CleanseClientInputData
        /// and given to Utils.Left with 500; a null value stays null rather than becoming text.
        /// </summary>
        public static async Task<long> AddLog(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, long? secondaryDataId, string dataName,
            string dataCode, string fieldName, object startValue, object endValue, int userId)
        {
            var myUser = userId;
            long id = 0;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The school is the SchoolID of the first SchoolPeople row of the acting user's
                // person. Single requires exactly one user with this UserID. This path has no DOF
                // calendar lookup and takes no school from the caller.
                int? currentSchoolId = db.Users.Where(p => p.UserID.Equals(myUser)).Select(p => p.Person.SchoolPeople.Take(1).Single().SchoolID)
                    .Single();
                // Null names and codes become empty strings before Utils.Left is applied with
                // limits of 200 and 100.
                var entry = new SystemLog
                {
                    Operation = (int)operation,
                    DataType = (int)type,
                    SchoolID = currentSchoolId.Value,
                    FileType = fileType != null ? (int) fileType : null,
                    FileID = fileId,
                    DataID = dataId,
                    DataName = Utils.Left(dataName ?? "", 200),
                    DataCode = Utils.Left(dataCode ?? "", 100),
                    SecondaryDataID = secondaryDataId,
                    FieldName = fieldName,
                    StartValue = startValue == null ? null : Utils.Left(DataCleansing.CleanseClientInputData(startValue.ToString()), 500),
                    EndValue = endValue == null ? null : Utils.Left(DataCleansing.CleanseClientInputData(endValue.ToString()), 500),
                    ActionUser = myUser,
                    ActionDate = DatesAndTimes.Now
                };
                db.SystemLogs.Add(entry);
                // The ID is read only after the save, so a key generated on insert is present.
                await db.SaveChangesAsync();
                id = entry.ID;
            }

            return id;
        }

        /// <summary>
        /// Recycle, restore and delete entries for one record, only added to the caller's context
        /// and saved with the caller's own changes. A school of null or 0 falls back to the user's
        /// school, as AddLog does.
        /// </summary>
        public static Task RecycleLog(DataType type, string dataName, string dataCode, long dataId, int userId, int? currentSchoolId, TDSContext db)
            => RecordLog(Operation.Recycle, type, dataName, dataCode, dataId, userId, currentSchoolId, db);

        /// <summary>
        /// Same as RecycleLog but records Operation.Restore.
        /// </summary>
        public static Task RecoverLog(DataType type, string dataName, string dataCode, long dataId, int userId, int? currentSchoolId, TDSContext db)
            => RecordLog(Operation.Restore, type, dataName, dataCode, dataId, userId, currentSchoolId, db);

        /// <summary>
        /// Same as RecycleLog but records Operation.Delete.
        /// </summary>
        public static Task DeleteLog(DataType type, string dataName, string dataCode, long dataId, int userId, int? currentSchoolId, TDSContext db)
            => RecordLog(Operation.Delete, type, dataName, dataCode, dataId, userId, currentSchoolId, db);

        /// <summary>
        /// Shared body of the three wrappers above. It only adds the entry to db and never saves,
        /// so the entry is committed or dropped with whatever the caller saves next. FileType,
        /// SecondaryDataID, FieldName and both values are left unassigned.
        /// </summary>
        private static async Task RecordLog(Operation operation, DataType type, string dataName, string dataCode, long dataId, int userId, int? currentSchoolId, TDSContext db)
        {
            // The school lookup is the only awaited step, so when a school is given the method
            // completes without querying the database. SingleAsync is called through
            // EntityFrameworkQueryableExtensions by its full name.
            if (currentSchoolId == null || currentSchoolId == 0)
                currentSchoolId = await Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.SingleAsync(
                    db.Users.Where(p => p.UserID.Equals(userId)).Select(p => p.Person.SchoolPeople.Take(1).Single().SchoolID));
            db.SystemLogs.Add(new SystemLog
            {
                Operation = (int)operation,
                DataType = (int)type,
                SchoolID = currentSchoolId.Value,
                DataID = dataId,
                DataName = Utils.Left(dataName ?? "", 200),
                DataCode = Utils.Left(dataCode ?? "", 100),
                ActionUser = userId,
                ActionDate = DatesAndTimes.Now
            });
        }

        /// <summary>
        /// Caller-context version of the full AddLog. It adds the entry to db without saving and
        /// returns no ID, because none exists until the caller saves. It has no school parameter:
        /// the school comes from the DOF calendar or from the user.
        /// </summary>
        public static async Task AddLog(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, long? secondaryDataId, string dataName,
            string dataCode, string fieldName, object startValue, object endValue, int userId, TDSContext db)
        {
            var myUser = userId;
            int? currentSchoolId = null;
            // For a DOF file, the school is taken from the first DO_Calendars row whose DOFID
            // equals fileId. If no row matches, FirstOrDefault gives null and the user lookup
            // below decides. Other file types skip this step.
            if (fileId != null && fileType != null && fileType == FileType.DOF)
            {
                currentSchoolId = db.DO_Calendars.Where(p => p.DOFID.Equals(fileId))
                    .FirstOrDefault()?.SchoolID;
            }

            // Runs only when the DOF step left no school; Single requires exactly one user row
            // with this UserID.
            currentSchoolId = currentSchoolId ?? db.Users.Where(p => p.UserID.Equals(myUser)).Select(p => p.Person.SchoolPeople.Take(1).Single().SchoolID)
                .Single();
            var entry = new SystemLog
            {
                Operation = (int)operation,
                DataType = (int)type,
                SchoolID = currentSchoolId.Value,
                FileType = fileType != null ? (int) fileType : null,
                FileID = fileId,
                DataID = dataId,
                DataName = Utils.Left(dataName ?? "", 200),
                DataCode = Utils.Left(dataCode ?? "", 100),
                SecondaryDataID = secondaryDataId,
                FieldName = fieldName,
                StartValue = startValue == null ? null : Utils.Left(DataCleansing.CleanseClientInputData(startValue.ToString()), 500),
                EndValue = endValue == null ? null : Utils.Left(DataCleansing.CleanseClientInputData(endValue.ToString()), 500),
                ActionUser = myUser,
                ActionDate = DatesAndTimes.Now
            };
            db.SystemLogs.Add(entry);
        }

        /// <summary>
        /// Overloads without a school pass null, and those without a secondary id field pass null
        /// for it; all of them end in the own-context body further down. This one 11-argument call
        /// resolves to the FileType overload that takes secondaryIdField, which then passes a null
        /// school.
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, string idField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId)
        {
            await MultiLog(operation, type, null, null, idField, null, nameField, codeField, fieldName, items, userId);
        }

        public static async Task MultiLog(Operation operation, DataType type, string idField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId)
        {
            await MultiLog(operation, type, null, null, idField, null, nameField, codeField, fieldName, items, userId, currentSchoolId);
        }
        
        /// <summary>
        /// Forwards with a null secondaryIdField to the overload below, which adds a null school.
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId)
        {
            await MultiLog(operation, type, fileType, fileId, idField, null, nameField, codeField, fieldName, items, userId);
        }
        
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId)
        {
            await MultiLog(operation, type, fileType, fileId, idField, null, nameField, codeField, fieldName, items, userId, currentSchoolId);
        }
        
        public static async Task MultiLog(Operation operation, DataType type, string idField, string secondaryIdField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId)
        {
            await MultiLog(operation, type, null, null, idField, secondaryIdField, nameField, codeField, fieldName, items, userId);
        }
        
        /// <summary>
        /// Fixes the school to null, so the body resolves it from the DOF calendar or the user.
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string secondaryIdField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId)
        {
            await MultiLog(operation, type, fileType, fileId, idField, secondaryIdField, nameField, codeField, fieldName, items, userId, null);
        }

        /// <summary>
        /// Logs one entry per item in a fresh context and saves them all with one SaveChangesAsync
        /// at the end, so an exception on any item leaves none of them saved. idField,
        /// secondaryIdField, codeField and fieldName are property names on each item's runtime
        /// type, read by reflection. nameField is a template resolved by BuildNameString.
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string secondaryIdField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId)
        {
            // Edit throws before any database work. The value switch below places a single value
            // as either start or end, and only for the other operations.
            if (operation == Operation.Edit)
            {
                throw new Exception("Multilogging cannot process edits");
            }
            
            var myUser = userId;
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // For a DOF file, the calendar's school replaces any school the caller passed. It
                // becomes null when no DO_Calendars row matches, and the user's school is then
                // used.
                if (fileId != null && fileType != null && fileType == FileType.DOF)
                {
                    currentSchoolId = db.DO_Calendars.Where(p => p.DOFID.Equals(fileId))
                        .FirstOrDefault()?.SchoolID;
                }

                currentSchoolId = currentSchoolId ?? db.Users.Where(p => p.UserID.Equals(myUser)).Select(p => p.Person.SchoolPeople.Take(1).Single().SchoolID)
                    .Single();

                // Properties are read from each item's runtime type, so items in one call may be
                // of different classes as long as each has the named properties. First throws when
                // a name is missing.
                foreach (var item in items)
                {
                    var itemProperties = item.GetType().GetProperties();
                    // DataID goes through Convert.ToInt64, so any convertible id type works, and a
                    // null secondary id value converts to 0 rather than staying null. A null
                    // nameField or codeField leaves DataName or DataCode null.
                    var entry = new SystemLog
                    {
                        Operation = (int)operation,
                        DataType = (int)type,
                        SchoolID = currentSchoolId.Value,
                        FileType = fileType != null ? (int) fileType : null,
                        FileID = fileId,
                        DataName = nameField == null ? null : Utils.Left(BuildNameString(item, nameField, GetFieldNames(nameField)), 200),
                        DataCode = codeField == null ? null : Utils.Left(ToStringNullEmpty(itemProperties.First(a => a.Name == codeField).GetValue(item)), 100),
                        DataID = Convert.ToInt64(itemProperties.First(a => a.Name == idField).GetValue(item)),
                        SecondaryDataID = secondaryIdField == null ? null : Convert.ToInt64(itemProperties.First(a => a.Name == secondaryIdField).GetValue(item)),
                        FieldName = fieldName,
                        ActionUser = myUser,
                        ActionDate = DatesAndTimes.Now
                    };
                    
                    // When fieldName is the string "N/A", the field name is still stored but no
                    // value is read or logged.
                    if (fieldName == "N/A")
                    {
                        entry.StartValue = null;
                        entry.EndValue = null;
                    }
                    else
                    {
                        // A null property value becomes an empty string before cleansing, so text
                        // rather than null is passed on.
                        var value = Utils.Left(DataCleansing.CleanseClientInputData((itemProperties.First(a => a.Name == fieldName).GetValue(item) ?? "").ToString()), 500);
                        // Add and Restore log the value as the end state, and Recycle and Delete
                        // as the start state. Archive, Publish, Unpublish and View match no case
                        // and leave both values unassigned.
                        switch (operation)
                        {
                            case Operation.Add:
                            case Operation.Restore:
                                entry.StartValue = null;
                                entry.EndValue = value;
                                break;
                            case Operation.Recycle:
                            case Operation.Delete:
                                entry.StartValue = value;
                                entry.EndValue = null;
                                break;
                        }
                    }

                    db.SystemLogs.Add(entry);
                }

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Caller-context overload with no secondary id and no school; it forwards to the method
        /// below, which only adds entries.
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId, TDSContext db)
        {
            await MultiLog(operation, type, fileType, fileId, idField, null, nameField, codeField, fieldName, items, userId, null, db);
        }

        /// <summary>
        /// Caller-context MultiLog: entries are added with AddAsync and never saved here, so they
        /// commit with the caller's own save. Unlike the own-context version, ids are unboxed
        /// according to their property type rather than converted.
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string secondaryIdField, string nameField,
            string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId, TDSContext db)
        {
            if (operation == Operation.Edit)
            {
                throw new Exception("Multilogging cannot process edits");
            }

            var myUser = userId;
            // Same DOF rule as above: a matching calendar's school overrides the caller's, and no
            // match leaves null for the user fallback.
            if (fileId != null && fileType != null && fileType == FileType.DOF)
            {
                currentSchoolId = db.DO_Calendars.Where(p => p.DOFID.Equals(fileId))
                    .FirstOrDefault()?.SchoolID;
            }

            // Here the user lookup uses FirstOrDefault, so if no user matches, the school becomes
            // 0 instead of an exception being thrown. The resolved value is kept in the plain int
            // schoolId.
            int schoolId = currentSchoolId ?? db.Users.Where(p => p.UserID.Equals(myUser)).Select(p => p.Person.SchoolPeople.FirstOrDefault().SchoolID)
                .FirstOrDefault();

            foreach (var item in items)
            {
                var itemProperties = item.GetType().GetProperties();
                // The id property must be int or long. An int is unboxed as int and widened;
                // anything else is unboxed as long, so another type such as short throws
                // InvalidCastException.
                var idInfo = itemProperties.First(a => a.Name == idField);
                var id = idInfo.PropertyType == typeof(int) ? (int) idInfo.GetValue(item) : (long) idInfo.GetValue(item);
                long? secondaryId = null;
                if (secondaryIdField != null)
                {
                    var secondaryIdInfo = itemProperties.First(a => a.Name == secondaryIdField);
                    // The secondary id may be int, int? or long?, and a boxed long also unboxes to
                    // long?. A null int? stays null, so here a missing secondary id is logged as
                    // null rather than 0.
                    secondaryId = secondaryIdInfo.PropertyType == typeof(int) ? (int) secondaryIdInfo.GetValue(item) : (secondaryIdInfo.PropertyType == typeof(int?) ? (int?) secondaryIdInfo.GetValue(item) == null ? null : ((int)secondaryIdInfo.GetValue(item)) : (long?) secondaryIdInfo.GetValue(item));
                }
                var entry = new SystemLog
                {
                    Operation = (int)operation,
                    DataType = (int)type,
                    SchoolID = schoolId,
                    FileType = fileType != null ? (int) fileType : null,
                    FileID = fileId,
                    DataName = nameField == null ? null : Utils.Left(BuildNameString(item, nameField, GetFieldNames(nameField)), 200),
                    DataCode = codeField == null ? null : Utils.Left(ToStringNullEmpty(itemProperties.First(a => a.Name == codeField).GetValue(item)), 100),
                    DataID = id,
                    SecondaryDataID = secondaryId,
                    FieldName = fieldName,
                    ActionUser = myUser,
                    ActionDate = DatesAndTimes.Now
                };

                // As above, "N/A" stores the field name with no values.
                if (fieldName == "N/A")
                {
                    entry.StartValue = null;
                    entry.EndValue = null;
                }
                else
                {
                    // Same placement as the own-context version, spelt out case by case: Add and
                    // Restore fill EndValue, Delete and Recycle fill StartValue, and any other
                    // operation fills neither. A null property value becomes an empty string
                    // through ToStringNullEmpty.
                    switch (operation)
                    {
                        case Operation.Add:
                            entry.StartValue = null;
                            entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData(ToStringNullEmpty(itemProperties.First(a => a.Name == fieldName).GetValue(item))), 500);
                            break;
                        case Operation.Delete:
                            entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData(ToStringNullEmpty(itemProperties.First(a => a.Name == fieldName).GetValue(item))), 500);
                            entry.EndValue = null;
                            break;
                        case Operation.Recycle:
                            entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData(ToStringNullEmpty(itemProperties.First(a => a.Name == fieldName).GetValue(item))), 500);
                            entry.EndValue = null;
                            break;
                        case Operation.Restore:
                            entry.StartValue = null;
                            entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData(ToStringNullEmpty(itemProperties.First(a => a.Name == fieldName).GetValue(item))), 500);
                            break;
                    }
                }

                // AddAsync only tracks the entry; nothing reaches the database until the caller
                // saves db.
                await db.SystemLogs.AddAsync(entry);
            }
        }

        /// <summary>
        /// Gives an empty string for null, so cleansing and truncation always receive text.
        /// </summary>
        private static string ToStringNullEmpty(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Finds placeholders made of letters, digits and dots inside braces, such as {Code} or
        /// {Room.Name}; an empty pair {} also matches.
        /// </summary>
        private static MatchCollection GetFieldNames(string template)
        {
            var regex = new Regex(@"{[a-zA-Z0-9.]*}");
            return regex.Matches(template);
        }

        /// <summary>
        /// Replaces each placeholder with the value at its property path, walking one property per
        /// dot-separated part, starting from item. For example, the template "{Code} ({Room.Name})"
        /// with Code "7A" and a Room whose Name is "B12" gives "7A (B12)".
        /// </summary>
        private static string BuildNameString(object item, string template, MatchCollection fields)
        {
            var comboName = template;
            
            foreach (Match match in fields)
            {
                var matchString = match.Value;
                // A null final value is written as the text NULL.
                string fieldValue = "NULL";
                // Braces are stripped before splitting. For {} the path is empty, so the walk is
                // skipped and the item itself supplies the text through its ToString.
                string[] fieldNextLevels = matchString.Replace("{","").Replace("}","").Split(".", StringSplitOptions.RemoveEmptyEntries);
                object currentValue = item;

                foreach (var fieldItem in fieldNextLevels)
                {
                    // Each step reads a property on the previous step's value. Every object before
                    // the last in the path must therefore be non-null, and every part must name an
                    // existing property, or First throws.
                    PropertyInfo[] itemProperties = currentValue.GetType().GetProperties();
                    var property = itemProperties.First(a => a.Name == fieldItem);
                    currentValue = property.GetValue(currentValue);
                }

                if (currentValue != null)
                {
                    //If field is of type Date use date value not datetime:
                    if (currentValue.GetType().Equals(typeof(DateTime)))
                    {
                        // ToShortDateString follows the current culture's short date pattern, so
                        // the text depends on the thread's culture.
                        fieldValue = ((DateTime) currentValue).ToShortDateString();
                    }
                    else
                    {
                        fieldValue = currentValue.ToString();
                    }
                }

                // Replace swaps every occurrence of the placeholder at once. A repeated
                // placeholder is therefore filled on its first match, and later matches find
                // nothing left to replace.
                comboName = comboName.Replace(matchString, fieldValue);
            }
            // Caps the result at 200 characters, the same limit callers pass to Utils.Left for
            // DataName.
            comboName = comboName.Length > 200 ? comboName.Substring(0, 200) : comboName;
            return comboName;
        }

        /// <summary>
        /// Overload chain ending in the own-context version, which writes one entry per change and
        /// returns their IDs.
        /// </summary>
        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, long dataId, string dataName,
            string dataCode, LogChangeSet changeSet, int userId)
        {
            return await LogChangeSet(operation, type, null, null, dataId, dataName, dataCode, changeSet, userId);
        }
        
        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, string dataName,
            string dataCode, LogChangeSet changeSet, int userId)
        {
            return await LogChangeSet(operation, type, fileType, fileId, dataId, null, dataName, dataCode, changeSet, userId);
        }
        
        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, long dataId, long? secondaryDataId, string dataName,
            string dataCode, LogChangeSet changeSet, int userId)
        {
            return await LogChangeSet(operation, type, null, null, dataId, secondaryDataId, dataName, dataCode, changeSet, userId);
        }
        
        /// <summary>
        /// Writes one entry per item of changeSet in a fresh context, saves them together, and
        /// returns their IDs in change-set order. An item's own non-null DataName and DataCode and
        /// a positive ID override the method's values, so one change set can cover several records.
        /// If both the item's and the method's name or code are null, null is passed on.
        /// </summary>
        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, long? secondaryDataId, string dataName,
            string dataCode, LogChangeSet changeSet, int userId)
        {
            var myUser = userId;
            var ids = new List<long>();
            var systemLogs = new List<SystemLog>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The school comes only from the user; this path does no DOF lookup and takes no
                // explicit school.
                int currentSchoolId = db.Users.Where(p => p.UserID.Equals(myUser)).Select(p => p.Person.SchoolPeople.Take(1).Single().SchoolID)
                    .Single();
                // Example: with dataId 42, an item whose ID is 0 is logged against 42, and an item
                // whose ID is 7 against 7.
                foreach (var entryItem in changeSet)
                {
                    var entry = new SystemLog
                    {
                        Operation = (int)operation,
                        DataType = (int)type,
                        SchoolID = currentSchoolId,
                        FileType = fileType != null ? (int) fileType : null,
                        FileID = fileId,
                        DataName = Utils.Left(entryItem.DataName != null ? entryItem.DataName : dataName, 200),
                        DataCode = Utils.Left(entryItem.DataCode != null ? entryItem.DataCode : dataCode, 100),
                        DataID = entryItem.ID > 0 ? entryItem.ID : dataId,
                        SecondaryDataID = secondaryDataId,
                        FieldName = entryItem.FieldName,
                        StartValue = Utils.Left(DataCleansing.CleanseClientInputData(entryItem.StartValue), 500),
                        EndValue = Utils.Left(DataCleansing.CleanseClientInputData(entryItem.EndValue), 500),
                        ActionUser = myUser,
                        ActionDate = DatesAndTimes.Now
                    };
                    db.SystemLogs.Add(entry);
                    systemLogs.Add(entry);
                }

                // IDs are collected only after the single save, which fills in the keys of all
                // tracked entries.
                await db.SaveChangesAsync();
                foreach (var entry in systemLogs)
                {
                    ids.Add(entry.ID);
                }
                
                return ids.ToArray();
            }
        }
        
        /// <summary>
        /// Wraps one change set in a one-item collection, so the collection overloads handle both
        /// cases.
        /// </summary>
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, TypedLogChangeSet<T> changeSet, int userId, TDSContext db)
        {
            var collection = new TypedLogChangeSetCollection<T>();
            collection.Add(changeSet);
            await LogTypedChangeSet(operation, type, null, null, collection, userId, db);
        }
        
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, TypedLogChangeSetCollection<T> changeSet, int userId, TDSContext db)
        {
            await LogTypedChangeSet(operation, type, null, null, changeSet, userId, db);
        }
        
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, FileType? fileType, int? fileId, TypedLogChangeSetCollection<T> changeSet, int userId, TDSContext db)
        {
            await LogTypedChangeSet(operation, type, fileType, fileId, changeSet, userId, null, db);
        }
        
        /// <summary>
        /// Adds one entry per field change of each logged record to the caller's db and does not
        /// save. A record's own SchoolId, FileType and FileId take precedence over the method's
        /// values. The user's school is the last fallback; it is looked up once before the loop
        /// whenever no school is passed, even if every record carries its own.
        /// </summary>
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, FileType? fileType, int? fileId, TypedLogChangeSetCollection<T> changeSet, int userId, int? currentSchoolId, TDSContext db)
        {
            var myUser = userId;
            var systemLogs = new List<SystemLog>();
            currentSchoolId = currentSchoolId ?? db.Users.Where(p => p.UserID.Equals(myUser)).Select(p => p.Person.SchoolPeople.Take(1).Single().SchoolID)
                .Single();
            foreach (var logItem in changeSet)
            {
                foreach (var entryItem in logItem)
                {
                    // The FileType expression yields the record's file type if set, otherwise the
                    // method's fileType, otherwise null, because the conditional operator binds
                    // more loosely than ??. SecondaryDataID is not set, and the name, code and ID
                    // come from the record rather than from each change.
                    var entry = new SystemLog
                    {
                        Operation = (int)operation,
                        DataType = (int)type,
                        SchoolID = logItem.SchoolId ?? currentSchoolId.Value,
                        FileType = logItem.FileType != null ? (int) logItem.FileType : (int?) null ?? (fileType != null ? (int) fileType : null),
                        FileID = logItem.FileId ?? fileId,
                        DataName = Utils.Left(logItem.Name, 200),
                        DataCode = Utils.Left(logItem.Code, 100),
                        DataID = logItem.ID,
                        FieldName = entryItem.FieldName,
                        StartValue = Utils.Left(DataCleansing.CleanseClientInputData(entryItem.StartValue), 500),
                        EndValue = Utils.Left(DataCleansing.CleanseClientInputData(entryItem.EndValue), 500),
                        ActionUser = myUser,
                        ActionDate = DatesAndTimes.Now
                    };
                    await db.SystemLogs.AddAsync(entry);
                    // Each entry is passed, together with the context, to the record's LogParent
                    // straight after being added, so LogParent runs once per field change.
                    await logItem.LogParent(entry, db);
                    systemLogs.Add(entry);
                }
            }
        }

        /// <summary>
        /// Serialisable request shape for reading the change log: Size and Index together with a
        /// DataType, a ChangeLogSort and a ChangeLogFilter. When serialised by Json.NET, Type is
        /// written by name through the enum's StringEnumConverter.
        /// </summary>
        [DataContract]
        public class LogFilterPackage
        {
            [DataMember]
            public int Size { get; set; }
            [DataMember]
            public int Index { get; set; }
            [DataMember] public DataType Type { get; set; }
            [DataMember] public ChangeLogSort Sort { get; set; }
            [DataMember] public ChangeLogFilter Filter { get; set; }
        }
    }
}
