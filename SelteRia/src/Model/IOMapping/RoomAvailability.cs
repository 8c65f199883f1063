/*
 * Converts room availability entries between the import shape and database records, in both
 * directions. Import matches the reason by code and works out the timeframe order number from
 * period or yard-duty codes through asynchronous calendar lookups. The list overloads await one
 * item at a time and keep input order. Export recovers period and session codes and the period's
 * position from archived lookup lists, and leaves the archive fields blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class RoomAvailability
    {
        public Guid? RoomAvailableID { get; set; }

        public string PeriodCode { get; set; }
        public int PeriodNo { get; set; }
        public string YardDutySessionCode { get; set; }
        public bool Precedes { get; set; }
        public int SessionNo { get; set; }
        public string RoomCode { get; set; }
        public int? TimeframeOrderNo { get; set; }
        public bool Available { get; set; }
        /// <summary>
        /// A Guid from the import data's own reason list; database records hold an int id instead,
        /// matched through the reason Code.
        /// </summary>
        public Guid RoomAvailablityReasonID { get; set; }

        public string ArchiveTimetableReference { get; set; }
        /// <summary>
        /// The mappers here only ever set this to 0, and ArchiveTimetableReference to an empty
        /// string.
        /// </summary>
        public int ArchiveErrorType { get; set; }

        #region Regular Functions

        public static async Task<DO_RoomAvailability> Map(RoomAvailability data, IEnumerable<RoomAvailabilityReason> dataReasons, IEnumerable<DO_RoomAvailabilityReason> availabilityReasons, int calendarId, DateTime date, int userId)
        {
            // Finds the import reason with this Guid, then the database reason sharing its Code.
            // With no match FirstOrDefault yields 0, and with several the first wins.
            int reasonId =
                  (from a in availabilityReasons
                   join b in dataReasons on a.Code equals b.Code
                   where b.RoomAvailabilityReasonID == data.RoomAvailablityReasonID
                   select a.Id).FirstOrDefault();

            // Fetched before the choice below, because both translation calls need the day code.
            string dayCode = await TDArchiveData.GetDayCode(calendarId, date, userId);

            // A TimeframeOrderNo already present is kept as is. Otherwise a non-empty PeriodCode
            // is translated as a period code with 0 and false. A null or empty one falls back to
            // the yard-duty session code, SessionNo and Precedes; for example, a null order number
            // with PeriodCode "" takes the yard-duty path.
            return new DO_RoomAvailability()
            {
                CalendarID = calendarId,
                Date = date,
                TimeframeOrderNo = data.TimeframeOrderNo ?? (data.PeriodCode != null && data.PeriodCode.Length > 0 ? await TDArchiveData.Timeframes_TranslateDayPeriodCodes(calendarId, date, dayCode, data.PeriodCode, 0, false) : await TDArchiveData.Timeframes_TranslateDayYardDutySessionCodes(calendarId, date, dayCode, data.YardDutySessionCode, data.SessionNo, data.Precedes)),
                RoomCode = data.RoomCode,
                RoomAvailabilityReasonID = reasonId,
                Available = data.Available,
                CreatedBy = userId,
                EditedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            };
        }

        public static RoomAvailability Map(DO_RoomAvailability data, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, Dictionary<Guid, int> roomAvailablityResonIdLookup)
        {
            // The first timeframe at this order number that refers to a yard-duty session gives
            // the session, or null when none does.
            var session = (from a in timeframeLookup
                           join b in yardDutyLookup on a.YardDutySessionId equals b.ID
                           where a.Order == data.TimeframeOrderNo
                           select b)
                          .FirstOrDefault();

            // The left join keeps periods with no timeframe. A period matches when its timeframe
            // has this order number or when it is the session's own period. Without a session, the
            // comparison is against 0.
            var period = (from a in periodLookup
                          join b in timeframeLookup on a.ID equals b.PeriodId into b2
                          from b in b2.DefaultIfEmpty()
                          where b?.Order == data.TimeframeOrderNo || a.ID == (session?.PeriodID ?? 0)
                          select a)
                           .FirstOrDefault();

            // PeriodNo is the period's 1-based place in periodLookup sorted by DayOrder, then
            // Order; a period third in that order gets 3, and no period gives 0. Precedes defaults
            // to true without a session. The reason Guid comes from a reverse search of the
            // dictionary by value, and gives Guid.Empty when no entry matches.
            return new RoomAvailability()
            {
                RoomCode = data.RoomCode,
                PeriodCode = period?.Code ?? "",
                PeriodNo = period != null ? periodLookup.OrderBy(x => x.DayOrder).ThenBy(x => x.Order).ToList().IndexOf(period) + 1 : 0,
                YardDutySessionCode = session?.Code ?? "",
                SessionNo = session?.SessionNo ?? 0,
                Precedes = session?.Precedes ?? true,
                TimeframeOrderNo = data.TimeframeOrderNo,
                RoomAvailablityReasonID = roomAvailablityResonIdLookup.Where(x => x.Value == data.RoomAvailabilityReasonID).FirstOrDefault().Key,
                Available = data.Available,
                ArchiveTimetableReference = "",
                ArchiveErrorType = 0,
            };
        }

        public static async Task<IEnumerable<DO_RoomAvailability>> Map(IEnumerable<RoomAvailability> data, IEnumerable<RoomAvailabilityReason> dataReasons, IEnumerable<DO_RoomAvailabilityReason> availabilityReasons, int calendarId, DateTime date, int userId)
        {
            List<DO_RoomAvailability> result = new List<DO_RoomAvailability>();

            foreach (var item in data)
            {
                result.Add(await RoomAvailability.Map(item, dataReasons, availabilityReasons, calendarId, date, userId));
            }

            return result;
        }

        /// <summary>
        /// Item.Date is an OLE Automation day number turned into a DateTime. Dates whose
        /// RoomAvailables is null are skipped, and the rest are appended in date order.
        /// </summary>
        public static async Task<IEnumerable<DO_RoomAvailability>> Map(IEnumerable<Daily_Date> data, IEnumerable<RoomAvailabilityReason> dataReasons, IEnumerable<DO_RoomAvailabilityReason> availabilityReasons, int calendarId, int userId)
        {
            List<DO_RoomAvailability> result = new List<DO_RoomAvailability>();

            foreach (var item in data)
            {
                if (item.RoomAvailables != null)
                {
                    result.AddRange(await RoomAvailability.Map(item.RoomAvailables, dataReasons, availabilityReasons, calendarId, DateTime.FromOADate(item.Date), userId));
                }
            }

            return result;
        }

        /// <summary>
        /// The same per-item export applied in input order, with the same lookups shared by every
        /// item.
        /// </summary>
        public static IEnumerable<RoomAvailability> Map(IEnumerable<DO_RoomAvailability> data, IEnumerable<TimeframeArchive> timeframeLookup, IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup, Dictionary<Guid, int> roomAvailablityResonIdLookup)
        {
            List<RoomAvailability> result = new List<RoomAvailability>();

            foreach (var item in data)
            {
                result.Add(RoomAvailability.Map(item, timeframeLookup, periodLookup, yardDutyLookup, roomAvailablityResonIdLookup));
            }

            return result;
        }

        #endregion
    }
}
