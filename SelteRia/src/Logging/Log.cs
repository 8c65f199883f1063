/*
 * Records audit rows (SystemLog entities) for changes to application data and turns the stored
 * enum numbers back into readable names. Every logging path builds one SystemLog per changed field
 * from an Operation, a DataType, ids, a name and code, a field name and start or end values, and
 * resolves the school either from the DOF calendar that owns the file or from the acting user's
 * first school link. Overloads only fill in null defaults and pass through to a full form. Forms
 * that open their own TDSContext save at once, while forms taking a caller's context only add
 * rows, so those rows commit with the caller's next SaveChangesAsync. MultiLog reads ids, names
 * and values from arbitrary objects by reflection, and the change-set methods write one row per
 * LogChange.
 */
using Enum = System.Enum;

namespace SelteRia.Logging
{
    using Base;
    using static SelteRia.Business.ImportExport;
    using DBData.Primary;
    using DBData.Primary.Model;
    using SortingAndFiltering;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using ZenvaFen.Security;
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// All members are static and keep no state, so each call works only through the context it
    /// opens or is handed.
    /// </summary>
    public class Log                              // Methods to log changes to data within the application
    {
        /// <summary>
        /// The int is cast without a range check; a number with no member, such as 151 (nothing
        /// between Dashboard at 150 and Campus at 153 takes it), gives Enum.GetName a null name,
        /// which Regex.Replace rejects with ArgumentNullException.
        /// </summary>
        public static string GetTypeName(int type) => GetTypeName((DataType)type);
        /// <summary>
        /// Inserts a space wherever a lowercase letter is followed by an uppercase one, e.g.
        /// EmailAddress becomes "Email Address" and TTRollClass becomes "TTRoll Class"; runs of
        /// capitals such as SOF stay joined.
        /// </summary>
        public static string GetTypeName(DataType type) => Regex.Replace(Enum.GetName(typeof(DataType), type), "([a-z])([A-Z])", "$1 $2");

        public static string GetOperationName(int type) => GetOperationName((Operation)type);
        /// <summary>
        /// Unlike GetTypeName this returns the bare member name with no spacing, e.g. "Unpublish".
        /// </summary>
        public static string GetOperationName(Operation type) => Enum.GetName(typeof(Operation), type);

