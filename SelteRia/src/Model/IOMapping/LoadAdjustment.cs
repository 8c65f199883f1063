/*
 * Builds exchange-shaped load adjustments from DO_LoadAdjustment records, one per record, each
 * with a fresh Guid and the given date.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class LoadAdjustment
    {
        public Guid LoadAdjustmentID { get; set; }
        public DateTime Date { get; set; }
        public string TeacherCode { get; set; }
        public int Load { get; set; }
        public int Count { get; set; }
        public string Notes { get; set; }
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }

        /// <summary>
        /// Load is always 0 here. Count is scaled by 100 before the int cast, so if it carries a
        /// fraction the rest is dropped and 0.333 becomes 33. The archive reference and error type
        /// keep their defaults.
        /// </summary>
        public static LoadAdjustment Map(DateTime date, DO_LoadAdjustment data)
        {
            return new LoadAdjustment()
            {
                LoadAdjustmentID = Guid.NewGuid(),
                Date = date,
                TeacherCode = data.TeacherCode,
                Load = 0,
                Count = (int) (data.Count * 100),
                Notes = data.Notes,
            };
        }

        /// <summary>
        /// Keeps input order.
        /// </summary>
        public static IEnumerable<LoadAdjustment> Map(DateTime date, IEnumerable<DO_LoadAdjustment> data)
        {
            List<LoadAdjustment> result = new List<LoadAdjustment>();
            foreach (var item in data)
            {
                result.Add(Map(date, item));
            }
            return result;
        }
    }
}
