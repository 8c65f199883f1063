/*
 * Converts room assignments on calendar activity days between stored records, keyed by integer day
 * id, and transfer objects, keyed by day Guid. Reading resolves each day id through a dictionary.
 * Writing finds the stored day with the matching Guid and adds an order number, user ids and
 * timestamps. Rooms are numbered per day after the list is sorted by day Guid.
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
    public class CalendarActivityRoom
    {
        public Guid CalendarActivityDayID { get; set; }
        public string RoomCode { get; set; }
      
        /// <summary>
        /// Copies only the room code; the day Guid is supplied by the caller.
        /// </summary>
        public static CalendarActivityRoom Map(DO_CalendarActivityRoom data , Guid activityDayGuid )
        {
           return new CalendarActivityRoom()
            {               
                CalendarActivityDayID = activityDayGuid,                
                RoomCode = data.RoomCode
            };
        }
       

        /// <summary>
        /// An unknown day Guid leaves the record with the default id rather than raising an error.
        /// </summary>
        public static DO_CalendarActivityRoom Map(CalendarActivityRoom data ,IEnumerable<DO_CalendarActivityDay> activityDays, int orderNo, int userId )
        {
            return new DO_CalendarActivityRoom()
            {
                CalendarActivityDayID = activityDays.Where(p => p.CalendarActivityDayKey.Equals(data.CalendarActivityDayID)).Select(p => p.Id).FirstOrDefault(),
                RoomCode = data.RoomCode,           
                Order= orderNo,                
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now                
            };
        }


        public static IEnumerable<CalendarActivityRoom> Map(IEnumerable<DO_CalendarActivityRoom> data, Dictionary<int, Guid> activityDaysIdLookup)
        {
            var items = new List<CalendarActivityRoom>();
            foreach (var item in data)
            {                
                // Throws if a record's day id is missing from the lookup.
                items.Add(Map(item, activityDaysIdLookup[item.CalendarActivityDayID]));
            }

            return items;
        }

        public static IEnumerable<DO_CalendarActivityRoom> Map(IEnumerable<CalendarActivityRoom> data, IEnumerable<DO_CalendarActivityDay> activityDays, int userId)
        {
            int orderNo = 1;
            Nullable<Guid> previousCADKey = null;
            var items = new List<DO_CalendarActivityRoom>();
            // The sort groups rooms by day so Order restarts at 1 whenever the day Guid changes;
            // three rooms on day D and one on day E get 1, 2, 3 and 1.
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
