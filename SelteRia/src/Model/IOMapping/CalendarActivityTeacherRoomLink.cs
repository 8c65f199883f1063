/*
 * Converts teacher-room links between stored records and transfer objects. These mappers carry the
 * record's integer Id and its own Guid key in both directions. On reading, the owning activity is
 * found by going through the stored day the link points to. Writing resolves the day Guid to a
 * stored day id and numbers links per day after sorting by day Guid.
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
    public class CalendarActivityTeacherRoomLink
    {
        public int Id { get; set; }
        public Guid CalendarActivityTeacherRoomLinkID { get; set; }
        public Guid CalendarActivityID { get; set; }
        public Guid CalendarActivityDayID { get; set; }
        public string TeacherCode { get; set; }
        public string RoomCode { get; set; }
      
        public static CalendarActivityTeacherRoomLink Map(DO_CalendarActivityTeacherRoomLink data , Guid activityGuid,Guid activityDayGuid )
        {
           return new CalendarActivityTeacherRoomLink()
            {
                Id=data.Id,
                CalendarActivityTeacherRoomLinkID = data.CATeacherRoomLinkKey ?? Guid.NewGuid() ,
                CalendarActivityID = activityGuid,
                CalendarActivityDayID = activityDayGuid,
                TeacherCode = data.TeacherCode,
                RoomCode = data.RoomCode                
            };
        }
       

        /// <summary>
        /// Keeps the incoming Id and writes the transfer Guid into the stored key, so a link read
        /// with a fresh Guid is saved under that Guid. An unmatched day Guid yields the default day
        /// id.
        /// </summary>
        public static DO_CalendarActivityTeacherRoomLink Map(CalendarActivityTeacherRoomLink data ,IEnumerable<DO_CalendarActivityDay> activityDays, int orderNo, int userId )
        {
            return new DO_CalendarActivityTeacherRoomLink()
            {
                Id= data.Id,
                CalendarActivityDayID = activityDays.Where(p => p.CalendarActivityDayKey.Equals(data.CalendarActivityDayID)).Select(p => p.Id).FirstOrDefault(),
                CATeacherRoomLinkKey= data.CalendarActivityTeacherRoomLinkID,
                TeacherCode = data.TeacherCode,           
                RoomCode = data.RoomCode,           
                Order= orderNo,                
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now                
            };
        }


        public static IEnumerable<CalendarActivityTeacherRoomLink> Map(IEnumerable<DO_CalendarActivityTeacherRoomLink> data, Dictionary<int, Guid> activitiesIdLookup ,  Dictionary<int, Guid> activityDaysIdLookup , IEnumerable<DO_CalendarActivityDay> activityDays)
        {
            var items = new List<CalendarActivityTeacherRoomLink>();
            foreach (var item in data)
            {
                // The link record holds no activity id, so it is taken from the stored day the
                // link belongs to and then turned into a Guid through the activity lookup; both
                // dictionary indexers throw on a missing id.
                var activityDyKey = activityDays.Where(p => p.Id == item.CalendarActivityDayID).FirstOrDefault().CalendarActivityID;
                items.Add(Map(item, activitiesIdLookup[activityDyKey], activityDaysIdLookup[item.CalendarActivityDayID]));
            }

            return items;
        }

        public static IEnumerable<DO_CalendarActivityTeacherRoomLink> Map(IEnumerable<CalendarActivityTeacherRoomLink> data, IEnumerable<DO_CalendarActivityDay> activityDays, int userId)
        {
            int orderNo = 1;
            Nullable<Guid> previousCADKey = null;
            var items = new List<DO_CalendarActivityTeacherRoomLink>();
            // Links are sorted by day Guid and Order restarts at 1 on each new day, as in the
            // other list writers; two links on day D and one on E get 1, 2 and 1.
            foreach (var item in data.OrderBy(p => p.CalendarActivityDayID))
            {
                if(!previousCADKey.HasValue ||  previousCADKey.Value!=item.CalendarActivityDayID )
                {
                    orderNo = 1;
                }

                previousCADKey = item.CalendarActivityDayID;

                items.Add(Map(item, activityDays,  orderNo++,  userId));
            }

            return items;
        }


    }
}
