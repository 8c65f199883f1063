/*
 * Read-only queries over archived meeting-teacher attendance rows, each starting with an awaited
 * access check before a Primary TDSContext is opened. The archive queries join rows to their
 * archive meeting (or archive teacher), order them by MeetingID then TeacherID and page with
 * Skip(page * pageSize).Take(pageSize), so pages are zero-based. Each returned row is wrapped in a
 * TDS_MeetingTeachersArchive. The count method filters the same set that GetMeetingTeachersArchive
 * pages, so the two can be paired to work out the number of pages.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
        public partial class TDArchiveData
        {
            #region readonly operation
            public async Task<int> GetMeetingTeachersArchiveCount(int tdArchiveId, int userId)
            {
                // The check is awaited before the context is created, so no query runs until it
                // has completed.
                await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // The ordering has no effect on the count. It only mirrors the paged query.
                    return context.Archive_MeetingTeachers.Join(context.Archive_Meetings, p => p.MeetingID, q => q.ID, (p, q) => new { p, q })
                        .Where(h => h.q.Archive_TDID.Equals(tdArchiveId))
                        .OrderBy(h => h.p.MeetingID).ThenBy(h => h.p.TeacherID)
                        .Select(h => h.p)
                        .Count();
                }
            }

            public async Task<IEnumerable<TDS_MeetingTeachersArchive>> GetMeetingTeachersArchive(int tdArchiveId, int page, int pageSize, int userId)
            {
                await DataAccessSecurity.CheckTDArchivesAccessAsync(tdArchiveId, userId);

                List<TDS_MeetingTeachersArchive> meetingTeachersArchiveList = new List<TDS_MeetingTeachersArchive>();
                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                    // Worked example for paging: page 2 with pageSize 20 skips 40 rows and returns
                    // rows 41 to 60.
                    IEnumerable<Archive_MeetingTeacher> archiveMeetingTeacher = context.Archive_MeetingTeachers.Join(context.Archive_Meetings, p => p.MeetingID, q => q.ID, (p, q) => new { p, q })
                        .Where(h => h.q.Archive_TDID.Equals(tdArchiveId))
                        .OrderBy(h => h.p.MeetingID).ThenBy(h => h.p.TeacherID)
                        .Select(h => h.p)
                        .Skip(page * pageSize).Take(pageSize);
                    // The query is deferred, so it is enumerated here, inside the using block,
                    // while the context is still open.
                    foreach (Archive_MeetingTeacher item in archiveMeetingTeacher)
                        meetingTeachersArchiveList.Add(new TDS_MeetingTeachersArchive(item));
                }
                return meetingTeachersArchiveList;
            }

            public async Task<IEnumerable<TDS_MeetingTeachersArchive>> GetMeetingTeachersByTeacherArchive(int teacherId, int page, int pageSize, int userId)
            {
                await DataAccessSecurity.CheckTeachersArchiveAccess(teacherId, userId);

                List<TDS_MeetingTeachersArchive> meetingTeachersArchiveList = new List<TDS_MeetingTeachersArchive>();
                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                // The join to Archive_Teachers keeps only rows whose TeacherID equals teacherId
                // and that also have a matching archive teacher row.
                IEnumerable<Archive_MeetingTeacher> archiveMeetingTeacher = context.Archive_MeetingTeachers.Join(context.Archive_Teachers, p => p.TeacherID, q => q.ID, (p, q) => new { p, q })
                        .Where(h => h.q.ID.Equals(teacherId))
                        .OrderBy(h => h.p.MeetingID).ThenBy(h => h.p.TeacherID)
                        .Select(h => h.p)
                        .Skip(page * pageSize).Take(pageSize);
                    foreach (Archive_MeetingTeacher item in archiveMeetingTeacher)
                        meetingTeachersArchiveList.Add(new TDS_MeetingTeachersArchive(item));
                }
                return meetingTeachersArchiveList;
            }

            public async Task<IEnumerable<TDS_MeetingTeachersArchive>> GetMeetingTeachersByCalendarDateArchive(int calendarId, DateTime date, int page, int pageSize, int userId)
            {

                await DataAccessSecurity.CheckTDArchivesAccessAsync(calendarId, userId);

                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary))
                {
                // Finds the teachers who have a meeting in the calendar's archive in effect on the
                // day. It then returns all of their attendance rows, not only that archive's.
                // A teacher with two meetings that day gets all their rows twice.
                Archive_MeetingTeacher[] archiveMeetingTeachers = await context.Archive_MeetingTeachers.Join(context.Archive_Meetings, p => p.MeetingID, q => q.ID, (p, q) => new { p, q })
                        .Where(h => GetValidArchives(calendarId, date, context, false).Any(a => a.ID == h.q.Archive_TDID))
                        .Select(h => h.p.TeacherID)
                        .Join(context.Archive_MeetingTeachers, p => p, q => q.TeacherID, (p, q) => q)
                        .ToArrayAsync();

                List<TDS_MeetingTeachersArchive> meetingTeachersList = new List<TDS_MeetingTeachersArchive>();

                // This join runs in memory on the fetched array. It expands each row to every row
                // of the same meeting. Grouping by (TeacherID, MeetingID) then keeps one row per
                // pair. For example, if teacher 5 attended meetings 10 and 11 and teacher 7
                // attended meeting 10, the result holds (5,10), (7,10) and (5,11) once each.
                Archive_MeetingTeacher[] archiveMeetingTeachersData = archiveMeetingTeachers
                    .Join(context.Archive_MeetingTeachers, p => p.MeetingID, q => q.MeetingID, (p, q) => new { p, q })
                    .GroupBy(h => new { h.q.TeacherID, h.q.MeetingID })
                    .Select(h => h.First().q).ToArray();
                // Ordering and paging are applied after de-duplication, so page boundaries are
                // counted over distinct teacher-meeting pairs.
                foreach (Archive_MeetingTeacher item in archiveMeetingTeachersData.OrderBy(h => h.MeetingID).ThenBy(h => h.TeacherID).Skip(page * pageSize).Take(pageSize))
                    meetingTeachersList.Add(new TDS_MeetingTeachersArchive(item));
                return meetingTeachersList;
            }
            }
            #endregion
        }
    }
