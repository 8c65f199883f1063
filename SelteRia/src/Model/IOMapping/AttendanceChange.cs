/*
 * Converts student attendance changes between the stored DO_StudentAttendanceChange records and
 * the AttendanceChange model, in both directions, for single items, lists and per-day collections.
 * Reading a record splits each group-row ID into block, row and roll class code. It then finds
 * class codes by joining archived timetables to classes, and derives a period number from archived
 * periods and timeframes. Writing back keeps only the student, timeframe order and the two
 * group-row IDs, and stamps the calendar, date and user. The Daily_Date overload converts each
 * day's OLE Automation date and skips days whose change list is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class AttendanceChange
    {
        public Guid ID { get; set; }
        public DateTime Date { get; set; }
        public string StudentCode { get; set; }
        public string StudentRollClassCode { get; set; }
        public int TimeframeOrderNo { get; set; }
        public int PeriodNo { get; set; }
        public string NormalBlock { get; set; }
        public int NormalRow { get; set; }
        public string NormalRollClassCode { get; set; }
        public string NormalClassCode { get; set; }
        public string NormalClassGroupRowID { get; set; }
        public string NewBlock { get; set; }
        public int NewRow { get; set; }
        public string NewRollClassCode { get; set; }
        public string NewClassCode { get; set; }
        public string NewClassGroupRowID { get; set; }

        /// <summary>
        /// Neither archive field is set or read by any Map method in this class, so after mapping
        /// they stay null and 0.
        /// </summary>
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }

        public static AttendanceChange Map(DateTime date, DO_StudentAttendanceChange data, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_TimetablesArchive> timetableLookup, IEnumerable<TDS_ClassesArchive> classLookup)
        {
            // The split of the normal group-row ID also supplies the student's roll class code, so
            // StudentRollClassCode always equals NormalRollClassCode.
            ClassGroupRowIDSplit nc = ClassGroupRowIDSplit.SplitGroupRowID(data.NewGroupRowID);
            ClassGroupRowIDSplit oc = ClassGroupRowIDSplit.SplitGroupRowID(data.NormalGroupRowID);

            // Left join of periods to timeframes, keeping the first period whose timeframe order
            // matches; a period with no timeframe yields a null b, which the Where skips.
            var period = periodLookup
                .GroupJoin(timeframeLookup, a => a.ID, b => b.PeriodId, (a, b2) => new { a, b2 })
                .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
                .Where(a => a.b != null && a.b.Order == data.TimeframeOrderNo)
                .Select(a => a.a.a)
                .FirstOrDefault();

            // Takes the class of the first timetable row whose GroupRowID matches the normal
            // group-row ID; with no match this is null and NormalClassCode becomes an empty
            // string.
            var oldClass = timetableLookup
                .Join(classLookup, a => a.ClassID, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.GroupRowID == data.NormalGroupRowID)
                .Select(a => a.b).FirstOrDefault();

            // Same lookup for the new group-row ID; a miss leaves NewClassCode empty.
            var newClass = timetableLookup
                .Join(classLookup, a => a.ClassID, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.GroupRowID == data.NewGroupRowID)
                .Select(a => a.b).FirstOrDefault();

            // A fresh ID is generated on every call, so mapping the same record twice gives two
            // different IDs. PeriodNo is the 1-based position of the matched period after sorting
            // all periods by DayOrder and then Order; a period third in that order gives 3, and no
            // matching period gives 0.
            return new AttendanceChange()
            {
                ID = Guid.NewGuid(),
                Date = date,
                StudentCode = data.StudentCode,
                StudentRollClassCode = oc.RollClassCode,
                PeriodNo = period != null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0,
                TimeframeOrderNo = data.TimeframeOrderNo,
                NormalRow = oc.Row,
                NormalBlock = oc.Block,
                NormalRollClassCode = oc.RollClassCode,
                NormalClassCode = oldClass?.Code ?? "",
                NormalClassGroupRowID = data.NormalGroupRowID,
                NewRow = nc.Row,
                NewBlock = nc.Block,
                NewRollClassCode = nc.RollClassCode,
                NewClassCode = newClass?.Code ?? "",
                NewClassGroupRowID = data.NewGroupRowID
            };
        }

        /// <summary>
        /// Only the identifying fields are stored; block, row, class codes and period number are
        /// left out because the reading Map derives them again. The given user is written as both
        /// creator and editor.
        /// </summary>
        public static DO_StudentAttendanceChange Map(AttendanceChange data, int calendarId, DateTime date, int userId)
        {
            return new DO_StudentAttendanceChange()
            {
                CalendarID = calendarId,
                Date = date,
                StudentCode = data.StudentCode,
                TimeframeOrderNo = data.TimeframeOrderNo,
                NormalGroupRowID = data.NormalClassGroupRowID,
                NewGroupRowID = data.NewClassGroupRowID,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now
            };
        }

        /// <summary>
        /// Maps each record in input order with the same date and lookups; every item scans the
        /// lookups again, so the cost grows with records times lookup size.
        /// </summary>
        public static IEnumerable<AttendanceChange> Map(DateTime date, IEnumerable<DO_StudentAttendanceChange> data, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_TimetablesArchive> timetableLookup, IEnumerable<TDS_ClassesArchive> classLookup)
        {
            List<AttendanceChange> changes = new List<AttendanceChange>();
            foreach (var change in data)
            {
                changes.Add(Map(date, change, timeframeLookup, periodLookup, timetableLookup, classLookup));
            }
            return changes;
        }

        /// <summary>
        /// Every change in the list gets the same calendar, date and user.
        /// </summary>
        public static IEnumerable<DO_StudentAttendanceChange> Map(IEnumerable<AttendanceChange> data, int calendarId, DateTime date, int userId)
        {
            List<DO_StudentAttendanceChange> changes = new List<DO_StudentAttendanceChange>();
            foreach (var change in data)
            {
                changes.Add(Map(change, calendarId, date, userId));
            }
            return changes;
        }

        public static IEnumerable<DO_StudentAttendanceChange> Map(IEnumerable<Daily_Date> data, int calendarId, int userId)
        {
            List<DO_StudentAttendanceChange> changes = new List<DO_StudentAttendanceChange>();
            foreach (var date in data)
            {
                // Days whose change list is null add nothing; otherwise date.Date is read as an
                // OLE Automation date through DateTime.FromOADate and passed to each change.
                if (date.AttendenceChanges != null)
                    changes.AddRange(Map(date.AttendenceChanges, calendarId, DateTime.FromOADate(date.Date), userId));
            }
            return changes;
        }
    }
}
