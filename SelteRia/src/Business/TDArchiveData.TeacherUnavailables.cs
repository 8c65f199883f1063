using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using SelteRia.Model.TDArchive;


namespace SelteRia.Business
{
    /// <summary>
    /// Helper methods for interacting with TDArchive data.
    /// </summary>
    public partial class TDArchiveData
    {
        #region Teachers

        /// <summary>
        /// Gets all teachers.
        /// </summary>
        /// <param name="tdArchiveId">The ID of the parent TDArchive record</param>
        /// <param name="page">The current page number</param>
        /// <param name="pageSize">The number of record for each page</param>
        /// <param name="userId">The ID of the request user</param>
        public static async Task<IEnumerable<TDS_TeachersArchive>> Teachers_List(int tdArchiveId, int? page, int? pageSize, int userId)
        {
            // Access to the archive is checked before any data is read.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = new List<TDS_TeachersArchive>();


            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_Teachers.Where(p => p.Archive_TDID.Equals(tdArchiveId));

                // Paging applies only when both page and pageSize are given; otherwise all
                // teachers of the archive are returned. Pages are zero-based: page 2 with pageSize
                // 20 skips 40 rows and returns rows 41 to 60.
                if (page != null && pageSize != null)
                {
                    // Ordering by ID gives stable page boundaries between calls.
                    query = query.OrderBy(d => d.ID).Skip((int)(pageSize * page)).Take((int)pageSize);
                }
                else { query = query.OrderBy(d => d.ID); }

                // The query runs here, inside the using block, while the context is still open.
                foreach (var item in query)
                {
                    result.Add(new TDS_TeachersArchive(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the given TDS_Teachers to the database.
        /// </summary>
        /// <param name="mTeachers"></param>
        /// <param name="schoolId"></param>
        /// <param name="fileType"></param>
        /// <param name="fileId"></param>
        /// <param name="tdsLink">If true, linked TDS_Calendar records updated if exist.</param>
        /// <param name="requestorId"></param>
        /// <param name="tdArchiveId"></param>
        public async static Task<Dictionary<Guid, int>> AddArchiveTeachers(IEnumerable<Model.TDS_Teacher> mTeachers, int schoolId, FileType? fileType, int? fileId, bool tdsLink, int requestorId, int tdArchiveId)
        {
            // This divisor is used for the CycleLimit and OverallLimit values below.
            var teacherDecimal = 100;
            var result = new Dictionary<Guid, int>();

            // Empty input returns an empty dictionary without checking school access or opening a
            // connection.
            if (mTeachers.Any())
            {
                //Check school is valid for user.
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    var order = 1;

                    var existingTeachers = await db.Archive_Teachers.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToArrayAsync();

                    var teachers = new Dictionary<Model.TDS_Teacher, DBData.Primary.Model.Archive_Teacher>();

                    // Archive data is read once, and its StartDate is passed to the stored
                    // procedure for every linked-calendar update.
                    var archiveData = await TD_Single(tdArchiveId, requestorId);

                    // Duplicate TeacherKeys in the input are collapsed to the first occurrence.
                    // The result is then left-joined to the teachers already in this archive, so
                    // Existing is null for a teacher not yet archived.
                    foreach (var teacherData in mTeachers.GroupBy(p => p.TeacherKey).Select(p => p.First()).GroupJoin(existingTeachers, q => (Guid?)q.TeacherKey, r => r.TeacherKey, (q, r2) => new { q, r2 }).SelectMany(a => a.r2.DefaultIfEmpty(), (a, r) => new { Data = a.q, Existing = r }))
                    {
                        // Only an exact "{New Code}" is replaced, with the first five characters
                        // of the TeacherKey's string form. A key of 3f2a9c41-... gives the code
                        // "3f2a9". A code that merely contains the placeholder is kept unchanged.
                        if(teacherData.Data.Code == "{New Code}")
                        {
                            teacherData.Data.Code = teacherData.Data.Code.Replace("{New Code}", teacherData.Data.TeacherKey.ToString().Substring(0, 5));
                        }

                        var linkedCalendar = FindArchiveLinkedCalendar(tdArchiveId);

                        // New teachers get a new Teacher and Person linked to the given school.
                        // Existing archive rows are updated in place, so their Teacher and Person
                        // keep their IDs.
                        var teacher = teacherData.Existing == null ? new DBData.Primary.Model.Archive_Teacher()
                        {
                            Archive_TDID = tdArchiveId,
                            TeacherKey = teacherData.Data.TeacherKey,
                            Teacher = new DBData.Primary.Model.Teacher()
                            {
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = requestorId,
                                Person = new DBData.Primary.Model.Person()
                                {
                                    CreatedOn = DatesAndTimes.Now,
                                    CreatedBy = requestorId,
                                    Gender = "N",
                                    SchoolPeople = new DBData.Primary.Model.SchoolPerson[] { new DBData.Primary.Model.SchoolPerson() { SchoolID = schoolId } },
                                }
                            }
                        } : teacherData.Existing;

                        // Only new rows are added to the context. Existing rows came from the
                        // query above, so they are already tracked and their changes are saved by
                        // SaveChangesAsync.
                        if (teacherData.Existing == null)
                        {
                            db.Archive_Teachers.Add(teacher);
                        }

                        teacher.Teacher.Code = teacherData.Data.Code;
                        // Imported load values are divided by 100 before storing, so a
                        // ProposedLoad of 2500 is stored as 25. ActualLoad, FinalLoad,
                        // ProposedAllotment and MaxYDLoad follow the same rule.
                        teacher.Teacher.ProposedLoad = teacherData.Data.ProposedLoad / 100;
                        teacher.Teacher.ProposedAllotment = teacherData.Data.ProposedAllotment / 100;
                        teacher.Teacher.DaysUnavailable = teacherData.Data.DaysUnavailable;
                        teacher.Teacher.PeriodsUnavailable = teacherData.Data.PeriodsUnavailable;
                        teacher.Teacher.MaxYDLoad = teacherData.Data.MaxYDLoad / 100;
                        teacher.Teacher.ActualLoad = teacherData.Data.ActualLoad / 100;
                        teacher.Teacher.FinalLoad = teacherData.Data.FinalLoad / 100;
                        teacher.Teacher.PeriodsOff = teacherData.Data.PeriodsOff;
                        teacher.Teacher.ConsecutivePeriods = teacherData.Data.ConsecutivePeriods;
                        teacher.Teacher.SpareField1 = teacherData.Data.SpareField1;
                        teacher.Teacher.SpareField2 = teacherData.Data.SpareField2;
                        teacher.Teacher.SpareField3 = teacherData.Data.SpareField3;
                        // Priority and Eligible are always reset on save, whatever the import or
                        // the stored row held.
                        teacher.Teacher.Priority = 100;
                        teacher.Teacher.Eligible = true;
                        // These three values come from the stored teacher, not the imported data,
                        // and are divided on every save.
                        teacher.Teacher.Uncounted = teacher.Teacher.Uncounted / 100;
                        teacher.Teacher.CycleLimit = teacher.Teacher.CycleLimit / teacherDecimal;
                        teacher.Teacher.OverallLimit = teacher.Teacher.OverallLimit / teacherDecimal;
                        // A fresh Key is generated on every save, so the Teacher's Key changes
                        // even for existing teachers. The archive row's TeacherKey stays the same.
                        teacher.Teacher.Key = Guid.NewGuid();
                        teacher.Teacher.EditedOn = DatesAndTimes.Now;
                        teacher.Teacher.EditedBy = requestorId;
                        // Order follows the position in the deduplicated input, starting at 1.
                        // Re-importing the same teachers in a new order renumbers them.
                        teacher.Teacher.Order = order++;
                        // Null names become empty strings, and a null Gender becomes "". This
                        // replaces the "N" set when the Person is created.
                        teacher.Teacher.Person.Title = teacherData.Data.Title ?? "";
                        teacher.Teacher.Person.FirstName = teacherData.Data.FirstName ?? "";
                        teacher.Teacher.Person.MiddleName = teacherData.Data.MiddleName ?? "";
                        teacher.Teacher.Person.LastName = teacherData.Data.LastName ?? "";
                        teacher.Teacher.Person.Gender = teacherData.Data.Gender?.ToString() ?? "";
                        teacher.Teacher.Person.Status = teacherData.Data.Status;
                        teacher.Teacher.Person.EditedOn = DatesAndTimes.Now;
                        teacher.Teacher.Person.EditedBy = requestorId;

                        // The email is only written when the import holds a non-empty address. A
                        // null or empty email leaves any stored address untouched.
                        if (teacherData.Data.Email != null && teacherData.Data.Email.Length > 0)
                        {
                            // If the person has no address link, one is created. Only the first
                            // link is ever updated, so other addresses stay as they are.
                            if (teacher.Teacher.Person.PersonEmailAddresses.Count() == 0)
                            {
                                teacher.Teacher.Person.PersonEmailAddresses.Add(new DBData.Primary.Model.PersonEmailAddress() { EmailAddress = new DBData.Primary.Model.EmailAddress() { CreatedOn = DatesAndTimes.Now, CreatedBy = requestorId } });
                            }
                            teacher.Teacher.Person.PersonEmailAddresses.First().EmailAddress.Address = teacherData.Data.Email;
                            teacher.Teacher.Person.PersonEmailAddresses.First().EmailAddress.EditedOn = DatesAndTimes.Now;
                            teacher.Teacher.Person.PersonEmailAddresses.First().EmailAddress.EditedBy = requestorId;
                        }

                        // Keyed by the input object. After deduplication each object appears once,
                        // so Add does not hit a duplicate key.
                        teachers.Add(teacherData.Data, teacher);

                        // The calendar update only runs when the archive has a linked calendar.
                        if (linkedCalendar != null)
                        {
                            // Only rows that already have a database ID are passed to the stored
                            // procedure. New rows get their IDs at SaveChangesAsync, so they are
                            // not pushed to the linked calendar in this call.
                            if(teacher.ID > 0)
                            {
                                await db.StoredProcedures.DO_SetTeacherUncounted(linkedCalendar.Id, archiveData.StartDate, teacher.TeacherID, teacher.Teacher.Uncounted, requestorId, teacher.Teacher.CycleLimit);
                            }                            
                        }
                    }

                    // This holds the keys of every teacher in this import, after deduplication.
                    var keys = teachers.Select(p => (Guid?)p.Key.TeacherKey).ToList();

                    // Archived teachers whose key is missing from this import are removed. The
                    // method returns early on empty input, so an empty import never removes
                    // anyone.
                    db.Archive_Teachers.RemoveRange(existingTeachers.Where(p => !keys.Contains(p.TeacherKey)));

                    // All adds, updates and removals are saved together in one call. Generated IDs
                    // become readable on the entities after this.
                    await db.SaveChangesAsync();

                    foreach (var item in teachers)
                    {
                        // The result maps each imported TeacherKey to the ID of its archive row,
                        // including rows created in this call.
                        result.Add(item.Key.TeacherKey, item.Value.ID);
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Returns the calendar whose days are drawn from the given archive, or null when no
        /// calendar uses it.
        /// </summary>
        private static DO_Calendar FindArchiveLinkedCalendar(int tdArchiveId)
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return db.DO_CalendarDays.Where(a => a.Archive_TDID == tdArchiveId).Select(a => a.Calendar).FirstOrDefault();
            }
        }

        #endregion

        #region Teachers Unavailables

        /// <summary>
        /// Gets the count of all TeacherUnavailables.
        /// </summary>
        /// <param name="tdArchiveId">The ID of the parent TDArchive record</param>
        /// <param name="userId">The ID of the requesting user</param>
        public static async Task<int> TeacherUnavailables_Count(int tdArchiveId, int userId)
        {
            // Access is checked before counting. The count covers every unavailability in the
            // archive, whatever the page size.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_TeacherUnavailables.Where(p => p.Teacher.Archive_TDID.Equals(tdArchiveId));

                // The count runs in the database, so no rows are loaded.
                return query.Count();
            }
        }

        /// <summary>
        /// Gets all TeacherUnavailables.
        /// </summary>
        /// <param name="tdArchiveId">The ID of the parent TDArchive record</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The number of records per page</param>
        /// <param name="userId">The ID of the requesting user</param>
        public static async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            // Access is checked against the archive before any rows are read.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = new List<TDS_TeacherUnavailablesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_TeacherUnavailables.Where(p => p.Teacher.Archive_TDID.Equals(tdArchiveId));

                // Pages are zero-based: page 1 with pageSize 50 skips 50 rows.
                query = query.OrderBy(d => d.PeriodID).ThenBy(d => d.TeacherID).Skip((pageSize * (page * 1))).Take(pageSize);

                // The query runs inside the using block, before the context is disposed.
                foreach (var item in query)
                {
                    result.Add(new TDS_TeacherUnavailablesArchive(item));
                }
            }
            return result;
        }

        /// <summary>
        /// Gets all TeacherUnavailables for a given Teacher.
        /// </summary>
        /// <param name="teacherId">The ID of the Teacher (Not the Teacher_TDID)</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The number of records per page</param>
        /// <param name="userId">The ID of the requesting user</param>
        public static async Task<IEnumerable<TDS_TeacherUnavailablesArchive>> TeacherUnavailables_ListForTeacher(int teacherId, int page, int pageSize, int userId)
        {
            // Access is checked against the teacher, not an archive. The filter matches
            // Teacher_TDID against the given teacherId.
            await DataAccessSecurity.CheckTeacherAccess(teacherId, userId);

            var result = new List<TDS_TeacherUnavailablesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_TeacherUnavailables.Where(p => p.TeacherID.Equals(teacherId));

                // Pages are zero-based, as in the archive-wide list.
                query = query.OrderBy(d => d.PeriodID).Skip((pageSize * (page * 1))).Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_TeacherUnavailablesArchive(item));
                }
            }
            return result;
        }

