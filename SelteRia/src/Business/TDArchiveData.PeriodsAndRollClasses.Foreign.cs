/*
 * Returns archived roll classes for a user group rather than for one calendar. The group's active
 * members are followed through their calendar access to those calendars' archives, and each
 * archive's period decides whether it is currently open. Both overloads build the same query; one
 * pages it by roll class ID and the other returns it in full. Each awaits
 * RequireAccessToUserGroups before opening a TDSContext on the primary connection, and wraps the
 * results in TDS_RollClassesArchive objects while that context is alive.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        /// <summary>
        /// Group overload: roll classes are drawn from the calendars that active members of the
        /// group can access, not from a single calendar.
        /// </summary>
        public static async Task<IEnumerable<TDS_RollClassesArchive>> GetRollClassArchives(int groupId, int page, int pageSize, int userId)
        {
            // The group access check is awaited before the context is created, so the join below
            // runs only after the check completes.
            await DataAccessSecurity.RequireAccessToUserGroups(groupId, userId);

            // Collects the wrapped roll classes for the requested page.
            List<TDS_RollClassesArchive> a = new List<TDS_RollClassesArchive>();

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // An archive period counts only if it has started. It must also either not have ended
            // yet, or have an extension date for that user that is still in the future. The
            // current time is read inside the query.
            foreach (Archive_RollClass b in (from pq in context.Archive_RollClasses.Join(context.EmployeeAccess_Groups.Where((GroupEmployees_FB eag) => eag.IsActive && eag.GroupID == groupId).Join(context.EmployeeAccess_Calendars, (GroupEmployees_FB eag) => eag.UserID, (EmployeeAccess_Calendars ac) => ac.UserID, (eag, ac) => new { eag, ac }).Join(context.Calendar, param => param.ac.CalendarID, (Calendar b) => b.ID, (param, b) => new { param, b })
                                                                                     .Distinct()
                                                                                     .Join(context.Archive_TDs, param => param.b.ID, (Archive_TD a) => a.CalendarID, (param, a) => new { param, a })
                                                                                     .Join(context.Archive_Periods, param => param.a.Archive_PeriodID, (Archive_Period ap) => ap.ID, (param, ap) => new
                                                                                     {
                                                                                         param = param.param,
                                                                                         a = param.a,
                                                                                         ap = ap,
                                                                                         pp = context.PP_UserPeriods.FirstOrDefault(pp => pp.PeriodID == ap.PeriodID && pp.UserID == param.param.param.ac.UserID)
                                                                                     })
                                               .Where(param => param.ap.StartDate < DateTime.Now &&
                                                      (param.ap.EndDate >= DateTime.Now || (param.pp != null && param.pp.ArchiveExtentionDate != null && param.pp.ArchiveExtentionDate >= DateTime.Now))), p => p.Archive_TDID, q => q.a.ID, (p, q) => new { p, q })
                         where (from eph in pq.q.ap.EmployeesArchiveHoursCalcs.Where(eph => eph.EmployeeID == pq.p.UserID && eph.IsActive)
                                select eph
                            ).Count() > 0 || (from eph in pq.q.ap.EmployeesArchivePPCalcs.Where(eph => eph.EmployeeID == pq.p.UserID && eph.IsActive)
                                              select eph
                            ).Count() > 0
                         select new
                         {
                             // After the join, a roll class is kept only if its user has at least
                             // one active hours or PP calculation row in that archive period.
                             p = pq.p,
                             a = pq.q.a
                         })
                .OrderBy(pa => pa.p.ID)
                .Select(pa => pa.p)
                .Skip(page * pageSize).Take(pageSize))
                a.Add(new TDS_RollClassesArchive(b));

            // Returns one page, ordered by roll class ID, with the same zero-based page arithmetic
            // as the calendar overloads.
            return a;
        }

        /// <summary>
        /// Unpaged group overload. Its filter matches the paged version.
        /// </summary>
        public static async Task<IEnumerable<TDS_RollClassesArchive>> GetRollClassArchives(int groupId, int userId)
        {
            // Same group access check as the paged overload, awaited before any query runs.
            await DataAccessSecurity.RequireAccessToUserGroups(groupId, userId);

            // Collects every wrapped roll class that matches, with no paging.
            List<TDS_RollClassesArchive> a = new List<TDS_RollClassesArchive>();

            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // The join runs from active group members to their calendar access rows, then to
            // calendars (with Distinct applied), then to those calendars' archives and each
            // archive's period. The member's PP_UserPeriods row for that period is attached as pp,
            // or null if there is none. Roll classes are then joined to archives on Archive_TDID.
            // For example, a period that started last month and ended yesterday is kept only if pp
            // exists and its ArchiveExtentionDate is still ahead of DateTime.Now.
            foreach (Archive_RollClass b in (from pq in context.Archive_RollClasses.Join(context.EmployeeAccess_Groups.Where((GroupEmployees_FB eag) => eag.IsActive && eag.GroupID == groupId).Join(context.EmployeeAccess_Calendars, (GroupEmployees_FB eag) => eag.UserID, (EmployeeAccess_Calendars ac) => ac.UserID, (eag, ac) => new { eag, ac }).Join(context.Calendar, param => param.ac.CalendarID, (Calendar b) => b.ID, (param, b) => new { param, b })
                                                                                     .Distinct()
                                                                                     .Join(context.Archive_TDs, param => param.b.ID, (Archive_TD a) => a.CalendarID, (param, a) => new { param, a })
                                                                                     .Join(context.Archive_Periods, param => param.a.Archive_PeriodID, (Archive_Period ap) => ap.ID, (param, ap) => new
                                                                                     {
                                                                                         param = param.param,
                                                                                         a = param.a,
                                                                                         ap = ap,
                                                                                         pp = context.PP_UserPeriods.FirstOrDefault(pp => pp.PeriodID == ap.PeriodID && pp.UserID == param.param.param.ac.UserID)
                                                                                     })
                                               .Where(param => param.ap.StartDate < DateTime.Now &&
                                                      (param.ap.EndDate >= DateTime.Now || (param.pp != null && param.pp.ArchiveExtentionDate != null && param.pp.ArchiveExtentionDate >= DateTime.Now))), p => p.Archive_TDID, q => q.a.ID, (p, q) => new { p, q })
                         where (from eph in pq.q.ap.EmployeesArchiveHoursCalcs.Where(eph => eph.EmployeeID == pq.p.UserID && eph.IsActive)
                                select eph
                            ).Count() > 0 || (from eph in pq.q.ap.EmployeesArchivePPCalcs.Where(eph => eph.EmployeeID == pq.p.UserID && eph.IsActive)
                                              select eph
                            ).Count() > 0
                         select new
                         {
                             // p is the roll class and a is its archive. Only p is kept by the
                             // Select after the ordering, so a is not part of the result.
                             p = pq.p,
                             a = pq.q.a
                         })
                .OrderBy(pa => pa.p.ID)
                .Select(pa => pa.p)
                        )
                a.Add(new TDS_RollClassesArchive(b));

            // Returns every matching roll class, ordered by ID.
            return a;
        }
    }
}
