/*
 * Reads archived teacher-duty data for one calendar, keeping only rows joined to the archives that
 * GetValidArchives yields for that calendar. One method lists archived teachers after an access
 * check. The other returns the order number of the first matching archived timeframe.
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
        /// 获取当前日历的Teacher Duty
        /// </summary>
        /// <param name="calendarId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<TDS_TeachersArchive>> GetArchivedTeachers(int calendarId, int userId)
        {
            // The access check runs before any database context is opened.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);  // 权限检查
            var result = new List<TDS_TeachersArchive>();
            using var context = new TDSContext(TDSContext.ConnectionType.Primary);
            var teachers = context.Archive_Teachers;

            var validArchives = GetValidArchives(calendarId, context);

            // The join keeps only teachers whose Archive_TDID is the ID of a valid archive, and
            // sorting by ID keeps the output order stable.
            foreach (var teacher in from p in teachers
                                    join q in validArchives on p.Archive_TDID equals q.ID
                                    orderby p.ID
                                    select p)
            {
                result.Add(new TDS_TeachersArchive(teacher));
            }
            return result;
        }

        /// <summary>
        /// 获取符合日期、时段和场次的第一条Final存档日程的顺序号
        /// </summary>
        public async Task<int> GetFirstTimeframeOrder(int calendarId, DateTime date, string dayCode, string periodCode, int sessionNo, bool isYardDuty)
        {
            int result = 0;
            using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // For yard duty, day, period and sessionNo are matched through YardDutySession;
                // otherwise only day and period are matched through Period, and sessionNo is
                // ignored. Among the matches, the row with the lowest Id supplies the Order.
                result = await (from p in context.Archive_Timeframes
                                join q in GetValidArchives(calendarId, date, context, false) on p.Archive_TDID equals q.ID
                                orderby p.Id
                                where (isYardDuty && p.YardDutySession.Period.Day.Code.Equals(dayCode) && p.YardDutySession.Period.Code.Equals(periodCode) && p.YardDutySession.SessionNo.Equals(sessionNo))
                                   || (!isYardDuty && p.Period.Day.Code.Equals(dayCode) && p.Period.Code.Equals(periodCode))
                                select p.Order).FirstOrDefaultAsync();
            }
            // When no timeframe matches, FirstOrDefaultAsync gives 0, so 0 means none found.
            return result;
        }
    }
}
