/*
 * Converts room replacement records both ways. One way, stored records plus archived day,
 * timeframe, period, yard duty, timetable and class lookups become enriched RoomReplacement
 * objects. The other way, RoomReplacement objects become DO_RoomReplacement entities tied to
 * matching DO_RoomAvailability rows. The collection overloads call the single-record ones and pair
 * records with their duplicates: by InternalID when building RoomReplacement objects, and by date,
 * timeframe and room code when building entities. When building entities, one growing output list
 * is passed from call to call, so later records and later dates see the entities made earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AutoMapper.Configuration.Annotations;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class RoomReplacement
    {
        public Guid ID { get; set; }
        public Guid? DuplicateID { get; set; }
        public int InternalID { get; set; }
        public int? InternalDuplicateID { get; set; }
        public int TimeframeOrderNo { get; set; }
        public string ReplacementRoomCode { get; set; }
        public string TimetabledRoomCode { get; set; }
        public int DayNo { get; set; }
        public string Notes { get; set; }
        public string ClassCode { get; set; }
        public string PeriodCode { get; set; }
        public string YardDutySessionCode { get; set; }
        public bool Precedes { get; set; }
        public int PeriodNo { get; set; }
        public int SessionNo { get; set; }
        public string ClassGroupRowID { get; set; }
        public int Row { get; set; }
        public string ActivityCode { get; set; }
        public bool IsComposite { get; set; }
        public string ArchiveTimetableReference { get; set; }
        public int ArchiveErrorType { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Builds one enriched record for the given date. When duplicate is supplied, its
        /// ReplacementRoomCode becomes the TimetabledRoomCode of the result in place of the
        /// record's own. The lookups are enumerated several times below.
        /// </summary>
        public static RoomReplacement Map(DateTime date, RoomReplacement data, RoomReplacement duplicate,
            IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup, 
            IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, 
            IEnumerable<TDS_TimetablesArchive> timetableLookup, IEnumerable<TDS_ClassesArchive> classLookup)
        {
            // Takes the first yard duty session joined to a timeframe whose Order equals the
            // record's TimeframeOrderNo, or null when none matches.
            var session = timeframeLookup.Join(yardDutyLookup, a => a.YardDutySessionId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.Order == data.TimeframeOrderNo).Select(a => a.b).FirstOrDefault();
            // A period matches by the same timeframe order or, when a session was found, by being
            // that session's PeriodID, so a yard duty timeframe still resolves to a period. The
            // first match in join order wins.
            var period = timeframeLookup.Join(periodLookup, a => a.PeriodId, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.Order == data.TimeframeOrderNo || (session is not null && a.b.ID == session.PeriodID)).Select(a => a.b).FirstOrDefault();
            // The class comes from the timetable row whose GroupRowID equals the record's
            // ClassGroupRowID, joined to classes on ClassID.
            var c = timetableLookup.Join(classLookup, a => a.ClassID, b => b.ID, (a, b) => new { a, b })
                .Where(a => a.a.GroupRowID == data.ClassGroupRowID).Select(a => a.b).FirstOrDefault();
            // With no period, the DayID used is 0, so a day is found only if some day has ID 0.
            var day = dayLookup.Where(a => a.ID == (period?.DayID ?? 0)).FirstOrDefault();

            var splitGroupRowID = ClassGroupRowIDSplit.SplitGroupRowID(data.ClassGroupRowID);
            // DayNo is the 1-based position of the day in dayLookup's own order, or 1 by default.
            // PeriodNo is the 1-based position of the period after sorting all periods by DayOrder
            // then Order, or 0 by default. For example, with two days of three periods each, the
            // second period of the second day gets PeriodNo 5. With no session, SessionNo is -1
            // and Precedes is true.
            return new RoomReplacement()
            {
                ID = data.ID,
                DuplicateID = duplicate?.ID,
                Date = date,
                DayNo = day is not null ? dayLookup.ToList().IndexOf(day) + 1 : 1,
                PeriodCode = period?.Code ?? "",
                PeriodNo = period is not null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0,
                SessionNo = session?.SessionNo ?? -1,
                Precedes = session?.Precedes ?? true,
                ClassCode = c?.Code ?? "",
                ClassGroupRowID = data.ClassGroupRowID,
                ReplacementRoomCode = data.ReplacementRoomCode,
                TimetabledRoomCode = duplicate?.ReplacementRoomCode ?? data.TimetabledRoomCode,
                Notes = data.Notes,
                Row = splitGroupRowID.Row,
                IsComposite = false,
                ArchiveTimetableReference = data.ArchiveTimetableReference,
                ArchiveErrorType = data.ArchiveErrorType,
                TimeframeOrderNo = data.TimeframeOrderNo
            };
        }

        /// <summary>
        /// Produces an entity for one record, or null when no room availability is found for it.
        /// Every entity built here has NotRequired set to true, and both its created and edited
        /// stamps use userId and DatesAndTimes.Now.
        /// </summary>
        public static DO_RoomReplacement Map(RoomReplacement data, IEnumerable<DO_RoomReplacement> roomReplacements, IEnumerable<DO_RoomAvailability> roomAvailabilities, int calendarId, DateTime date, int userId)
        {
            // The group row ID is split here and recombined below, with a null RollClassCode or
            // Block replaced by an empty string.
            var splitGroupRowID = ClassGroupRowIDSplit.SplitGroupRowID(data.ClassGroupRowID);

            DO_RoomAvailability primaryRoomAvailability = null;
            DO_RoomReplacement duplicateRoomReplacement = null;
            int timeframeOrderNo = data.TimeframeOrderNo;

            // Same timetabled and replacement room marks a duplicate entry: it links to an
            // existing unlinked replacement on that date and timeframe instead of finding an
            // availability, and takes its availability from that replacement.
            if (data.TimetabledRoomCode.Equals(data.ReplacementRoomCode))
            {
                // Only a replacement with no DuplicateRoomReplacementID value can serve as the
                // primary here, and the first such match is used.
                duplicateRoomReplacement = roomReplacements.Where(p => p.RoomAvailability.Date.Equals(date) && p.RoomAvailability.TimeframeOrderNo.Equals(timeframeOrderNo) && p.ReplacementRoomCode.Equals(data.TimetabledRoomCode) && !p.DuplicateRoomReplacementID.HasValue).FirstOrDefault();
                primaryRoomAvailability = duplicateRoomReplacement?.RoomAvailability;
            }
            else
            {
                // When the timetabled code contains "Add Rm", the text from that marker to the end
                // becomes the room code. For example, "Lab Add Rm 2" has the marker at index 4 and
                // a length of 12, so Substring(4, 8) gives "Add Rm 2". Otherwise the whole code is
                // used.
                string roomCode = data.TimetabledRoomCode.Contains("Add Rm") ? data.TimetabledRoomCode.Substring(data.TimetabledRoomCode.IndexOf("Add Rm"), data.TimetabledRoomCode.Length - data.TimetabledRoomCode.IndexOf("Add Rm")) : data.TimetabledRoomCode;

                // The availability must match date, timeframe order and room code, and the string
                // Equals comparison is case-sensitive.
                primaryRoomAvailability = roomAvailabilities.Where(p => p.Date.Equals(date) && p.TimeframeOrderNo.Equals(timeframeOrderNo) && p.RoomCode.Equals(roomCode)).FirstOrDefault();
            }

            // A duplicate whose primary was not found also reaches the null branch.
            if (primaryRoomAvailability is not null)
            {
                return new DO_RoomReplacement()
                {
                    RoomAvailability = primaryRoomAvailability,
                    DuplicateRoomReplacement = duplicateRoomReplacement,
                    GroupRowID = ClassGroupRowIDSplit.CombineGroupRowID(splitGroupRowID.RollClassCode ?? string.Empty, splitGroupRowID.Block ?? string.Empty, splitGroupRowID.Row),
                    ReplacementRoomCode = data.ReplacementRoomCode,
                    NotRequired = true,
                    Notes = data.Notes,
                    CreatedBy = userId,
                    CreatedOn = DatesAndTimes.Now,
                    EditedBy = userId,
                    EditedOn = DatesAndTimes.Now
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each item's duplicate is the first record in data whose InternalID equals its
        /// InternalDuplicateID. A null InternalDuplicateID never compares equal, so no duplicate is
        /// passed for it. data is scanned again for every item, and the output keeps input order.
        /// </summary>
        public static IEnumerable<RoomReplacement> Map(DateTime date, IEnumerable<RoomReplacement> data, IEnumerable<TDS_DaysArchive> dayLookup,
            IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,
            IEnumerable<TDS_TimetablesArchive> timetableLookup, IEnumerable<TDS_ClassesArchive> classLookup)
        {
            var output = new List<RoomReplacement>();

            foreach (var item in data)
            {
                output.Add(Map(date, item, data.Where(a => a.InternalID == item.InternalDuplicateID).FirstOrDefault(), dayLookup, timeframeLookup, periodLookup, yardDutyLookup, timetableLookup, classLookup));
            }

            return output;
        }

        /// <summary>
        /// Returns the existing replacements followed by the new ones. A null roomReplacements
        /// starts from an empty list.
        /// </summary>
        public static IEnumerable<DO_RoomReplacement> Map(IEnumerable<RoomReplacement> data, IEnumerable<DO_RoomReplacement> roomReplacements, IEnumerable<DO_RoomAvailability> roomAvailabilities, int calendarId, DateTime date, int userId)
        {

            List<DO_RoomReplacement> output = roomReplacements != null ? roomReplacements.ToList() : null;

            if (output == null)
            {
                output = new List<DO_RoomReplacement>();
            }

            // The key puts records whose replacement room differs from the timetabled room (key 0)
            // before duplicates (key 1). OrderBy is stable, so each group keeps its input order.
            // As a result, duplicates search a list that already holds the primaries from this
            // batch.
            foreach (RoomReplacement rr in data.OrderBy(p => p.ReplacementRoomCode.Equals(p.TimetabledRoomCode) ? 1 : 0))
            {
                // Lookups use output, so records added earlier in this loop are visible to
                // duplicates.
                DO_RoomReplacement roomReplacement = Map(rr, output, roomAvailabilities, calendarId, date, userId);

                // Records with no matching availability are dropped without notice.
                if (roomReplacement != null)
                    output.Add(roomReplacement);
            }

            return output;
        }

        /// <summary>
        /// Processes the daily dates in order and feeds the accumulated output back in as existing
        /// replacements, so the result holds entities for every date. Date is an OLE Automation
        /// value converted with FromOADate. Dates whose RoomReplacements is null are skipped.
        /// </summary>
        public static IEnumerable<DO_RoomReplacement> Map(IEnumerable<Daily_Date> data, IEnumerable<DO_RoomAvailability> roomAvailabilities, int calendarId, int userId)
        {

            List<DO_RoomReplacement> output = new List<DO_RoomReplacement>();

            foreach (var date in data)
            {
                if (date.RoomReplacements != null)
                {
                    output = RoomReplacement.Map(date.RoomReplacements, output, roomAvailabilities, calendarId, DateTime.FromOADate(date.Date), userId).ToList();
                }
            }

            return output;
        }

    }
}
