/*
 * Converts student placements between stored records and transfer objects. A placement points at a
 * calendar activity day, a teacher-room link, or both, by integer id when stored and by Guid when
 * transferred. Reading takes records in stored Order and resolves the day id and the optional link
 * id through separate dictionaries. Writing sorts by day Guid then link Guid and numbers
 * placements within each group. It resolves both Guids against the stored days and links, and
 * rejects a placement when neither resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using static System.Net.Mime.MediaTypeNames;

namespace SelteRia.Model.IOMapping
{
    public class CalendarActivityStudent
    {
        public Nullable<Guid> CalendarActivityTeacherRoomLinkID { get; set; }
        public Nullable<Guid> CalendarActivityDayID { get; set; }
        public string StudentCode { get; set; }
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }
        /// <summary>
        /// The given Guid goes into the link field, and the archive reference is set to an empty
        /// string; the list reader below moves that Guid to the day field. ArchiveErrorType keeps
        /// its default of 0.
        /// </summary>
        public static CalendarActivityStudent Map(DO_CalendarActivityStudent data , Guid linkGuid  )
        {
           return new CalendarActivityStudent()
            {               
                CalendarActivityTeacherRoomLinkID = linkGuid,
                StudentCode = data.StudentCode,
                ArchiveTimetableReference = ""
            };
        }
       

        /// <summary>
        /// Link and day ids are looked up with their own keys; a missing
        /// match gives id 0.
        /// </summary>
        public static DO_CalendarActivityStudent Map(CalendarActivityStudent data ,  IEnumerable<DO_CalendarActivityDay> activityDays , IEnumerable<DO_CalendarActivityTeacherRoomLink> roomLinks, int orderNo, int userId )
        {
             DO_CalendarActivityStudent model= new DO_CalendarActivityStudent()
            {
                CalendarActivityTeacherRoomLinkID = roomLinks.Where(p => p.CATeacherRoomLinkKey.Equals(data.CalendarActivityTeacherRoomLinkID)).Select(p => p.Id).FirstOrDefault(), 
                CalendarActivityDayID = activityDays.Where(p => p.CalendarActivityDayKey.Equals(data.CalendarActivityDayID)).Select(p => p.Id).FirstOrDefault(),
                StudentCode = data.StudentCode,
                Order= orderNo,                
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now                
            };

            // A link id of 0 means no link matched, so it is stored as null.
            model.CalendarActivityTeacherRoomLinkID = model.CalendarActivityTeacherRoomLinkID == 0 ? null : model.CalendarActivityTeacherRoomLinkID;
            model.CalendarActivityDayID = model.CalendarActivityDayID == 0 ? 0 : model.CalendarActivityDayID;

            // A placement needs at least a day or a link; when both lookups miss, the exception
            // escapes the list writer and none of its items are returned.
            if (model.CalendarActivityDayID == 0 && model.CalendarActivityTeacherRoomLinkID == null)
            {
                throw new Exception("Invalid calendar activity student data found");
            }

            return model;
        }
      

        /// <summary>
        /// Output follows stored Order; each record yields one entry carrying its day and, if it has a
        /// link, that link as well.
        /// </summary>
        public static IEnumerable<CalendarActivityStudent> Map(IEnumerable<DO_CalendarActivityStudent> data, Dictionary<int, Guid> activityDaysIdLookup, Dictionary<int, Guid> activityTeacherRoomLinkIdLookup)
        {
            var items = new List<CalendarActivityStudent>();
            foreach (var item in data.OrderBy(p=>p.Order))
            {                
                // The single-record mapper is handed the day Guid and stores it as the link; the
                // next two lines move it to the day field and clear the link.
                var student = Map(item, activityDaysIdLookup[item.CalendarActivityDayID]);
                student.CalendarActivityDayID = student.CalendarActivityTeacherRoomLinkID;
                student.CalendarActivityTeacherRoomLinkID = null;
                // The link lookup is indexed only when the record has a link id, and it throws if
                // that id has no entry.
                if (item.CalendarActivityTeacherRoomLinkID != null)
                {
                    student.CalendarActivityTeacherRoomLinkID = activityTeacherRoomLinkIdLookup[item.CalendarActivityTeacherRoomLinkID.Value ];
                }
                items.Add(student);
            }

            return items;
        }

        public static IEnumerable<DO_CalendarActivityStudent> Map(IEnumerable<CalendarActivityStudent> data, IEnumerable<DO_CalendarActivityDay> activityDays, IEnumerable<DO_CalendarActivityTeacherRoomLink> roomLinks, int userId)
        {
            int orderNo = 1;
            Nullable<Guid> previousCADRLKey = null;
            var items = new List<DO_CalendarActivityStudent>();
            // Sorting by day then link keeps each group together. The group key is the day Guid,
            // or the link Guid when the day is null. Nulls sort first, so link-only placements are
            // grouped by link. Example: two placements on day D and one with only link L get Order
            // 1, 2 on D and 1 on L.
            foreach (var item in data.OrderBy(p => p.CalendarActivityDayID).ThenBy(p=>p.CalendarActivityTeacherRoomLinkID))
            {
                if(!previousCADRLKey.HasValue   ||  previousCADRLKey.Value!=(item.CalendarActivityDayID??item.CalendarActivityTeacherRoomLinkID ) )
                {
                    orderNo = 1;
                }

                previousCADRLKey = item.CalendarActivityDayID ?? item.CalendarActivityTeacherRoomLinkID;

                items.Add(Map(item, activityDays, roomLinks,  orderNo++,  userId));
            }

            return items;
        }
    }
}