        /// <summary>
        /// StringEnumConverter makes Json.NET write and read this enum by member name instead of by
        /// number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Operation
        {
            /// <summary>
            /// Members are stored as their int value in SystemLog.Operation, so Add through Delete
            /// hold 0 to 4 and reordering them would change the meaning of rows already written.
            /// </summary>
            Add,
            Edit,
            Recycle,
            Restore,
            Delete,
            /// <summary>
            /// Archive is pinned to 8 and Publish resets the count to 5, giving Unpublish 6 and
            /// View 7, so no two members share a value.
            /// </summary>
            Archive = 8,
            Publish = 5,
            Unpublish,
            View
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum DataType
        {
            /// <summary>
            /// Each member is saved as its int in SystemLog.DataType; the implicit count runs from
            /// Address at 0 up to SOFile at 124, so inserting a member anywhere above shifts every
            /// later stored meaning.
            /// </summary>
            Address,
            Class,
            ClassEvent,
            ClassEventTeacher,
            ClassStudent,
            ClientSystem,
            CompletedSubject,
            Constraint,
            Contact,
            Day,
            EmailAddress,
            Faculty,
            Folder,
            Number,
            Period,
            Person,
            Preference,
            PreferenceGroup,
            PreferenceReceipt,
            Prerequisite,
            PrerequisiteLogic,
            Restriction,
            Room,
            School,
            SOF,
            Student,
            StudentGroup,
            StudentSet,
            Subject,
            TDF,
            Teacher,
            Timetable,
            Line,
            User,
            UserGroup,
            Calendar,
            CalendarActivity,
            CalendarActivityTeacher,
            CalendarActivityStudent,
            TeacherAbsence,
            LessonCancellation,
            /// <summary>
            /// The None_n members hold their slots (41, 47 to 49 and 63) so that the members after
            /// them keep their numbers.
            /// </summary>
            None_1,
            AttendanceChange,
            RoomAvailabilityReason,
            CancellationReason,
            CalendarActivityTeacherRoomLink,
            DOF,
            None_2,
            None_3,
            None_4,
            Task,
            PublishAction,
            Occurrence,
            Execution,
            YearLevel,
            RollClass,
            ClassGroup,
            MRCG,
            EmergencyTeacherYardDutyAvailability,
            CalendarActivityDay,
            CalendarActivityTimeframe,
            CalendarActivityRollClass,
            CalendarActivityRoom,
            None_5,
            CalendarActivityAdditionalTeacher,
            ReminderMessage,
            StudentAttendanceChange,
            EmergencyTeacherAvailability,
            CalendarActivityAdditionalRoom,
            BulletinMessage,
            LoadAdjustment,
            RoomAvailability,
            RoomEdit,
            RoomReplacement,
            TeacherDetails,
            RoomExtension,
            PeriodReplacement,
            CalendarDayEdit,
            TeacherReplacement,
            UnsupervisedClass,
            YardDutyCancellation,
            TeacherAbsenceReason,
            EmergencyTeacher,
            DOSetting,
            RoomArchive,
            PeriodArchive,
            DayArchive,
            TimetableArchive,
            StudentsArchive,
            EmailServer,
            SendFromAddress,
            Email,
            EmailRecipient,
            Query,
            AlertAction,
            SAMLIdentityProvider,
            ArchiveGroup,
            Lock,
            CalendarPublished,
            STFile,
            STTeacher,
            STSubject,
            STFaculty,
            STClass,
            STConstraint,
            Site,
            OrganisationUnit,
            ProductSubscription,
            LissConsumption,
            TTFile,
            TTDay,
            TTPeriod,
            TTRoom,
            TTFaculty,
            TTSubject,
            TTTeacher,
            TTYearLevel,
            TTRollClass,
            TTClass,
            TTCourse,
            TTRollClassGroup,
            TTStudent,
            TTMultiRollClassGroup,
            TTMeeting,
            SOFile,
            /// <summary>
            /// From here explicit values keep each member distinct: SOLink 160, SOSubject 125 and
            /// SOStudent 126, SOView 159, SOLine 155 through SOSubgridConstraint 158, then WPFile
            /// restarts at 127 and the count runs to Dashboard at 150; a member added after any of
            /// these takes the next number and must not collide with one already used.
            /// </summary>
            SOLink = 160,
            SOSubject = 125,
            SOStudent,
            SOView = 159,
            SOLine = 155,
            SOOption,
            SOConstraint,
            SOSubgridConstraint,
            WPFile = 127,
            WPSubject,
            WPStudent,
            WPGroup,
            WPRule,
            WPStream,
            TTField,
            TTYardDutyArea,
            TTYardDutySession,
            STYearLevel,
            TTSetting,
            LISSConsumptionConfig,
            MaintenanceMessage,
            LISSResolutionRule,
            EmailAction,
            ReportAction,
            StatusAction,
            STTeacherClassAssociation,
            WPParentConfirmation,
            WPClass,
            WPLine,
            WPConstraint,
            CMFile,
            Dashboard,
            /// <summary>
            /// Campus is pinned to 153 so TermDates becomes 154, just below SOLine at 155.
            /// </summary>
            Campus = 153,
            TermDates,
            Area = 161,
            /// <summary>
            /// Undefined sits at 999, well clear of the numbered range, which ends at Area 161.
            /// </summary>
            Undefined = 999
        }

        #region Log Filter Package

        /// <summary>
        /// With DataContract, serializers that honour it include only the properties marked
        /// DataMember.
        /// </summary>
        [DataContract]
        public class LogFilterPackage
        {
            [DataMember]
            public int Size { get; set; }

            [DataMember]
            public int Index { get; set; }

            [DataMember]
            public DataType Type { get; set; }

            [DataMember]
            public ChangeLogSort Sort { get; set; }

            [DataMember]
            public ChangeLogFilter Filter { get; set; }
        }

        #endregion

        #region Log Adding

        /// <summary>
        /// Passes null for fileType, fileId and secondaryDataId and forwards to the full form,
        /// which opens its own context and saves.
        /// </summary>
        public static async Task<long> AddLog(Operation operation, DataType type, long dataId, string dataName, string dataCode, string fieldName, object startValue, object endValue, int userId) => await AddLog(operation, type, null, null, dataId, null, dataName, dataCode, fieldName, startValue, endValue, userId);

        public static async Task<long> AddLog(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, string dataName, string dataCode, string fieldName, object startValue, object endValue, int userId) => await AddLog(operation, type, fileType, fileId, dataId, null, dataName, dataCode, fieldName, startValue, endValue, userId);

        public static async Task<long> AddLog(Operation operation, DataType type, long dataId, long? secondaryDataId, string dataName, string dataCode, string fieldName, object startValue, object endValue, int userId) => await AddLog(operation, type, null, null, dataId, secondaryDataId, dataName, dataCode, fieldName, startValue, endValue, userId);
        /// <summary>
        /// Opens its own TDSContext, writes a single row, saves it and returns the new LogID; on
        /// Edit, Archive, Publish, Unpublish or View it records no start or end value.
        /// </summary>
        public static async Task<long> AddLog(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, long? secondaryDataId, string dataName, string dataCode, string fieldName, object startValue, object endValue, int userId)
        {
            using (TDSContext db = new TDSContext())
            {
                // The school is the first SchoolPeople link of the acting user's Person; when no
                // user row matches, the outer FirstOrDefault returns the default value. Name and
                // code are cut by Utils.Left to 200 and 100, the limits every method here uses.
                var entry = new SystemLog
                {
                    Operation = (int)operation,
                    DataType = (int)type,
                    SchoolID = db.Users.Where(p => p.UserID == userId).Select(p => p.Person.SchoolPeople.FirstOrDefault().SchoolID).FirstOrDefault(),
                    FileType = fileType == null ? (int?)null : (int)fileType,
                    FileID = fileId,
                    DataName = Utils.Left(dataName, 200),
                    DataCode = Utils.Left(dataCode, 100),
                    DataID = dataId,
                    SecondaryDataID = secondaryDataId,
                    FieldName = fieldName,
                    ActionUser = userId,
                    ActionDate = ZenvaFen.DatesAndTimes.Now
                };

                // The exact, case-sensitive field name "N/A" marks an entry that carries no
                // values, whatever the operation.
                if (fieldName == "N/A")
                {
                    entry.StartValue = null;
                    entry.EndValue = null;
                }
                else
                {
                    // Only Add and Restore record the end value and only Delete and Recycle the
                    // start value; each is turned into a string (null becomes empty), passed
                    // through CleanseClientInputData and cut to 500. For example, Add with
                    // endValue 42 stores EndValue "42" and a null StartValue. Other operations
                    // match no case and leave both unset.
                    switch (operation)
                    {
                        case Operation.Add:
                            entry.StartValue = null;
                            entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(endValue)), 500);
                            break;

                        case Operation.Delete:
                            entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(startValue)), 500);
                            entry.EndValue = null;
                            break;

                        case Operation.Recycle:
                            entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(startValue)), 500);
                            entry.EndValue = null;
                            break;