        #endregion

        #region Teachers Yard Duty Unavailables

        /// <summary>
        /// Gets the count of all TeacherYardDutyUnavailables.
        /// </summary>
        /// <param name="tdArchiveId">The ID of the parent TDArchive record</param>
        /// <param name="userId">The ID of the requesting user</param>
        public static async Task<int> TeacherYardDutyUnavailables_Count(int tdArchiveId, int userId)
        {
            // Access to the archive is checked before counting.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_TeacherYardDutyUnavailables.Where(p => p.Teacher.Archive_TDID.Equals(tdArchiveId));

                // The count runs in the database without loading rows.
                return query.Count();
            }
        }

        /// <summary>
        /// Gets all TeacherYardDutyUnavailables.
        /// </summary>
        /// <param name="tdArchiveId">The ID of the parent TDArchive record</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The number of records per page</param>
        /// <param name="userId">The ID of the requesting user</param>
        public static async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_List(int tdArchiveId, int page, int pageSize, int userId)
        {
            // Access to the archive is checked before any rows are read.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

            var result = new List<TDS_TeacherYardDutyUnavailablesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_TeacherYardDutyUnavailables.Where(p => p.Teacher.Archive_TDID.Equals(tdArchiveId));

                // Pages are zero-based: page 0 returns the first pageSize rows.
                query = query.OrderBy(d => d.YardDutySessionID).ThenBy(d => d.TeacherID).Skip((pageSize * (page * 1))).Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_TeacherYardDutyUnavailablesArchive(item));
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the TeacherYardDutyUnavailables of the archive in effect for the calendar on the date.
        /// </summary>
        /// <param name="calendarId">The ID of the calendar</param>
        /// <param name="date">The date whose archive is read</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The number of records per page</param>
        /// <param name="userId">The ID of the requesting user</param>
        public static async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_ListForCalendar(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            var result = new List<TDS_TeacherYardDutyUnavailablesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Unavailabilities reach their archive through their teacher, as for the archive-wide list.
                var query = db.Archive_TeacherYardDutyUnavailables.Join(GetValidArchives(calendarId, date, db), p => p.Teacher.Archive_TDID, a => a.ID, (p, a) => p)
                    .OrderBy(d => d.YardDutySessionID).ThenBy(d => d.TeacherID).Skip(page * pageSize).Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_TeacherYardDutyUnavailablesArchive(item));
                }
            }
            return result;
        }

        /// <summary>
        /// Gets all TeacherYardDutyUnavailables for a given Teacher.
        /// </summary>
        /// <param name="teacherId">The ID of the Teacher (Not the Teacher_TDID)</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The number of records per page</param>
        /// <param name="userId">The ID of the requesting user</param>
        public static async Task<IEnumerable<TDS_TeacherYardDutyUnavailablesArchive>> TeacherYardDutyUnavailables_ListForTeacher(int teacherId, int page, int pageSize, int userId)
        {
            // Access is checked against the teacher, and rows are filtered on Teacher_TDID.
            await DataAccessSecurity.CheckTeacherAccess(teacherId, userId);

            var result = new List<TDS_TeacherYardDutyUnavailablesArchive>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var query = db.Archive_TeacherYardDutyUnavailables.Where(p => p.TeacherID.Equals(teacherId));

                // Pages are zero-based, as in the archive-wide list.
                query = query.OrderBy(d => d.YardDutySessionID).Skip((pageSize * (page * 1))).Take(pageSize);

                foreach (var item in query)
                {
                    result.Add(new TDS_TeacherYardDutyUnavailablesArchive(item));
                }
            }
            return result;
        }

        #endregion
    }
}
