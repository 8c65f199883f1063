/*
 * Builds deferred, read-only lookup queries for one school: emergency teachers, room availability
 * reasons and teacher absence reasons for a calendar, plus the rooms of one archive. Each method
 * filters entity sets on the passed TDSContext and projects rows into anonymous objects, so no SQL
 * runs until the caller enumerates the result.
 */
using System.Linq;
using System.Web;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IQueryable GetEmergencyTeachers(int schoolId, int calendarId, TDSContext db)
        {
            // The school and calendar ids are passed straight to GetEmergencyTeacherData; this
            // method only reshapes its rows.
            var rv = GetEmergencyTeacherData(schoolId, calendarId, db);

            // The result is the non-generic IQueryable, so callers see no static element type;
            // note City is exposed as Suburb.
            return rv.Select(t => new
            {
                Title = t.Title,
                First_Name = t.FirstName,
                Middle_Name = t.MiddleName,
                Last_Name = t.LastName,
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
                Sparefield1 = t.SpareField1,
                Sparefield2 = t.SpareField2,
                Sparefield3 = t.SpareField3,
                EmergencyTeacherID = t.Id
            });
        }

        public static IQueryable GetRoomAvailabilityReasons(int schoolId, int calendarId, TDSContext db)
        {
            // Rows with a RecycledOn value are left out, so a calendar whose reasons are all
            // recycled yields an empty query.
            var rv = from r in db.DO_RoomAvailabilityReasons
                   where r.SchoolID == schoolId && r.CalendarID == calendarId && r.RecycledOn == null
                   select r;

            return rv.Select(r => new
            {
                Code = r.Code,
                Name = r.Name,
                RoomAvailabilityID = r.Id
            });
        }

        public static IQueryable GetTeacherAbsenceReasons(int schoolId, int calendarId, TDSContext db)
        {
            // Same filter as room availability reasons, including the exclusion of recycled rows.
            var rv = from r in db.DO_TeacherAbsenceReasons
                   where r.SchoolID == schoolId && r.CalendarID == calendarId && r.RecycledOn == null
                   select r;

            return rv.Select(r => new
            {
                Code = r.Code,
                Name = r.Name,
                Counted = r.Counted,
                TeacherAbsenceReasonID = r.Id
            });
        }

        public static IQueryable GetRoomDetails(int schoolId, int archiveId, TDSContext db)
        {

            // The join plus both conditions on t means an archive id belonging to another school
            // returns no rooms rather than that school's rooms.
            var rv = from r in db.Archive_Rooms
                     join t in db.Archive_TDs
                    on r.Archive_TDID equals t.ID
                   where t.SchoolID == schoolId && t.ID == archiveId
                   select new { r, t };

            // Number is taken from the room's Order column.
            return rv.Select(x => new
            {
                Number = x.r.Order,
                Name = x.r.Name,
                Code = x.r.Code,
                Seats = x.r.Seats,
                Notes = x.r.Notes,
                SiteNo = x.r.SiteNo
            });
        }
    }
}
