/*
 * Reads archived meeting-unavailability rows and archived meetings, either in full or one page at
 * a time. Each method first awaits an access check on the archive or calendar, then opens its own
 * primary-connection context. It finds each row's archive by joining the unavailability row to its
 * archived meeting, or, for the calendar-and-date variants, matches against the archives that
 * GetValidArchives yields. Results are ordered, so repeated page requests see a stable sequence,
 * and each entity is wrapped in a model object.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;
using System;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using static SelteRia.Business.DataAccessSecurity;
using SelteRia.Model.TDArchive;
using System.Linq.Expressions;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public static async Task<int> GetMeetingUnavailablesArchiveCount(int tdArchiveId, int userId)
        {
            // The access check is awaited before the context is created, so no query starts until
            // it has completed.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            using var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            // Uses the same join and archive filter as the paged overload below, so this total
            // matches the rows that paging walks through.
            return context.Archive_MeetingUnavailables
                .Join(context.Archive_Meetings, p => p.MeetingID, q => q.ID, (p, q) => new { p, q })
                .Where(q => q.q.Archive_TDID.Equals(tdArchiveId))
                .OrderBy(p => p.p.MeetingID)
                .ThenBy(p => p.p.PeriodID)
                .Select(p => p.p)
                .Count();
        }

        public static async Task<IEnumerable<TDS_MeetingUnavailablesArchive>> GetMeetingUnavailablesArchive(int tdArchiveId, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);
            var meetingUnavailables = new List<TDS_MeetingUnavailablesArchive>();
            using var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            // Rows are sorted by MeetingID, then PeriodID, before skipping, and page is
            // zero-based; for example, page 2 with pageSize 25 skips 50 rows and returns rows 51
            // to 75.
            foreach (var meetingUnavailable in context.Archive_MeetingUnavailables
                .Join(context.Archive_Meetings, p => p.MeetingID, q => q.ID, (p, q) => new { p, q })
                .Where(q => q.q.Archive_TDID.Equals(tdArchiveId))
                .OrderBy(p => p.p.MeetingID)
                .ThenBy(p => p.p.PeriodID)
                .Select(p => p.p)
                .Skip(page * pageSize)
                .Take(pageSize))
            {
                // The query is enumerated inside the using scope, so the context is still open
                // while each row is read and wrapped.
                meetingUnavailables.Add(new TDS_MeetingUnavailablesArchive(meetingUnavailable));
            }
            return meetingUnavailables;
        }

        public static async Task<IEnumerable<TDS_MeetingUnavailablesArchive>> GetMeetingUnavailablesArchive(int calendarId, DateTime date, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var meetingUnavailables = new List<TDS_MeetingUnavailablesArchive>();
            using var context = new TDSContext(TDSContext.ConnectionType.Primary, true);
            foreach (var meetingUnavailable in context.Archive_MeetingUnavailables
                .Join(context.Archive_Meetings, p => p.MeetingID, q => q.ID, (p, q) => new { p, q })
                .Where(q => GetValidArchives(calendarId, date, context, false).Any(a => a.ID == q.q.Archive_TDID))
                .OrderBy(p => p.p.MeetingID)
                .ThenBy(p => p.p.PeriodID)
                .Select(p => p.p))
            {
                meetingUnavailables.Add(new TDS_MeetingUnavailablesArchive(meetingUnavailable));
            }
            return meetingUnavailables;
        }

        public static async Task<IEnumerable<TDS_MeetingUnavailablesArchive>> GetMeetingUnavailablesArchive(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var meetingUnavailables = new List<TDS_MeetingUnavailablesArchive>();
            using var context = new TDSContext(TDSContext.ConnectionType.Primary, true);
            // Same filter and ordering as the unpaged calendar overload, with the zero-based page
            // window applied after sorting.
            foreach (var meetingUnavailable in context.Archive_MeetingUnavailables
                .Join(context.Archive_Meetings, p => p.MeetingID, q => q.ID, (p, q) => new { p, q })
                .Where(q => GetValidArchives(calendarId, date, context, false).Any(a => a.ID == q.q.Archive_TDID))
                .OrderBy(p => p.p.MeetingID)
                .ThenBy(p => p.p.PeriodID)
                .Select(p => p.p)
                .Skip(page * pageSize)
                .Take(pageSize))
            {
                meetingUnavailables.Add(new TDS_MeetingUnavailablesArchive(meetingUnavailable));
            }
            return meetingUnavailables;
        }

        public static async Task<IEnumerable<TDS_MeetingsArchive>> GetMeetingsArchive(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
            var meetings = new List<TDS_MeetingsArchive>();
            using var context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);
            // Meetings are joined directly to the valid archives on their archive ID, with no
            // unavailability table involved, and ordered by meeting ID so that pages are stable.
            foreach (var meeting in context.Archive_Meetings
                .Join(GetValidArchives(calendarId, date, context, false), p => p.Archive_TDID, q => q.ID, (p, q) => new { p, q })
                .OrderBy(p => p.p.ID)
                .Select(p => p.p)
                .Skip(page * pageSize)
                .Take(pageSize))
            {
                meetings.Add(new TDS_MeetingsArchive(meeting));
            }
            return meetings;
        }
    }
}
