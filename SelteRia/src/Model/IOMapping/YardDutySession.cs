/*
 * Converts yard duty sessions in both directions between the in-memory model and the archive
 * record type. Single-item methods copy fields one for one; the list methods resolve each period
 * through a lookup dictionary, from archive int to Guid when loading and from Guid to archive int
 * when archiving. Loading keeps the stored Order, while archiving renumbers Order from 1 in input
 * order.
 */
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping
{
    public class YardDutySession
    {
        public Guid MyGuid { get; set; }
        public Guid PeriodID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool Precedes { get; set; }
        public int Load { get; set; }
        public int SessionNo { get; set; }
        public int Order { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }

        /// <summary>
        /// The period comes from the caller's Guid, not the archive's int PeriodID. A row with no
        /// SessionKey gets a fresh Guid, so each load of that row yields a different identity.
        /// </summary>
        public static YardDutySession MapYardDutySessions(TDS_YardDutySessionsArchive yardDutySession, Guid periodId)
        {
            return new YardDutySession
            {
                PeriodID = periodId,
                Code = yardDutySession.Code,
                Name = yardDutySession.Name,
                SessionNo = yardDutySession.SessionNo,
                Precedes = yardDutySession.Precedes,
                Load = (int)yardDutySession.Load,
                MyGuid = yardDutySession.SessionKey ?? Guid.NewGuid(),
                Order = yardDutySession.Order,
                StartTime = yardDutySession.StartTime,
                EndTime = yardDutySession.EndTime
            };
        }

        public static IEnumerable<YardDutySession> MapYardDutySessions(IEnumerable<TDS_YardDutySessionsArchive> yardDutySessions, Dictionary<int, Guid> periodIdLookup)
        {
            var ret = new List<YardDutySession>();

            foreach (var item in yardDutySessions)
            {
                // The indexer throws KeyNotFoundException if a row's PeriodID is absent from the
                // lookup, stopping the whole mapping.
                ret.Add(MapYardDutySessions(item, periodIdLookup[item.PeriodID]));
            }

            return ret;
        }

        /// <summary>
        /// MyGuid is stored as SessionKey, so a later load restores the same identity. The Order
        /// copied here is overwritten by the list overload.
        /// </summary>
        public static TDS_YardDutySessionsArchive MapArchiveYardDutySessions(YardDutySession yardDutySession, int tdArchiveId, int periodId)
        {
            return new TDS_YardDutySessionsArchive
            {
                TDArchiveID = tdArchiveId,
                PeriodID = periodId,
                Code = yardDutySession.Code,
                Name = yardDutySession.Name,
                SessionNo = yardDutySession.SessionNo,
                Precedes = yardDutySession.Precedes,
                Load = yardDutySession.Load,
                SessionKey = yardDutySession.MyGuid,
                Order = yardDutySession.Order,
                StartTime = yardDutySession.StartTime,
                EndTime = yardDutySession.EndTime
            };
        }

        public static IEnumerable<TDS_YardDutySessionsArchive> MapArchiveYardDutySessions(IEnumerable<YardDutySession> yardDutySessions, int tdArchiveId, Dictionary<Guid, int> periodIdLookup)
        {
            var ret = new List<TDS_YardDutySessionsArchive>();
            var i = 1;

            foreach (var item in yardDutySessions)
            {
                // A PeriodID missing from the lookup throws KeyNotFoundException.
                var arch = MapArchiveYardDutySessions(item, tdArchiveId, periodIdLookup[item.PeriodID]);
                // Order is replaced by position, so sessions stored with orders 5, 2, 9 are
                // archived as 1, 2, 3 in the order given.
                arch.Order = i++;
                ret.Add(arch);
            }

            return ret;
        }
    }
}