                        case Operation.Restore:
                            entry.StartValue = null;
                            entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(endValue)), 500);
                            break;
                    }
                }

                db.SystemLogs.Add(entry);
                // LogID is read only after SaveChangesAsync, which is when EF Core writes
                // store-generated keys back onto the entity.
                await db.SaveChangesAsync();

                return entry.LogID;
            }
        }

        /// <summary>
        /// Same row as the self-contained AddLog, but added to the caller's context and never saved
        /// here, so nothing reaches the database until the caller calls SaveChangesAsync; no LogID
        /// is returned because it does not exist yet.
        /// </summary>
        public static async Task AddLog(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, long? secondaryDataId, string dataName, string dataCode, string fieldName, object startValue, object endValue, int userId, TDSContext db)
        {
            int? currentSchoolId = null;
            // For a DOF file the school comes from the DO_Calendars row whose DOFID equals fileId;
            // if there is no such row the null-conditional yields null and the user's first school
            // is used instead.
            if (fileId != null && fileType != null && fileType == FileType.DOF)
                currentSchoolId = db.DO_Calendars.Where(p => p.DOFID.Equals(fileId)).FirstOrDefault()?.SchoolID;
            int schoolId = currentSchoolId ?? db.Users.Where(p => p.UserID.Equals(userId)).Select(p => p.Person.SchoolPeople.FirstOrDefault().SchoolID).FirstOrDefault();

            var entry = new SystemLog
            {
                Operation = (int)operation,
                DataType = (int)type,
                SchoolID = schoolId,
                FileType = fileType == null ? (int?)null : (int)fileType,
                FileID = fileId,
                DataName = Utils.Left(dataName, 200),
                DataCode = Utils.Left(dataCode, 100),
                DataID = dataId,
                SecondaryDataID = secondaryDataId,
                FieldName = fieldName,
                ActionUser = userId,
                ActionDate = ZenvaFen.DatesAndTimes.Now
            };

            if (fieldName == "N/A")
            {
                entry.StartValue = null;
                entry.EndValue = null;
            }
            else
            {
                switch (operation)
                {
                    case Operation.Add:
                        entry.StartValue = null;
                        entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(endValue)), 500);
                        break;

                    case Operation.Delete:
                        entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(startValue)), 500);
                        entry.EndValue = null;
                        break;

                    case Operation.Recycle:
                        entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(startValue)), 500);
                        entry.EndValue = null;
                        break;

                    case Operation.Restore:
                        entry.StartValue = null;
                        entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(endValue)), 500);
                        break;
                }
            }


            db.SystemLogs.Add(entry);
        }


        /// <summary>
        /// Null becomes an empty string, so the cleansing and truncation calls always receive a
        /// string.
        /// </summary>
        private static string ToStringNullEmpty(object value) => value == null ? string.Empty : value.ToString();

        /// <summary>
        /// MultiLog: Add a list of <paramref name="items"/> to the log.  
        /// Each <paramref name="items"/>  item is an object containing an entity, for which all desired field values are to be logged.
        /// After the log entry details are supplied in the method parameters, the individual item properties MUST BE NAMED to match
        /// the appropriate DATA.LOG definition parameter values. Identical property/column names can also be renamed to another
        /// value, in order to assist linking to the given entity:
        /// <paramref name="idField"/>,
        /// <paramref name="nameField"/>, 
        /// <paramref name="codeField"/>.
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, string idField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId) => await MultiLog(operation, type, null, null, idField, nameField, codeField, fieldName, items, userId, currentSchoolId);
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, string idField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId) => await MultiLog(operation, type, null, null, idField, nameField, codeField, fieldName, items, userId);
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId) => await MultiLog(operation, type, fileType, fileId, idField, null, nameField, codeField, fieldName, items, userId);
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId) => await MultiLog(operation, type, fileType, fileId, idField, null, nameField, codeField, fieldName, items, userId, currentSchoolId);
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, string idField, string secondaryIdField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId) => await MultiLog(operation, type, null, null, idField, secondaryIdField, nameField, codeField, fieldName, items, userId);
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string secondaryIdField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId) => await MultiLog(operation, type, fileType, fileId, idField, secondaryIdField, nameField, codeField, fieldName, items, userId, null);
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string secondaryIdField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId)
        {
            // The context is owned here: the inner MultiLog only adds rows, and the single save
            // afterwards commits all of them together.
            using var db = new TDSContext();

            await MultiLog(operation, type, fileType, fileId, idField, secondaryIdField, nameField, codeField, fieldName, items, userId, currentSchoolId, db);
            await db.SaveChangesAsync();
        }
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId, TDSContext db) => await MultiLog(operation, type, fileType, fileId, idField, null, nameField, codeField, fieldName, items, userId, null, db);
        /// <summary>
        /// <see cref="MultiLog(Operation, DataType, string, string, string, string, IEnumerable{object}, int, int?)"/>
        /// </summary>
        public static async Task MultiLog(Operation operation, DataType type, FileType? fileType, int? fileId, string idField, string secondaryIdField, string nameField, string codeField, string fieldName, IEnumerable<object> items, int userId, int? currentSchoolId, TDSContext db)
        {
            // Each item supplies only one value per field, so there is no previous/new pair for an
            // edit; the throw comes before any query or row is added.
            if (operation == Operation.Edit)
                throw new Exception("Multilogging cannot process edits");

            // For a DOF file this overwrites any currentSchoolId the caller passed, and a file
            // with no calendar row resets it to null so the user lookup below applies.
            if (fileId != null && fileType != null && fileType == FileType.DOF)
                currentSchoolId = db.DO_Calendars.Where(p => p.DOFID.Equals(fileId)).FirstOrDefault()?.SchoolID;
            // The school is resolved once and shared by every item's row.
            int schoolId = currentSchoolId ?? db.Users.Where(p => p.UserID.Equals(userId)).Select(p => p.Person.SchoolPeople.FirstOrDefault().SchoolID).FirstOrDefault();

            foreach (var item in items)
            {
                // Properties are read from the runtime type, so anonymous objects work; names must
                // match exactly and case-sensitively, and First throws InvalidOperationException
                // when idField is missing.
                PropertyInfo[] properties = item.GetType().GetProperties();
                // The id property must be int or long; any other type, int? included, goes to the
                // long unboxing branch and fails there.
                PropertyInfo info = properties.First(a => a.Name == idField);

                // supports long or integer primary keys in original object
                var id = info.PropertyType == typeof(int) ? (int)info.GetValue(item, null) : (long)info.GetValue(item, null);

                long? id2 = null;
                // secondaryIdField is optional. An int is widened, an int? keeps null or is
                // widened (int? 7 gives 7L), and anything else is unboxed as long?, which suits
                // long and long? properties.
                if (secondaryIdField != null)
                {
                    info = properties.First(a => a.Name == secondaryIdField);

                    id2 = info.PropertyType == typeof(int) ? (long?)(int?)info.GetValue(item, null) :
                        info.PropertyType == typeof(int?) ? (long?)(((int?)info.GetValue(item, null)) == null ? null : (long?)((int?)info.GetValue(item, null)).Value) : (long?)info.GetValue(item, null);
                }

                // DataName is nameField read as a template, e.g. "{Code} {Person.Surname}"; a
                // nameField with no braces is copied literally. DataCode is the named property's
                // text, or null when that value is null, and a null nameField or codeField leaves
                // the column null.
                var entry = new SystemLog
                {
                    Operation = (int)operation,
                    DataType = (int)type,
                    SchoolID = schoolId,
                    FileType = fileType == null ? (int?)null : (int)fileType,
                    FileID = fileId,
                    DataName = nameField == null ? null : Utils.Left(BuildNameString(item, nameField, GetFieldNames(nameField)), 200),
                    DataCode = codeField == null ? null : Utils.Left(properties.First(a => a.Name == codeField).GetValue(item, null)?.ToString(), 100),
                    DataID = id,
                    SecondaryDataID = id2,
                    FieldName = fieldName,
                    ActionUser = userId,
                    ActionDate = ZenvaFen.DatesAndTimes.Now
                };

                // Apart from "N/A", fieldName must name a property of the item, since First is
                // called on it for Add, Delete, Recycle and Restore; other operations leave both
                // values unset.
                if (fieldName == "N/A")
                {
                    entry.StartValue = null;
                    entry.EndValue = null;
                }
                else
                {
                    switch (operation)
                    {
                        case Operation.Add:
                            entry.StartValue = null;
                            entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(properties.First(a => a.Name == fieldName).GetValue(item, null))), 500);
                            break;

                        case Operation.Delete:
                            entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(properties.First(a => a.Name == fieldName).GetValue(item, null))), 500);
                            entry.EndValue = null;
                            break;

                        case Operation.Recycle:
                            entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(properties.First(a => a.Name == fieldName).GetValue(item, null))), 500);
                            entry.EndValue = null;
                            break;

                        case Operation.Restore:
                            entry.StartValue = null;
                            entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(ToStringNullEmpty(properties.First(a => a.Name == fieldName).GetValue(item, null))), 500);
                            break;
                    }
                }

                await db.SystemLogs.AddAsync(entry);
            }
        }

        /// <summary>
        /// Matches braces holding letters, digits and dots, including the empty "{}"; placeholders
        /// with spaces or hyphens do not match and stay in the text as written.
        /// </summary>
        private static MatchCollection GetFieldNames(string template)
        {
            Regex regex = new Regex("{[a-zA-Z0-9.]*}");
            return regex.Matches(template);
        }

        /// <summary> Replaces each field placeholder in <paramref name="template"/>, such as "{SchoolName} - {Town}", with the matching property value of <paramref name="item"/>. </summary>
        private static string BuildNameString(object item, string template, MatchCollection fields)
        {
            // Works through each placeholder in turn, substituting the value it reads into the
            // template text.
            foreach (Match FieldName in fields)
            {
                var matchString = FieldName.Value;
                var value = "NULL";
                // Dots split a navigation path, so "{School.Name}" reads item.School and then its
                // Name; "{}" splits to nothing, leaving val as the item itself, so its ToString is
                // used.
                var names = matchString.Replace("{", "").Replace("}", "").Split(".", StringSplitOptions.RemoveEmptyEntries);
                object val = item;
                // Every step but the last must produce a non-null object, because the next step
                // calls GetType on it; each name must also exist, or First throws.
                foreach (var fieldItem in names)
                {
                    var properties = val.GetType().GetProperties();
                    var info = properties.First(a => a.Name == fieldItem);
                    val = info.GetValue(val, null);
                }

                // A null final value leaves the literal text "NULL" in its place.
                if (val != null)
                {
                    // A boxed DateTime? with a value is a DateTime, so nullable dates also get the
                    // short date form of the current culture.
                    if (val.GetType().Equals(typeof(DateTime)))
                    {
                        value = ((DateTime)val).ToShortDateString();
                    }
                    else
                    {
                        value = val.ToString();
                    }
                }
                // Replace swaps every copy of the placeholder text, so a placeholder repeated in
                // the template is filled on its first pass.
                template = template.Replace(matchString, value);
            }
            // Capped at 200 characters, matching the DataName limit the caller applies again with
            // Utils.Left.
            template = template.Length > 200 ? template.Substring(0, 200) : template;

            return template;
        }

        /// <summary>
        /// Passes null for fileType and fileId and forwards, which ends in the full form that saves
        /// on its own context.
        /// </summary>
        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, long dataId, string dataName, string dataCode, LogChangeSet changeSet, int userId) => await LogChangeSet(operation, type, null, null, dataId, dataName, dataCode, changeSet, userId);

        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, string dataName, string dataCode, LogChangeSet changeSet, int userId) => await LogChangeSet(operation, type, fileType, fileId, dataId, null, dataName, dataCode, changeSet, userId);

        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, long dataId, long? secondaryDataId, string dataName, string dataCode, LogChangeSet changeSet, int userId) => await LogChangeSet(operation, type, null, null, dataId, secondaryDataId, dataName, dataCode, changeSet, userId);

        /// <summary>
        /// Writes one row per LogChange, all in one save, and returns their LogIDs in change order.
        /// </summary>
        public static async Task<IEnumerable<long>> LogChangeSet(Operation operation, DataType type, FileType? fileType, int? fileId, long dataId, long? secondaryDataId, string dataName, string dataCode, LogChangeSet changeSet, int userId)
        {
            List<long> logIds = new();

            // A null change set or a null Changes list returns the empty list without opening a
            // context.
            if (changeSet?.Changes == null)
                return logIds;

            List<SystemLog> entries = new();

            using (var db = new TDSContext())
            {
                foreach (LogChange item in changeSet.Changes)
                {
                    // The user's school query runs again inside the loop, once for every change.
                    SystemLog Entry = new SystemLog
                    {
                        Operation = (int)operation,
                        DataType = (int)type,
                        DataID = dataId,
                        SecondaryDataID = secondaryDataId,
                        DataName = Utils.Left(dataName, 200),
                        DataCode = Utils.Left(dataCode, 100),
                        SchoolID = await db.Users.Where(p => p.UserID == userId).Select(p => p.Person.SchoolPeople.FirstOrDefault().SchoolID).FirstOrDefaultAsync(),
                        FileType = fileType == null ? (int?)null : (int)fileType,
                        FileID = fileId,
                        FieldName = item.FieldName,
                        ActionUser = userId,
                        ActionDate = ZenvaFen.DatesAndTimes.Now
                    };

                    // "N/A" clears both values here too, even for Edit.
                    if (item.FieldName == "N/A")
                    {
                        Entry.StartValue = null;
                        Entry.EndValue = null;
                    }
                    else
                    {
                        // Edit keeps both sides, e.g. PreviousValue "Room 4" and NewValue "Room 5"
                        // give StartValue "Room 4" and EndValue "Room 5"; values are already
                        // strings, so a null goes to cleansing without being turned into an empty
                        // string.
                        if (operation == Operation.Edit)
                        {
                            Entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(item.PreviousValue), 500);
                            Entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(item.NewValue), 500);
                        }
                        else
                        {
                            switch (operation)
                            {
                                case Operation.Add:
                                    Entry.StartValue = null;
                                    Entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(item.NewValue), 500);
                                    break;

                                case Operation.Delete:
                                    Entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(item.PreviousValue), 500);
                                    Entry.EndValue = null;
                                    break;

                                case Operation.Recycle:
                                    Entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(item.PreviousValue), 500);
                                    Entry.EndValue = null;
                                    break;

                                case Operation.Restore:
                                    Entry.StartValue = null;
                                    Entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(item.NewValue), 500);
                                    break;
                            }
                        }
                    }

                    entries.Add(Entry);
                }

                // Rows are collected first and added in one AddRange so a single SaveChangesAsync
                // writes them all before their LogIDs are read.
                db.SystemLogs.AddRange(entries);
                await db.SaveChangesAsync();

                foreach (SystemLog entry in entries)
                    logIds.Add(entry.LogID);
            }

            return logIds;
        }

        /// <summary>
        /// Logging function to add to a change set to existing logs.
        /// Generic version where type provides description of the log item.
        /// </summary>
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, TypedLogChangeSet<T> changeSet, int userId, TDSContext db)
        {
            // Wraps the single change set in a one-item collection so the collection overloads do
            // all the work.
            TypedLogChangeSetCollection<T> collection = new TypedLogChangeSetCollection<T>();
            collection.Add(changeSet);
            await LogTypedChangeSet(operation, type, collection, userId, db);
        }
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, TypedLogChangeSetCollection<T> changeSet, int userId, TDSContext db) => await LogTypedChangeSet(operation, type, null, null, changeSet, userId, db);
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, FileType? fileType, int? fileId, TypedLogChangeSetCollection<T> changeSet, int userId, TDSContext db) => await LogTypedChangeSet(operation, type, fileType, fileId, changeSet, userId, null, db);
        /// <summary>
        /// Adds rows to the caller's context without saving. The school comes from currentSchoolId
        /// or the user's first school, and, unlike MultiLog and the context AddLog, no DOF calendar
        /// is consulted.
        /// </summary>
        public static async Task LogTypedChangeSet<T>(Operation operation, DataType type, FileType? fileType, int? fileId, TypedLogChangeSetCollection<T> changeSet, int userId, int? currentSchoolId, TDSContext db)
        {
            int schoolId = currentSchoolId ?? db.Users.Where(p => p.UserID.Equals(userId)).Select(p => p.Person.SchoolPeople.FirstOrDefault().SchoolID).FirstOrDefault();

            foreach (TypedLogChangeSet<T> item in changeSet)
            {
                // Every LogChange in a set produces its own row, all sharing that set's Primary,
                // Secondary, Name and Code.
                foreach (LogChange log in item.Changes)
                {
                    SystemLog Entry = new SystemLog
                    {
                        Operation = (int)operation,
                        DataType = (int)type,
                        DataID = item.Primary,
                        SecondaryDataID = item.Secondary,
                        DataName = Utils.Left(item.Name, 200),
                        DataCode = Utils.Left(item.Code, 100),
                        SchoolID = (int)schoolId,
                        FileType = fileType == null ? (int?)null : (int)fileType,
                        FileID = fileId,
                        FieldName = log.FieldName,
                        ActionUser = userId,
                        ActionDate = ZenvaFen.DatesAndTimes.Now
                    };

                    if (log.FieldName == "N/A")
                    {
                        Entry.StartValue = null;
                        Entry.EndValue = null;
                    }
                    else
                    {
                        if (operation == Operation.Edit)
                        {
                            // Unlike LogChangeSet, which writes such a change with a null
                            // EndValue, an Edit whose NewValue is null produces no row at all.
                            if (log.NewValue == null)
                            { 
                                continue; // for Edit ops, all values are either set/updated. There is NO DISABLING of EDIT log ops to NULL.
                            }
                            Entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(log.PreviousValue), 500);
                            Entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(log.NewValue), 500);
                        }
                        else
                        {
                            // Non-Edit operations keep the same one-sided rule as the other
                            // methods: Add and Restore record only NewValue, Delete and Recycle
                            // only PreviousValue.
                            switch (operation)
                            {
                                case Operation.Add:
                                    Entry.StartValue = null;
                                    Entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(log.NewValue), 500);
                                    break;

                                case Operation.Delete:
                                    Entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(log.PreviousValue), 500);
                                    Entry.EndValue = null;
                                    break;

                                case Operation.Recycle:
                                    Entry.StartValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(log.PreviousValue), 500);
                                    Entry.EndValue = null;
                                    break;

                                case Operation.Restore:
                                    Entry.StartValue = null;
                                    Entry.EndValue = Utils.Left(DataCleansing.CleanseClientInputData<string>(log.NewValue), 500);
                                    break;
                            }
                        }
                    }

                    // Only tracked on the caller's context; the rows are written when the caller
                    // calls SaveChangesAsync.
                    await db.SystemLogs.AddAsync(Entry);
                }
            }
        }

        #endregion
    }
}
