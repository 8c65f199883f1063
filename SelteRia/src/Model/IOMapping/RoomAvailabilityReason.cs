/*
 * Converts room availability reasons between a view model keyed by a Guid and the stored
 * DO_RoomAvailabilityReason record, one at a time or in bulk. The Guid is not stored on the
 * record; on reading, it comes from the dictionary key. Reading sorts the entries by their stored
 * Order, and writing numbers Order from each item's position in the sequence, so a list's order
 * carries through a save and reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class RoomAvailabilityReason
    {
        public Guid RoomAvailabilityReasonID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public static RoomAvailabilityReason Map(DO_RoomAvailabilityReason data, Guid key)
            => new()
            {
                RoomAvailabilityReasonID = key,
                Code = data.Code,
                Name = data.Name
            };

        /// <summary>
        /// Sets both the created and the edited fields to userId and the current time, so this
        /// builds a record for a new row.
        /// </summary>
        public static DO_RoomAvailabilityReason Map(RoomAvailabilityReason data, int schoolId, int calendarId, int orderNo, int userId)
            => new()
            {
                SchoolID = schoolId,
                CalendarID = calendarId,
                Code = data.Code,
                Name = data.Name,
                Order = orderNo,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now
            };

        public static IEnumerable<RoomAvailabilityReason> Map(Dictionary<Guid, DO_RoomAvailabilityReason> data)
        {
            List<RoomAvailabilityReason> dataL = [];
            // OrderBy is stable, so entries with equal Order keep the dictionary's enumeration
            // order.
            foreach (KeyValuePair<Guid, DO_RoomAvailabilityReason> item in data.OrderBy(p => p.Value.Order))
                dataL.Add(Map(item.Value, item.Key));

            return dataL;
        }

        public static IEnumerable<DO_RoomAvailabilityReason> Map(IEnumerable<RoomAvailabilityReason> data, int schoolId, int calendarId, int userId)
        {
            // Order values start at 1 and follow input order, so three items get 1, 2 and 3.
            int orderNo = 1;
            List<DO_RoomAvailabilityReason> dataL = [];
            foreach (RoomAvailabilityReason item in data)
                dataL.Add(Map(item, schoolId, calendarId, orderNo++, userId));

            return dataL;
        }
    }
}
