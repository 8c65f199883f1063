/*
 * Converts roll class assignments between stored records and transfer objects. Stored records
 * point at their calendar activity by integer id, and transfer objects point at it by Guid.
 * Reading turns each id into a Guid through a dictionary. Writing searches the stored activities
 * for the Guid and stamps an order number plus the creating and editing user and time. The list
 * writer sorts by activity Guid before numbering, so Order counts within each activity.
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
    public class CalendarActivityRollClass
    {
        public Guid CalendarActivityID { get; set; }
        public string RollClassCode { get; set; }
      
        /// <summary>
        /// Only the roll class code is copied from the record; the activity Guid comes from the
        /// caller.
        /// </summary>
        public static CalendarActivityRollClass Map(DO_CalendarActivityRollClass data , Guid activityGuid )
        {
           return new CalendarActivityRollClass()
            {               
                CalendarActivityID = activityGuid,                
                RollClassCode = data.RollClassCode
            };
        }
       

        /// <summary>
        /// If no stored activity has the Guid, FirstOrDefault returns the default id instead of
        /// failing.
        /// </summary>
        public static DO_CalendarActivityRollClass Map(CalendarActivityRollClass data ,IEnumerable<DO_CalendarActivity> activities, int orderNo, int userId )
        {
            return new DO_CalendarActivityRollClass()
            {
                CalendarActivityID = activities.Where(p => p.CalendarActivityKey.Equals(data.CalendarActivityID)).Select(p => p.Id).FirstOrDefault(),
                RollClassCode = data.RollClassCode,           
                Order= orderNo,                
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now                
            };
        }


        public static IEnumerable<CalendarActivityRollClass> Map(IEnumerable<DO_CalendarActivityRollClass> data, Dictionary<int, Guid> acvitiesIdLookup)
        {
            var items = new List<CalendarActivityRollClass>();
            foreach (var item in data)
            {                
                // The dictionary indexer throws when a record's activity id has no entry in the
                // lookup.
                items.Add(Map(item, acvitiesIdLookup[item.CalendarActivityID]));
            }

            return items;
        }

        public static IEnumerable<DO_CalendarActivityRollClass> Map(IEnumerable<CalendarActivityRollClass> data, IEnumerable<DO_CalendarActivity> activitiesIdLookup, int userId)
        {
            int orderNo = 1;
            Nullable<Guid> previousCAKey = null;
            var items = new List<DO_CalendarActivityRollClass>();
            // Sorting by Guid puts each activity's roll classes next to each other, which the
            // reset below needs; activities A, B, A become A, A, B and get Order 1, 2, 1.
            foreach (var item in data.OrderBy(p => p.CalendarActivityID))
            {
                if(!previousCAKey.HasValue ||  previousCAKey.Value!=item.CalendarActivityID )
                {
                    orderNo = 1;
                }

                previousCAKey = item.CalendarActivityID;

                items.Add(Map(item, activitiesIdLookup,  orderNo++,  userId));
            }

            return items;
        }


    }
}
