/*
 * Reads archived timeframes for a user after an access check: one record by ID, a page of the
 * records in a calendar's valid archives, or every such record grouped by date. Each method checks
 * access before it opens a context on the primary connection, and wraps each database row in a
 * TimeframeArchive.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// 通过ID获取已存归档日程信息
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public async Task<TimeframeArchive> GetArchivedTimeframe(int itemId, int userId)
        {
            // Access is checked against the timeframe archive record itself rather than a
            // calendar, before any query is run.
            await DataAccessSecurity.CheckTimeframeArchiveAccess(itemId, userId);  // 权限检查

            using var context = new TDSContext(TDSContext.ConnectionType.Primary);
            return new TimeframeArchive(context.Archive_Timeframes.FirstOrDefault(p => p.Id == itemId));
        }

        /// <summary>
        /// 获取所有日程存档
        /// </summary>
        /// <param name="calendarId"></param>
        /// <returns>分页的日程记录</returns>
        public async Task<IEnumerable<TimeframeArchive>> GetPagedArchivedAllTimeframes(int calendarId, int userId, int? pageIndex, int? pageSize)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var result = new List<TimeframeArchive>();
            using var context = new TDSContext(TDSContext.ConnectionType.Primary);
            // Joining to the calendar's valid archives keeps only timeframes of those archives;
            // ordering by timeframe Id and then archive ID gives Skip and Take a fixed order.
            var datas = context.Archive_Timeframes
                .Join(
                    GetValidArchives(calendarId, context),
                    t => t.Archive_TDID,
                    r => r.ID,
                    (t, r) => new { t, r })
                .OrderBy(x => x.t.Id)
                .ThenBy(x => x.r.ID);

            // When pageIndex or pageSize is null the product is null and no rows are skipped; with
            // pageIndex 2 and pageSize 25, rows 51 to 75 are returned.
            result = await datas.Skip(pageIndex * pageSize ?? 0).Take(pageSize ?? -1).Select(x => new TimeframeArchive(x.t)).ToListAsync();

            return result;
        }

        /// <summary>
        /// 获取当前有效的Archiving Teacher Duty
        /// </summary>
        /// <returns></returns>
        public async Task<Dictionary<DateTime, IEnumerable<TimeframeArchive>>> GetArchivedAllTimeframes(int calendarId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary);

            var validArchives = GetValidArchives(calendarId, context);

            List<TimeframeArchive> records = new List<TimeframeArchive>();

            // Any runs one query on the archives and the foreach runs it again, and each archive
            // then gets its own timeframe query.
            if (validArchives.Any())
            {
                foreach (var archive in validArchives)
                {
                    var timeframes = context.Archive_Timeframes.Where(t => t.Archive_TDID == archive.ID && !(t.Period.Day.IsSplit));  // split day 虚拟的双周轮值记录不考虑

                    if (timeframes != null && timeframes.Any())
                    {
                        foreach (var timeframe in timeframes)
                        {
                            var record = new TimeframeArchive(timeframe);
                            records.Add(record);
                        }
                    }
                }
            }

            // Records are grouped by their Date, and the groups are added newest first, each date
            // mapping to its timeframes.
            return records.GroupBy(p => p.Date).OrderByDescending(p => p.Key).ToDictionary(p => p.Key, p => p.AsEnumerable());
        }
    }
}
