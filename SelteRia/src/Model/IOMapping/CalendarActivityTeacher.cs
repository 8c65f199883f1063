/*
 * Converts teacher assignments on calendar activity days between stored records, which use integer
 * day ids, and transfer objects, which use day Guids. Reading maps each day id through a
 * dictionary. Writing looks up the stored day by Guid and fills in order, user and timestamp
 * fields. Teachers are numbered within each day once the list is sorted by day Guid.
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
    public class CalendarActivityTeacher
    {
        public Guid CalendarActivityDayID { get; set; }
        public string TeacherCode { get; set; }
      
        /// <summary>
        /// Takes the teacher code from the record and the day Guid from the caller.
        /// </summary>
        public static CalendarActivityTeacher Map(DO_CalendarActivityTeacher data , Guid activityDayGuid )
        {
           return new CalendarActivityTeacher()
            {               
                CalendarActivityDayID = activityDayGuid,                
                TeacherCode = data.TeacherCode
            };
        }
       

        /// <summary>
        /// When no stored day carries the Guid, FirstOrDefault supplies the default id and no error
        /// is raised.
        /// </summary>
        public static DO_CalendarActivityTeacher Map(CalendarActivityTeacher data ,IEnumerable<DO_CalendarActivityDay> activityDays, int orderNo, int userId )
        {
            return new DO_CalendarActivityTeacher()
            {
                CalendarActivityDayID = activityDays.Where(p => p.CalendarActivityDayKey.Equals(data.CalendarActivityDayID)).Select(p => p.Id).FirstOrDefault(),
                TeacherCode = data.TeacherCode,           
                Order= orderNo,                
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now                
            };
        }


        public static IEnumerable<CalendarActivityTeacher> Map(IEnumerable<DO_CalendarActivityTeacher> data, Dictionary<int, Guid> activityDaysIdLookup)
        {
            var items = new List<CalendarActivityTeacher>();
            foreach (var item in data)
            {                
                // A day id absent from the lookup makes the dictionary indexer throw.
                items.Add(Map(item, activityDaysIdLookup[item.CalendarActivityDayID]));
            }

            return items;
        }

        public static IEnumerable<DO_CalendarActivityTeacher> Map(IEnumerable<CalendarActivityTeacher> data, IEnumerable<DO_CalendarActivityDay> activityDays, int userId)
        {
            int orderNo = 1;
            Nullable<Guid> previousCADKey = null;
            var items = new List<DO_CalendarActivityTeacher>();
            // Grouping by sorted day Guid lets Order restart per day; teachers on days D, E, D are
            // reordered to D, D, E and numbered 1, 2, 1.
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
