/*
 * Reads one calendar day and its related data (timeframes, yard duty teachers, roll classes, rooms
 * and attendance students) through TDSContext, and shapes it into model objects. Most methods turn
 * the result into compact JSON with Newtonsoft, leaving out null members. Each public method opens
 * its own context and runs its query before that context is disposed. The roll class methods query
 * the live RollClasses and Attendance tables first and switch to the Archive_ tables when the live
 * query finds nothing. The string methods share one pattern: an exception returns whatever the
 * builder holds, which is an empty string, and a run that produced no text returns "[]".
 */
#nullable disable
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        /// <summary>
        /// Awaits GetFullDayDetail and passes its result through unchanged; this method adds no
        /// shaping, caching or error handling.
        /// </summary>
        public static async Task<DayDetailContainer> GetDayDetail(int calendarId, int requestorId)
        {
            DayDetailContainer data;

            // Nothing is caught here, so a failing query or a throwing GetDayCode call reaches the
            // caller, unlike the JSON methods below, which swallow exceptions.
            data = await GetFullDayDetail(calendarId, requestorId);
            return data;
        }


        /// <summary>
        /// Returns null when no calendar row has the given Id; reason lists are attached as DbSets
        /// from this context, so they must be read before the context is disposed at method exit.
        /// </summary>
        static async Task<DayDetailContainer> GetFullDayDetail(int calendarId, int requestorId)
        {
            using TDSContext db = new();

            // The filter on Id leaves at most one row in normal data. Each navigation is checked
            // for null, so a day with no timeframe, yard duty session, roll classes or rooms gets
            // empty arrays, an empty teacher list and a StudentCount of 0 instead of null members.
            DayDetailContainer data = await (from a in db.Calendar
                                             where a.Id == calendarId
                                             select new DayDetailContainer()
                                             {
                                                 // GetDayCode takes calendarId and the row's
                                                 // Day.Date. EF Core evaluates such a method call on
                                                 // the client in the final projection, after the row
                                                 // has been fetched. StudentCount falls back to 0
                                                 // without roll classes, while ClassStudents falls
                                                 // back to null in that same case, so consumers must
                                                 // handle the two differently.
                                                 CalendarId = a.Id,
                                                 Day = a.Day,
                                                 DayCode = TDArchiveData.GetDayCode(calendarId, a.Day.Date, requestorId),
                                                 Timeframes = a.Timeframe == null ? new TimeframeArchive[0] : a.Timeframe.Timeframes.ToArray(),
                                                 Teachers = a.YardDutySession == null ? new List<TeacherDetail>() { } : 
                                                    a.YardDutySession.Teachers.Select(t => t).ToList(),
                                                 StudentCount = a.RollClasses == null ? 0 : a.RollClasses.Students.Count(),
                                                 RollClasses = a.RollClasses == null ? new TDS_RollClassesArchive[0] : a.RollClasses.RollClasses.ToArray(),
                                                 Rooms = a.Rooms == null ? new TDS_RoomsArchive[0] : a.Rooms.Rooms.ToArray(),
                                                 TeacherAbsenceReasons = db.TeacherAbsenceReason,
                                                 CancelReasons = db.CancellationReason,
                                                 RoomAvailbilityReasons = db.RoomAvailabilityReason,
                                                 ClassStudents = a.RollClasses == null ? null : a.RollClasses.Students
                                             }).FirstOrDefaultAsync();

            // This is the projected container as fetched, or the default null when no calendar row
            // matched.
            return data;
        }

        /// <summary>
        /// Reads archived activity header rows for one calendar (parameter calenderID) and one
        /// archive. Each row is mapped to a CalendarActivity, and the array is returned as JSON. A
        /// successful query with no rows gives "[]", and any exception gives an empty string.
        /// </summary>
        public static async Task<string> GetCalendarActivityDayDetailJson(int calenderID, int archiveId)
        {
            // The builder is written only after serialization succeeds, which is what lets the
            // catch block below return an empty string.
            StringBuilder str = new();

            using (TDSContext db = new())
            {
                CalendarActivity[] data1;

                string JSONString = "";
                try
                {
                    // ToArrayAsync runs the query at once, inside the try. Id is copied from
                    // CalendarId, so when several header rows match they all share the same Id.
                    // School is built only when the header has a school name. Whenever it is
                    // built, a PreviousSchool object is always nested inside it, even if the
                    // previous name and Id are null.
                    data1 = await (from rl in db.Archive_CalendarActivityHeader
                                   
                                   where rl.CalendarId == calenderID && rl.ArchiveId == archiveId
                                   select new CalendarActivity
                                   {
                                       // The date and its year, month and day parts are copied as
                                       // separate members from the header row; none of them is
                                       // derived from another here.
                                       Id = rl.CalendarId,
                                       CalendarDate = (DateTime?)rl.CalendarDate,
                                       CalendarYear = (int?)rl.CalendarYear,
                                       CalendarMonth = (int?)rl.CalendarMonth,
                                       CalendarDay = (int?)rl.CalendarDay,
                                       School = rl.School == null ? null : new School()
                                       {
                                           Id = rl.SchoolId,
                                           Name = rl.School,
                                           PreviousSchool = new School()
                                           {
                                               Id = rl.PreviousSchoolId,
                                               Name = rl.PreviousSchool
                                           }
                                       }
                                       

                                   }).ToArrayAsync();

                    // Formatting.None gives single-line output. NullValueHandling.Ignore removes
                    // null members, so a header without a school has no School key at all, and an
                    // empty PreviousSchool keeps only the non-null members it has.
                    JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                            });
                    // The builder is empty before this append, so it now holds exactly the
                    // serialized array.
                    str.Append(JSONString);

                }
                catch (Exception)
                {
                    // On failure the builder is still empty, so callers receive an empty string
                    // here, whereas a successful query with no rows yields "[]" from
                    // serialization.
                    return str.ToString();
                }


            }

            // SerializeObject of an array always produces at least "[]", so this fallback only
            // applies when nothing was appended.
            if (str.ToString() != "")
            {
                return str.ToString();
            }
            else
            {
                return "[]";
            }

        }

        /// <summary>
        /// Fetches the single Archive_Days row for a calendar and archive, and returns the whole
        /// entity as JSON. SingleOrDefaultAsync throws when two or more rows match. That exception
        /// is caught below, so duplicates produce an empty string.
        /// </summary>
        public static async Task<string> GetArchivedDaysJson(int calendarId, int archiveId)
        {
            StringBuilder str = new();

            using (TDSContext db = new())
            {
                // The variable holds either the one matching entity or null after the query; it is
                // never assigned anywhere else.
                Archive_Day data1;

                string JSONString = "";
                try
                {
                    // Selecting rl returns the full Archive_Day entity, so every member the
                    // serializer can read appears in the JSON, minus nulls.
                    data1 = await (from rl in db.Archive_Days

                                   where rl.CalendarId == calendarId && rl.ArchiveId == archiveId
                                   select rl).SingleOrDefaultAsync();

                    // When no day matches, data1 is null and serializes to the text "null", which
                    // is returned as is rather than "[]".
                    JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                            });
                    // The builder is still empty at this point, so it ends up holding exactly one
                    // serialized value: an object or the text "null".
                    str.Append(JSONString);

                }
                catch (Exception)
                {
                    // Reached for query or serialization failures, including the duplicate-row
                    // case. The builder is still empty then, so the caller gets an empty string.
                    return str.ToString();
                }


            }

            // Because "null" is not empty, this test keeps that text, and the "[]" branch runs
            // only if nothing was appended.
            if (str.ToString() != "")
            {
                return str.ToString();
            }
            else
            {
                return "[]";
            }
        }

        /// <summary>
        /// Builds one CalendarActivity for every calendar row whose day falls on the given date,
        /// and returns the list as JSON. calendarId and requestorId do not filter the rows; they
        /// are only handed to the CalendarActivity constructor. So with two calendar rows on one
        /// date, both are returned, and both carry the same calendarId.
        /// </summary>
        public static async Task<string> GetCalendarActivityDayDetailJson(int calendarId, DateTime date, int archiveId, int requestorId)
        {
            StringBuilder str = new();

            using (TDSContext db = new())
            {
                // The query is deferred and is executed inside SerializeObject while db is still
                // open; moving serialization outside the using block would run it against a
                // disposed context.
                var data1 = from a in db.Calendar
                            where a.Day.Date == date
                            select new CalendarActivity(calendarId, date, requestorId)
                            {
                                // The members are shaped the same way as in GetFullDayDetail.
                                // Because the three reason DbSets are serialized as arrays, each
                                // reason table is read in full and written once per returned
                                // activity.
                                SchoolYear = a.SchoolYear,
                                DayType = a.DayType,
                                Day = a.Day,
                                Timeframes = a.Timeframe == null ? new TimeframeArchive[0] : a.Timeframe.Timeframes.ToArray(),
                                Teachers = a.YardDutySession == null ? new List<TeacherDetail>() { } :
                                    a.YardDutySession.Teachers.Select(t => t).ToList(),
                                StudentCount = a.RollClasses == null ? 0 : a.RollClasses.Students.Count(),
                                RollClasses = a.RollClasses == null ? new TDS_RollClassesArchive[0] : a.RollClasses.RollClasses.ToArray(),
                                Rooms = a.Rooms == null ? new TDS_RoomsArchive[0] : a.Rooms.Rooms.ToArray(),
                                TeacherAbsenceReasons = db.TeacherAbsenceReason,
                                CancelReasons = db.CancellationReason,
                                RoomAvailbilityReasons = db.RoomAvailabilityReason,
                                ClassStudents = a.RollClasses == null ? null : a.RollClasses.Students,
                            };


                // It stays empty unless serialization completes; it is never read after a failure.
                string JSONString = "";
                // The try also covers the query itself, because the query only runs when
                // SerializeObject enumerates data1.
                try
                {


                    // Any exception thrown while the query runs during serialization is caught
                    // below and yields an empty string, not "[]".
                    JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                            });
                    // The builder is still empty at this point, so it ends up holding exactly the
                    // serialized array.
                    str.Append(JSONString);

                }
                catch (Exception)
                {
                    // The builder is still empty here, because the append happens only after
                    // SerializeObject returns, so the result is an empty string.
                    return str.ToString();
                }


            }

            // Serializing the queryable writes "[]" when no day matches the date, so the text is
            // non-empty after any successful run.
            if (str.ToString() != "")
            {
                return str.ToString();
            }
            else
            {
                return "[]";
            }

        }


        /// <summary>
        /// Pairs a student with a sort position.
        /// </summary>
        public class ClassStudentModel
        {
            public Student Student { get; set; }
            public int Order { get; set; }
        }



        /// <summary>
        /// Returns the roll class and its students for one calendar day, roll class and archive, as
        /// JSON shaped as an array of objects, each with a RollClasses list. Live RollClasses and
        /// Attendance data are used when any matching calendar row has at least one live roll
        /// class. Otherwise the same shape is built from Archive_RollClasses and
        /// Archive_Attendance. The live query is deferred, so it runs once for the Any test and
        /// again inside SerializeObject.
        /// </summary>
        public static async Task<string> GetCalendarActivityRollClassDetailJson(int calendarId, DateTime date, int rollClassId, int archiveId)
        {
            // Prepare a string builder to store the JSON string
            var str = new System.Text.StringBuilder();

            // Make a connection to the database
            using TDSContext db = new();
            // Make a record set from the database
            var data1 = from a in db.Calendar
                        where a.Day.Date == date && a.Id == calendarId
                        select new
                        {
                            // Live roll classes for the date, archive and roll class are returned here.
                            RollClasses = (from rl in db.RollClasses
                                           where rl.CalendarId == calendarId && rl.CalendarDate == date && rl.ID == rollClassId && rl.ArchiveId == archiveId && (rl.IsRemoved == null || rl.IsRemoved != 1)
                                           select new TDS_RollClassesArchive(calendarId, date, archiveId)
                                           {
                                               // Attendance rows are grouped on the student's
                                               // identity and contact fields, so a student with
                                               // several attendance rows for the roll class becomes
                                               // one Student. The students are ordered by last
                                               // name, then first name.
                                               Id = rl.ID,
                                               Description = rl.Description,
                                               SkFyid = rl.SkFyid,
                                               Periods = rl.Periods,
                                               Students = (from tr in db.Attendance
                                                           where tr.RcdaId == rl.ID && tr.CalendarId == calendarId && tr.CalendarDate == date && tr.RollClassTeacherName != null && (tr.IsRemoved == null || tr.IsRemoved != 1)
                                                           group tr.Student by new
                                                           {
                                                               // Any key field that differs between two rows of the
                                                               // same student, such as a changed mobile number or
                                                               // year level, splits that student into two Student
                                                               // entries.
                                                               ID = tr.StudentId,
                                                               DSID = tr.StudentDsid,
                                                               SchoolCode = tr.SchoolCode,
                                                               FirstName = tr.FirstName,
                                                               MiddleName = tr.MiddleName,
                                                               LastName = tr.LastName,
                                                               Email = tr.Email,
                                                               Age = tr.Age,
                                                               Mobile = tr.Mobile,
                                                               FamilyCountryOfBirth = tr.FamilyCountryOfBirth,
                                                               YearLevel = tr.YearLevel,
                                                               HomeGroup = tr.HomeGroup
                                                           } into g
                                                           orderby g.Key.LastName, g.Key.FirstName
                                                           select new Student
                                                           {
                                                               // Every Student member comes from the group key; the
                                                               // grouped elements themselves are never read, so
                                                               // group tr.Student only decides what the group
                                                               // holds.
                                                               Id = g.Key.ID,
                                                               DSID = g.Key.DSID,
                                                               SchoolCode = g.Key.SchoolCode,
                                                               FirstName = g.Key.FirstName,
                                                               MiddleName = g.Key.MiddleName,
                                                               LastName = g.Key.LastName,
                                                               Email = g.Key.Email,
                                                               Age = g.Key.Age,
                                                               Mobile = g.Key.Mobile,
                                                               FamilyCountryOfBirth = g.Key.FamilyCountryOfBirth,
                                                               YearLevel = g.Key.YearLevel,
                                                               HomeGroup = g.Key.HomeGroup,
                                                           }).ToList(),
                                           }).ToList(),
                        };

            // Attempt to build the JSON string
            try
            {
                
                // Check to see if there are records in the record set
                if (data1.AsEnumerable().Any(d => d.RollClasses.Count > 0))
                {
                    
                    // Convert records into json
                    string JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                            });

                    // Add json string to string builder
                    str.Append(JSONString);
                }
                else
                {

                    // This context is created without a using block, so it is not disposed when
                    // the method returns.
                    TDSContext dbNew = new();

                    // Reached when no calendar row matches, or when every matching row has an
                    // empty live RollClasses list. Here the attendance filter also requires
                    // tr.ArchiveId to equal archiveId, a condition the live Attendance filter
                    // above does not apply.
                    var data2 = await (from a in dbNew.Calendar
                                       where a.Day.Date == date && a.Id == calendarId
                                       select new
                                       {
                                           // Archived roll classes also carry TeacherName and
                                           // TeacherId, which the live branch leaves unset. With
                                           // NullValueHandling.Ignore, those keys appear only in
                                           // archive results that have values.
                                           RollClasses = (from rl in dbNew.Archive_RollClasses
                                                          where rl.CalendarId == calendarId && rl.CalendarDate == date && rl.ID == rollClassId && rl.ArchiveId == archiveId && (rl.IsRemoved == null || rl.IsRemoved != 1)
                                                          select new TDS_RollClassesArchive(calendarId, date, archiveId)
                                                          {
                                                              // The roll class's own fields are copied directly
                                                              // from the archive row; the student list is built
                                                              // from Archive_Attendance just below.
                                                              Id = rl.ID,
                                                              Description = rl.Description,
                                                              SkFyid = rl.SkFyid,
                                                              Periods = rl.Periods,
                                                              TeacherName = rl.TeacherName,
                                                              TeacherId = rl.TeacherId,
                                                              Students = (from tr in dbNew.Archive_Attendance
                                                                          where tr.RcdaId == rl.ID && tr.CalendarId == calendarId && tr.CalendarDate == date && tr.RollClassTeacherName != null && (tr.IsRemoved == null || tr.IsRemoved != 1) && tr.ArchiveId == archiveId
                                                                          group tr by new
                                                                          {
                                                                              // The key holds the same twelve fields as the live
                                                                              // branch in a different order. Field order does not
                                                                              // change which rows group together.
                                                                              ID = tr.StudentId,
                                                                              DSID = tr.StudentDsid,
                                                                              Email = tr.Email,
                                                                              SchoolCode = tr.SchoolCode,
                                                                              FirstName = tr.FirstName,
                                                                              MiddleName = tr.MiddleName,
                                                                              LastName = tr.LastName,
                                                                              Age = tr.Age,
                                                                              Mobile = tr.Mobile,
                                                                              FamilyCountryOfBirth = tr.FamilyCountryOfBirth,
                                                                              YearLevel = tr.YearLevel,
                                                                              HomeGroup = tr.HomeGroup
                                                                          } into g
                                                                          orderby g.Key.LastName, g.Key.FirstName
                                                                          select new Student
                                                                          {
                                                                              // As in the live branch, each Student is built only
                                                                              // from the group key, so the two branches emit the
                                                                              // same student members.
                                                                              Id = g.Key.ID,
                                                                              DSID = g.Key.DSID,
                                                                              Email = g.Key.Email,
                                                                              SchoolCode = g.Key.SchoolCode,
                                                                              FirstName = g.Key.FirstName,
                                                                              MiddleName = g.Key.MiddleName,
                                                                              LastName = g.Key.LastName,
                                                                              Age = g.Key.Age,
                                                                              Mobile = g.Key.Mobile,
                                                                              FamilyCountryOfBirth = g.Key.FamilyCountryOfBirth,
                                                                              YearLevel = g.Key.YearLevel,
                                                                              HomeGroup = g.Key.HomeGroup,
                                                                          }).ToList(),
                                                          }).ToListAsync(),
                                       }).ToArrayAsync();


                    // Convert records into json
                    string JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data2, Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                            });

                    // Add json string to string builder
                    str.Append(JSONString);
                }
            }
            catch (Exception)
            {
                // An exception in either branch lands here, including one from the deferred live
                // query while Any or SerializeObject runs it. Nothing has been appended by then,
                // so the caller gets an empty string.
                return str.ToString();
            }




            // Both branches serialize an array, so after a successful run the builder is never
            // empty here.
            if (str.ToString() != "")
            {
                return str.ToString();
            }
            else
            {
                return "[]";
            }
        }

        /// <summary>
        /// Returns the students of one roll class on one date as a flat JSON array sorted by last
        /// name, then first name. Live Attendance rows are used when any exist. Otherwise
        /// Archive_Attendance rows filtered by archiveId are used. Both queries also require a
        /// non-null RoomName, which the roll class detail method does not.
        /// </summary>
        public static async Task<string> GetCalendarActivityRollClassStudentListJson(int calendarId, DateTime date, int rollClassId, int archiveId)
        {
            var str = new StringBuilder();

            using (TDSContext db = new())
            {
                // ToListAsync runs this query at once, before the try block. A database failure
                // here therefore propagates to the caller, while a failure in the archive query
                // below returns an empty string.
                var data2 = await (from tr in db.Attendance
                                   where tr.RcdaId == rollClassId && tr.CalendarId == calendarId && tr.CalendarDate == date && tr.RollClassTeacherName != null && tr.RoomName != null && (tr.IsRemoved == null || tr.IsRemoved != 1)
                                   group tr.Student by new
                                   {
                                       // The key includes TeacherId and FirstAidTypes. A student
                                       // whose rows name two different teachers therefore appears
                                       // twice, once per TeacherId, each time with that value in
                                       // OtherTeacher.
                                       ID = tr.StudentId,
                                       DSID = tr.StudentDsid,
                                       Email = tr.Email,
                                       SchoolCode = tr.SchoolCode,
                                       FirstName = tr.FirstName,
                                       MiddleName = tr.MiddleName,
                                       LastName = tr.LastName,
                                       Age = tr.Age,
                                       Mobile = tr.Mobile,
                                       CountryOfBirth = tr.CountryOfBirth,
                                       YearLevel = tr.YearLevel,
                                       HomeGroup = tr.HomeGroup,
                                       TeacherId = tr.TeacherId,
                                       FirstAidTypes = tr.FirstAidTypes

                                   } into g
                                   orderby g.Key.LastName, g.Key.FirstName
                                   select new Student
                                   {
                                       // OtherTeacher is filled from the attendance row's
                                       // TeacherId carried in the key; every other member is
                                       // copied field for field from the key.
                                       Id = g.Key.ID,
                                       Email = g.Key.Email,
                                       DSID = g.Key.DSID,
                                       SchoolCode = g.Key.SchoolCode,
                                       FirstName = g.Key.FirstName,
                                       MiddleName = g.Key.MiddleName,
                                       LastName = g.Key.LastName,
                                       Age = g.Key.Age,
                                       Mobile = g.Key.Mobile,
                                       CountryOfBirth = g.Key.CountryOfBirth,
                                       YearLevel = g.Key.YearLevel,
                                       HomeGroup = g.Key.HomeGroup,
                                       OtherTeacher = g.Key.TeacherId,
                                       FirstAidTypes = g.Key.FirstAidTypes
                                   }).ToListAsync();

                try
                {
                    // A LINQ ToListAsync result is a list, empty when no attendance rows match, so
                    // the archive branch below runs when the list is empty.
                    if (data2.Count > 0)
                    {
                        // Only a non-empty live list is serialized here, so an empty live result
                        // never reaches the output directly.
                        string JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data2, Newtonsoft.Json.Formatting.None,
                                new Newtonsoft.Json.JsonSerializerSettings
                                {
                                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                                });

                        str.Append(JSONString);
                    }
                    else
                    {

                        // This context is created without a using block, so it is not disposed
                        // when the method returns.
                        TDSContext dbNew = new();

                        // This filter matches the live query, plus the ArchiveId condition. It
                        // groups whole archive rows rather than tr.Student, but only key fields
                        // are read, so the output shape is the same.
                        var data1 = await (from tr in dbNew.Archive_Attendance
                                           where tr.RcdaId == rollClassId && tr.CalendarId == calendarId && tr.CalendarDate == date && tr.RollClassTeacherName != null && tr.RoomName != null && tr.ArchiveId == archiveId && (tr.IsRemoved == null || tr.IsRemoved != 1)
                                           group tr by new
                                           {
                                               // The key holds the same fields as the live query,
                                               // so the same duplicate rule applies: one Student
                                               // per distinct combination of these values.
                                               ID = tr.StudentId,
                                               DSID = tr.StudentDsid,
                                               Email = tr.Email,
                                               SchoolCode = tr.SchoolCode,
                                               FirstName = tr.FirstName,
                                               MiddleName = tr.MiddleName,
                                               LastName = tr.LastName,
                                               Age = tr.Age,
                                               Mobile = tr.Mobile,
                                               CountryOfBirth = tr.CountryOfBirth,
                                               YearLevel = tr.YearLevel,
                                               HomeGroup = tr.HomeGroup,
                                               TeacherId = tr.TeacherId,
                                               FirstAidTypes = tr.FirstAidTypes

                                           } into g
                                           orderby g.Key.LastName, g.Key.FirstName
                                           select new Student
                                           {
                                               // Built the same way as the live branch, so callers
                                               // cannot tell from the output shape which source was
                                               // used.
                                               Id = g.Key.ID,
                                               Email = g.Key.Email,
                                               DSID = g.Key.DSID,
                                               SchoolCode = g.Key.SchoolCode,
                                               FirstName = g.Key.FirstName,
                                               MiddleName = g.Key.MiddleName,
                                               LastName = g.Key.LastName,
                                               Age = g.Key.Age,
                                               Mobile = g.Key.Mobile,
                                               CountryOfBirth = g.Key.CountryOfBirth,
                                               YearLevel = g.Key.YearLevel,
                                               HomeGroup = g.Key.HomeGroup,
                                               OtherTeacher = g.Key.TeacherId,
                                               FirstAidTypes = g.Key.FirstAidTypes
                                           }).ToArrayAsync();

                        // An empty archive result serializes as "[]", so a roll class with no
                        // students in either source returns "[]" rather than an empty string.
                        string JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                                new Newtonsoft.Json.JsonSerializerSettings
                                {
                                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                                });

                        // Builds the builder's only content in the archive branch; it is written
                        // once, after serialization succeeds.
                        str.Append(JSONString);
                    }

                }
                catch (Exception)
                {
                    // The builder is empty at this point, so the caller receives an empty string
                    // for any failure in the archive branch.
                    return str.ToString();
                }


            }



            // Both branches serialize a collection, so this test fails only if neither branch
            // appended anything.
            if (str.ToString() != "")
            {
                return str.ToString();
            }
            else
            {
                return "[]";
            }
        }

        /// <summary>
        /// Builds one StudentActivity, tagged with ARCHIVEID through its constructor, for each
        /// teacher in the first timeframe of the given roll class activity. Teachers whose Students
        /// list is empty are left out. With three teachers holding 2, 0 and 5 students, two
        /// StudentActivity entries are returned.
        /// </summary>
        private static async Task<StudentActivity[]> GetStudentData(
            TDS_RollClassesArchive[] activity, int ARCHIVEID)
        {
            // The initial null is always replaced by the awaited result below, or the method
            // throws before returning.
            StudentActivity[] studentActivity = null;

            // Only the first timeframe after sorting by sort key is used; an empty timeframe list
            // throws an index exception.
            studentActivity = await (from tr in activity.GetTimeframesOrderBySortKey()[0].Teachers
                                     where tr.Students.Count > 0
                                     select new StudentActivity(ARCHIVEID)
                                     {
                                         // The teacher's attendance fields are copied as they are.
                                         // Students becomes a new list holding the same Student
                                         // objects, so adding to or removing from it leaves the
                                         // teacher's own list unchanged.
                                         TeacherId = tr.TEACHERID,
                                         TeacherEmail = tr.Email,
                                         AttendanceCode = tr.AttendanceCode,
                                         AttendanceMinsLate = tr.AttendanceMinsLate,
                                         IsAbsent = tr.IsAbsent,
                                         TeacherName = tr.Name,
                                         Students = tr.Students.Select(tra => tra).ToList()

                                     }).ToArrayAsync();

            // This is the array produced by the query above; a first timeframe whose teachers all
            // have no students gives an empty array.
            return studentActivity;
        }

        /// <summary>
        /// Returns, for each calendar row on the date, that date's timeframes sorted by SortKey and
        /// then Name, as JSON. calendarId and archiveId are not used as filters; they only go to
        /// the TDS_PeriodsArchive constructor. The method never awaits, so it runs to completion
        /// before returning a finished Task.
        /// </summary>
        public static async Task<string> GetDailyTimeframe(int calendarId, DateTime date, int archiveId)
        {
            using TDSContext db = new();

            // The query is deferred. The using declaration disposes db only after the return
            // expression has run, so SerializeObject executes the query while the context is still
            // open.
            var data1 = from a in db.Calendar
                        where a.Day.Date == date
                        select new
                        {
                            // Timeframes are matched by date only, so the same list is repeated
                            // for each calendar row on that date.
                            Timeframes = (from t in db.Timeframe
                                          where t.Day.Date == date
                                          select new TDS_PeriodsArchive(calendarId, date, archiveId)
                                          {
                                              // Each timeframe is copied field by field, including
                                              // IsRemoved. Removed timeframes are therefore not
                                              // filtered out; they are returned with their flag.
                                              Id = t.Id,
                                              SortKey = t.SortKey,
                                              IsBookable = t.IsBookable,
                                              Name = t.Name,
                                              StartTime = t.StartTime,
                                              EndTime = t.EndTime,
                                              IsRemoved = t.IsRemoved
                                          }).OrderBy(o => o.SortKey).ThenBy(o => o.Name).Distinct()
                        };

            // There is no try block, so query or serialization errors reach the caller. When no
            // calendar row falls on the date, the result is "[]".
            return Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                    new Newtonsoft.Json.JsonSerializerSettings
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    });
        }

        /// <summary>
        /// Returns timeframes whose CategoryId is null or equals Timeframe.Categories.Other and
        /// whose Id is 0, as JSON. A null date goes to each TDS_PeriodsArchive constructor because
        /// these rows are not tied to a day.
        /// </summary>
        public static async Task<string> GetOtherTimeframes(int calendarId, int archiveId)
        {
            using TDSContext db = new();

            // Take(1) limits the outer query to one calendar row, so the timeframe list appears at
            // most once. An empty Calendar table yields "[]" even when matching timeframes exist.
            var data1 = from a in db.Calendar.Take(1)
                        select new
                        {
                            // The inner query does not refer to the outer calendar row a, so the
                            // single outer row only decides whether the list is produced at all.
                            Timeframes = (from t in db.Timeframe
                                          where (t.CategoryId == null || t.CategoryId == (int)Timeframe.Categories.Other) && t.Id == 0
                                          select new TDS_PeriodsArchive(calendarId, null, archiveId)
                                          {
                                              // Only scalar columns are copied, and IsRemoved is
                                              // kept, so removed rows stay in the list with their
                                              // flag set.
                                              Id = t.Id,
                                              SortKey = t.SortKey,
                                              IsBookable = t.IsBookable,
                                              Name = t.Name,
                                              StartTime = t.StartTime,
                                              EndTime = t.EndTime,
                                              IsRemoved = t.IsRemoved

                                          }).OrderBy(o => o.SortKey).ThenBy(o => o.Name).Distinct()
                        };

            // As in GetDailyTimeframe, serialization runs the deferred query before the using
            // declaration disposes db, and exceptions are not caught.
            return Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                    new Newtonsoft.Json.JsonSerializerSettings
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    });
        }

        /// <summary>
        /// Returns, for one calendar day and timeframe, the yard duty teachers, the teachers with
        /// timeframe responsibilities, and the roll classes with their students, as a JSON array of
        /// objects. The whole query is deferred and runs during SerializeObject inside the using
        /// block. Several nested objects receive db itself, so they are usable only while that
        /// block is open. There is no try block, so failures propagate to the caller.
        /// </summary>
        public static async Task<string> GetCalendarActivityTimeframeDetailJson(int calendarId, DateTime date, int timeframeId, int archiveId)
        {
            string str = "";

            using (TDSContext db = new())
            {
                // At most one calendar row matches, because both the date and the Id are fixed, so
                // the array holds zero or one object.
                var data1 = from a in db.Calendar
                            where a.Day.Date == date && a.Id == calendarId
                            select new
                            {
                                // Yard duty rows for the timeframe are grouped on every listed
                                // field. Each distinct combination becomes one TeacherDetail, so a
                                // teacher whose rows differ in, for example, RoomId or Comment
                                // appears once per variant.
                                YardDuty = (from ys in db.YardDutyActivity
                                            where ys.CalendarId == calendarId && ys.TimeframeId == timeframeId && ys.CalendarDate == date && ys.ArchiveId == archiveId && (ys.IsRemoved == null || ys.IsRemoved != 1)
                                            group ys.Teacher by new
                                            {
                                                // TimeAndAttendanceCode and AttendanceCode both read
                                                // ys.TimeAndAttendanceCode. The duplicate key field
                                                // does not change grouping, and it lets the value go
                                                // to both TimeTableCode and AttendanceCode.
                                                TimeframeId = ys.TimeframeId,
                                                TeacherId = ys.TeacherId,
                                                TimeAndAttendanceCode = ys.TimeAndAttendanceCode,
                                                AttendanceCode = ys.TimeAndAttendanceCode,
                                                AttendanceMinsLate = ys.TimeAndAttendanceMinutesLate,
                                                Name = ys.TeacherName,
                                                Email = ys.TeacherEmail,
                                                IsAbsent = ys.TimeAndAttendanceCode == 3,
                                                RoomId = ys.RoomId,
                                                RoomName = ys.RoomName,
                                                RoomDescription = ys.Description,
                                                LocationId = ys.LocationId,
                                                LocationName = ys.LocationName,
                                                CancelReasonId = ys.CancelReasonId,
                                                ActivityCancelReasonId = ys.ActivityCancelReasonId,
                                                AvailabilityReasonId = ys.AvailabilityReasonId,
                                                Comment = ys.Comment,
                                                ActivityDay = ys.ActivityDay,
                                                MaleSupervisor = ys.MaleSupervisorId,
                                                FemaleSupervisor = ys.FemaleSupervisorId,
                                                IsRemoved = ys.IsRemoved
                                            } into g
                                            select new TeacherDetail(calendarId, date, archiveId)
                                            {
                                                // Status holds the number of rows in the group.
                                                // Three yard duty rows that agree on every key field
                                                // give one TeacherDetail with Status 3. Room is null
                                                // when RoomId is null; otherwise Location is always
                                                // created inside it. ActivityDay is null when its id
                                                // is 0; otherwise it is constructed with db, and
                                                // every teacher gets the non-removed room
                                                // availability reasons.
                                                TEACHERID = g.Key.TeacherId,
                                                TimeTableCode = g.Key.TimeAndAttendanceCode,
                                                AttendanceCode = (int?)g.Key.AttendanceCode,
                                                AttendanceMinsLate = (int?)g.Key.AttendanceMinsLate,
                                                Name = g.Key.Name,
                                                Email = g.Key.Email,
                                                IsAbsent = g.Key.IsAbsent,
                                                MaleSupervisorID = g.Key.MaleSupervisor,
                                                FemaleSupervisorID = g.Key.FemaleSupervisor,
                                                Status = g.Count(),
                                                Room = g.Key.RoomId == null ? null : new Room(date, calendarId, archiveId)
                                                {
                                                    Id = (int?)g.Key.RoomId,
                                                    Name = g.Key.RoomName,
                                                    Description = g.Key.RoomDescription,
                                                    Location = g.Key.RoomId == null ? null : new Location()
                                                    {
                                                        Id = (int?)g.Key.LocationId,
                                                        Name = g.Key.LocationName,
                                                    }
                                                },
                                                CancelReasonID = g.Key.CancelReasonId,
                                                ActivityCancelReasonID = g.Key.ActivityCancelReasonId,
                                                AvailabilityReasonID = g.Key.AvailabilityReasonId,
                                                Comment = g.Key.Comment,
                                                ActivityDay = g.Key.ActivityDay == 0 ? null : new CalendarActivityDay(db, date, archiveId, calendarId)
                                                {
                                                    Id = g.Key.ActivityDay,
                                                },
                                                IsRemoved = g.Key.IsRemoved,
                                                RoomAvailabilityReasons = db.RoomAvailabilityReason.Where(arc => arc.IsRemoved == null || arc.IsRemoved != 1 )
                                            }).ToList(),
                                WhiteList = (from tr in db.TimeframeResponsibility
                                             where tr.CalendarId == calendarId && tr.CalendarDate == date && tr.ArchiveId == archiveId && (tr.IsRemoved == null || tr.IsRemoved != 1)
                                             group tr by new
                                             {
                                                 // Responsibility rows are grouped per TeacherId and
                                                 // OtherTeacher. They are filtered by calendar, date
                                                 // and archive but not by timeframeId, so each
                                                 // teacher's Timeframes list holds one entry for
                                                 // every distinct TimeframeId that teacher has on the
                                                 // date.
                                                 TeacherId = tr.TeacherId,
                                                 TeacherType = tr.OtherTeacher
                                             } into g
                                             select new TeacherDetail
                                             {
                                                 // Each TimeframeArchive is created with db and only
                                                 // its Id set. Anything it loads through that context
                                                 // must therefore happen during serialization, before
                                                 // the using block ends.
                                                 TEACHERID = g.Key.TeacherId,
                                                 TeacherType = g.Key.TeacherType,
                                                 Timeframes = g.GroupBy(t => t.TimeframeId).Select(r => new TimeframeArchive(db, calendarId, date, archiveId)
                                                 {
                                                     Id = r.Key,
                                                 }).ToList()
                                             }).ToList(),
                                RollClasses = (from rl in db.RollClassTimeframe
                                               where rl.TimeframeId == timeframeId && rl.CalendarId == calendarId && rl.CalendarDate == date && rl.ArchiveId == archiveId && (rl.IsRemoved == null || rl.IsRemoved != 1)
                                               group rl.RollClass by new
                                               {
                                                   // Roll classes linked to the timeframe are grouped
                                                   // on their own fields, which collapses repeated link
                                                   // rows into one roll class. A null
                                                   // CancellationReasonId is replaced by 0 in the key,
                                                   // so null and 0 group together and serialize as 0.
                                                   ID = rl.RollClass.ID,
                                                   Description = rl.RollClass.Description,
                                                   SkFyid = rl.RollClass.SkFyid,
                                                   Periods = rl.RollClass.Periods,
                                                   Room = rl.RollClass.Room,
                                                   Building = rl.RollClass.Building,
                                                   CancellationReasonId = rl.RollClass.CancellationReasonId == null ? 0 : rl.RollClass.CancellationReasonId,
                                               } into rc
                                               orderby rc.Key.ID
                                               select new RollClassesArchive(calendarId, date, archiveId)
                                               {
                                                   // AwayThan10Min comes from the first RoomRoute row
                                                   // whose origin is the Room and whose destination is
                                                   // the Building. If no route exists, or either field
                                                   // is null, the default is false. For example, with
                                                   // Room set and Building null, the route table is not
                                                   // consulted and the value is false.
                                                   Id = rc.Key.ID,
                                                   Description = rc.Key.Description,
                                                   SkFyid = rc.Key.SkFyid,
                                                   Periods = rc.Key.Periods,
                                                   AwayThan10Min = rc.Key.Room != null && rc.Key.Building != null ?
                                                   (from c in db.RoomRoute where c.OriginId == rc.Key.Room && c.DestinationId == rc.Key.Building select c.AwayThan10Min).FirstOrDefault() : false,
                                                   CancellationReasonId = rc.Key.CancellationReasonId,
                                                   Students = (from tr in db.Attendance
                                                               where tr.RcdaId == rc.Key.ID && tr.TimeframeId == timeframeId && tr.CalendarId == calendarId && tr.CalendarDate == date && tr.RollClassTeacherName != null
                                                               group tr.Student by new
                                                               {

                                                                   // Students are matched on roll class, timeframe,
                                                                   // calendar and date. This query has no IsRemoved or
                                                                   // ArchiveId condition, unlike the other attendance
                                                                   // queries in this file. The key holds the per-row
                                                                   // attendance state, so one student appears once per
                                                                   // distinct state.
                                                                   ID = tr.StudentId,
                                                                   DSID = tr.StudentDsid,
                                                                   TimeframeId = tr.TimeframeId,
                                                                   EmailText = tr.Email,
                                                                   SchoolCode = tr.SchoolCode,
                                                                   AttendanceCode = tr.AttendanceCode,
                                                                   AttendanceMinsLate = tr.AttendanceMinsLate,
                                                                   AwayThan10Min = tr.AwayThan10Min,
                                                                   IsAbsent = tr.IsAbsent,
                                                                   IsChangedRoom = tr.IsChangedRoom,
                                                                   FirstName = tr.FirstName,
                                                                   MiddleName = tr.MiddleName,
                                                                   LastName = tr.LastName,
                                                                   Dob = tr.Dob,
                                                                   Mobile = tr.Mobile,
                                                                   CountryOfBirth = tr.CountryOfBirth,
                                                                   YearLevel = tr.YearLevel,
                                                                   HomeGroup = tr.HomeGroup,
                                                                   TeacherId = tr.TeacherId,
                                                                   FirstAidTypes = tr.FirstAidTypes,
                                                                   HomeRoom = tr.HomeRoom,
                                                                   HomeRoomTeacher = tr.HomeRoomTeacher,
                                                                   HomeRoomTeacherEmail = tr.HomeRoomTeacherEmail,

                                                               } into g
                                                               orderby g.Key.LastName, g.Key.FirstName
                                                               select new Student
                                                               {
                                                                   // Each Student carries a TimeframeArchive built with
                                                                   // only the timeframe Id, and its remaining members
                                                                   // come from the key. EmailText is renamed back to
                                                                   // Email here.
                                                                   Id = g.Key.ID,
                                                                   DSID = g.Key.DSID,
                                                                   Timeframe = new TimeframeArchive(calendarId, date, archiveId)
                                                                   {
                                                                       Id = g.Key.TimeframeId
                                                                   },
                                                                   Email = g.Key.EmailText,
                                                                   SchoolCode = g.Key.SchoolCode,
                                                                   AttendanceCode = g.Key.AttendanceCode,
                                                                   AttendanceMinsLate = g.Key.AttendanceMinsLate,
                                                                   AwayThan10Min = g.Key.AwayThan10Min,
                                                                   IsChangedRoom = g.Key.IsChangedRoom,
                                                                   IsAbsent = g.Key.IsAbsent,
                                                                   FirstName = g.Key.FirstName,
                                                                   MiddleName = g.Key.MiddleName,
                                                                   LastName = g.Key.LastName,
                                                                   Dob = g.Key.Dob,
                                                                   Mobile = g.Key.Mobile,
                                                                   CountryOfBirth = g.Key.CountryOfBirth,
                                                                   YearLevel = g.Key.YearLevel,
                                                                   HomeGroup = g.Key.HomeGroup,
                                                                   OtherTeacher = g.Key.TeacherId,
                                                                   FirstAidTypes = g.Key.FirstAidTypes,
                                                                   HomeRoom = g.Key.HomeRoom,
                                                                   HomeRoomTeacher = g.Key.HomeRoomTeacher,
                                                                   HomeRoomTeacherEmail = g.Key.HomeRoomTeacherEmail,

                                                               }).ToList(),
                                               }).ToList()
                            };

            // The builder receives the whole serialized text, and that text is copied to str only
            // when it passes the length test below.
            StringBuilder builder = new StringBuilder();

            // Serializing data1 here runs the deferred query and every nested subquery, while db
            // and the objects holding it are still valid.
            string JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(data1, Newtonsoft.Json.Formatting.None,
                    new Newtonsoft.Json.JsonSerializerSettings
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    });

            // The builder always holds the text at this point, but it is used only if the length
            // test keeps it.
            builder.Append(JSONString);

            // A serialized result longer than 16 characters is kept; anything of 16 or fewer
            // characters is treated as empty and the method returns "[]" instead.
            if (JSONString.Length > 16)
            {
                str = builder.ToString();
            }
            }

            // str remains empty when the serialized text was too short, and that case ends in
            // "[]".
            if (str != "")
            {
                return str;
            }
            else
            {
                return "[]";
            }
        }

        /// <summary>
        /// Returns one StudentActivity for the calendar row matching the date and Id, holding the
        /// roll classes linked to the timeframe and archive, as JSON. These roll classes are not
        /// filtered on IsRemoved and are not grouped, so a roll class linked twice appears twice.
        /// </summary>
        public static async Task<string> GetStudentActivityTimeframeDetailJson(int calendarId, DateTime date, int timeframeId, int archiveId)
        {
            string str = "";

            using (TDSContext db = new())
            {
                // The query is deferred and runs inside the using block, during the Count test and
                // during serialization.
                var data1 = from a in db.Calendar
                            where a.Day.Date == date && a.Id == calendarId
                            select new StudentActivity(archiveId)
                            {
                                // Each RollClassTimeframe row becomes one RollClassesArchive built
                                // from its RollClass navigation; no student list is attached here.
                                RollClasses = (from rl in db.RollClassTimeframe
                                               where rl.TimeframeId == timeframeId && rl.CalendarId == calendarId && rl.CalendarDate == date && rl.ArchiveId == archiveId
                                               select new RollClassesArchive(calendarId, date, archiveId)
                                               {
                                                   // The route is looked up with Room as origin and
                                                   // Building as destination, and the flag is compared
                                                   // with true. Only a route whose flag is true gives
                                                   // true; a missing route or a missing room or
                                                   // building gives false.
                                                   Id = rl.RollClass.ID,
                                                   Description = rl.RollClass.Description,
                                                   SkFyid = rl.RollClass.SkFyid,
                                                   Periods = rl.RollClass.Periods,
                                                   AwayThan10Min = rl.RollClass.Room != null && rl.RollClass.Building != null ? (from c in db.RoomRoute where c.DestinationId == rl.RollClass.Building && c.OriginId == rl.RollClass.Room select c.AwayThan10Min).FirstOrDefault() == true : false
                                               }).ToList(),
                            };

                // Count() runs the calendar query once to test for rows, and SerializeObject
                // enumerates it again, so the database is queried twice when a matching day
                // exists.
                if (data1.Count() > 0)
                {
                    // Default serializer settings are used here, so null members are written out
                    // as null, unlike the other methods that drop them.
                    str = Newtonsoft.Json.JsonConvert.SerializeObject(data1);
                }
            }

            // str is empty only when no calendar row matched, because serializing a non-empty
            // result always produces text, and that case returns "[]".
            if (str != "")
            {
                return str;
            }
            else
            {
                return "[]";
            }
        }
    }
}
