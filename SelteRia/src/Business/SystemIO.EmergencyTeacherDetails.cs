/*
 * Builds deferred LINQ queries over the TDSContext tables and returns them as untyped IQueryable
 * sequences of anonymous rows, so nothing runs against the database until a caller enumerates the
 * result. The year-level and cancellation-reason queries read their tables directly. The two
 * emergency-teacher queries both start from GetEmergencyTeacherData and reshape each record into
 * display columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.IO.Compression;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Lists the year levels that belong to one archive, with each archive row's ID matched
        /// against the year level's Archive_TDID.
        /// </summary>
        public static IQueryable GetYearLevelDetails (int archiveId, TDSContext db)
        {
            // Year levels whose Archive_TDID points to no archive row drop out of this inner join,
            // and only those tied to archiveId remain.
            return from y in db.Archive_YearLevels
                        join a in db.Archive_TDs
                        on y.Archive_TDID equals a.ID
                        where a.ID.Equals(archiveId)
                        select new
                        {
                            // Both Year_Level_Name and Year_Level_Code take y.Code, so the two
                            // columns always hold the same text.
                            No = y.Order,
                            Year_Level_Name = y.Code,
                            Year_Level_Code = y.Code
                        };
        }

        /// <summary>
        /// Returns the cancellation reasons for one school and calendar, leaving out any row whose
        /// RecycledOn is set.
        /// </summary>
        public static IQueryable GetCancelReasons (int schoolId, int? calendarId, TDSContext db)
        {
            // calendarId is nullable, so passing null compares CalendarID against null. Under EF
            // Core's default null semantics, that matches reasons stored with no calendar.
            return from x in db.DO_CancellationReasons
                        where x.SchoolID == schoolId
                        && x.CalendarID == calendarId
                        && x.RecycledOn == null
                        select new
                        {
                            Code = x.Code,
                            Name = x.Name,
                            CancelReasonID = x.Id
                        };
        }

        /// <summary>
        /// Projects each emergency teacher record into named columns and keeps the record's Id as
        /// EmergencyTeachId so a row can be traced back.
        /// </summary>
        public static IQueryable GetEmergencyTeacherDetails (int schoolId, int calendarId, TDSContext db)
        {
            var q = GetEmergencyTeacherData(schoolId, calendarId, db);

            return from t in q
                        select new
                        {
                            // Full_Name puts the family name before the first name with one space
                            // between them, and Suburb is taken from City.
                            No = t.Number,
                            Full_Name = t.LastName + " " + t.FirstName,
                            Title = t.Title,
                            First_Name = t.FirstName,
                            Middle_Name = t.MiddleName,
                            Family_Name = t.LastName,
                            Code = t.Code,
                            Priority = t.Priority,
                            Address = t.Address,
                            Suburb = t.City,
                            State = t.State,
                            Postcode = t.Postcode,
                            Phone = t.Phone,
                            Mobile = t.Mobile,
                            Other_Phone = t.OtherPhone,
                            Notes = t.Notes,
                            Email = t.Email,
                            SpareField1 = t.SpareField1,
                            SpareField2 = t.SpareField2,
                            SpareField3 = t.SpareField3,
                            EmergencyTeachId = t.Id
                        };
           
        }

        /// <summary>
        /// Builds the same projection and column set as GetEmergencyTeacherDetails from the same
        /// source query.
        /// </summary>
        public static IQueryable GetExcelEmergencyTeacherDetails (int schoolId, int calendarId, TDSContext db)
        {
            var q = GetEmergencyTeacherData(schoolId, calendarId, db);

            return from t in q
                        select new
                        {
                            // These column names and their order match GetEmergencyTeacherDetails,
                            // so a change here has to be repeated there to keep both outputs the
                            // same.
                            No = t.Number,
                            Full_Name = t.LastName + " " + t.FirstName,
                            Title = t.Title,
                            First_Name = t.FirstName,
                            Middle_Name = t.MiddleName,
                            Family_Name = t.LastName,
                            Code = t.Code,
                            Priority = t.Priority,
                            Address = t.Address,
                            Suburb = t.City,
                            State = t.State,
                            Postcode = t.Postcode,
                            Phone = t.Phone,
                            Mobile = t.Mobile,
                            Other_Phone = t.OtherPhone,
                            Notes = t.Notes,
                            Email = t.Email,
                            SpareField1 = t.SpareField1,
                            SpareField2 = t.SpareField2,
                            SpareField3 = t.SpareField3,
                            EmergencyTeachId = t.Id
                        };
           
        }
    }
}
