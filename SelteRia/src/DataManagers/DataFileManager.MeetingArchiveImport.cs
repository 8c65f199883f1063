/*
 * Brings the archived meetings for one archive ID into line with an imported set, handling
 * meetings first and then their period allocations, teacher links and unavailable periods. Each
 * stage deduplicates its input and left-joins it against the rows already stored for the archive.
 * It then updates matches, adds new rows, removes stored rows with no import counterpart, and
 * saves. The meeting stage must save first because it builds the guid-to-ID map that every later
 * stage uses to translate imported meeting guids. Period and teacher guids are translated through
 * lookups read from the archive's own period and teacher tables.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.IOMapping;
using System.Transactions;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using WebPush;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {
        /// <summary>
        /// Imported link rows refer to meetings, periods and teachers by guid, while archive rows
        /// store integer IDs; tdArchiveId scopes every query against stored rows.
        /// </summary>
        protected async System.Threading.Tasks.Task ProcessImportMeetingsArchive(IEnumerable<Meeting> importArchiveMeetings, IEnumerable<MeetingAllocation> importArchiveMeetingAllocations, 
            IEnumerable<MeetingTeacher> importArchiveMeetingTeachers, IEnumerable<MeetingUnavailable> importArchiveMeetingUnavailables, int tdArchiveId)
        {
            // Grouping keeps each guid at its first position but uses the last record with that
            // guid, so for inputs A(g1), B(g2), C(g1) the list is C, B, and C later gets Order 1.
            var meetingList = importArchiveMeetings.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();
            // Link rows are deduplicated the same way on their pair of keys, with later duplicates
            // winning.
            var meetingAllocationList = importArchiveMeetingAllocations.GroupBy(a => new { a.MeetingID, a.PeriodID }).Select(b => b.Last()).ToList();
            var meetingTeacherList = importArchiveMeetingTeachers.GroupBy(a => new { a.MeetingID, a.TeacherID }).Select(b => b.Last()).ToList();
            var meetingUnavailableList = importArchiveMeetingUnavailables.GroupBy(a => new { a.MeetingID, a.PeriodID }).Select(b => b.Last()).ToList();

            // Meetings

            Dictionary<Guid, int> result = new Dictionary<Guid, int>();

            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // The timeout is in seconds and covers every load and save that follows on this
                // context.
                db.Database.SetCommandTimeout(300);

                // This list is materialised so the deferred diffQuery, which is enumerated three
                // times, joins against the same tracked objects each time.
                var existing = db.Archive_Meetings.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();

                // This is a left outer join on guid against the first stored row for each Key: q
                // is null for new meetings, and idx is the 1-based position in the deduplicated
                // list, used as Order.
                var diffQuery = meetingList.GroupJoin(existing.GroupBy(r => r.Key).Select(r => r.First()), p => p.MyGuid, q => q.Key, (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a.p, q, idx = meetingList.IndexOf(a.p) + 1 });

                foreach (var item in diffQuery.Where(p => p.q != null))
                {
                    item.q.Code = item.p.Code;
                    item.q.Name = item.p.Name;
                    // Casting before dividing keeps the fraction, so an imported Load of 250 is
                    // stored as 2.5.
                    item.q.Load = (decimal)item.p.Load / 100;
                    item.q.Order = item.idx;
                }

                // Rows added here have no ID until the save below assigns one.
                db.Archive_Meetings.AddRange(diffQuery.Where(p => p.q == null).Select(p => new DBData.Primary.Model.Archive_Meeting
                {
                    Code = p.p.Code,
                    Name = p.p.Name,
                    Load = (decimal)p.p.Load / 100,
                    Order = p.idx,
                    Key = p.p.MyGuid,
                    Archive_TDID = tdArchiveId
                }));

                //remove whats no longer here
                db.Archive_Meetings.RemoveRange(existing.GroupJoin(meetingList, p => p.Key, q2 => q2.MyGuid, (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q }).Where(a => a.q == null || !diffQuery.Where(r => r.q != null).Select(r => r.q).Contains(a.a.p)).Select(a => a.a.p));

                // The removal step above deletes stored meetings whose Key is not imported, plus
                // any further stored rows that share a Key, since only the first row per Key was
                // matched; saving now gives new meetings the IDs the map needs.
                await db.SaveChangesAsync();

                // Meeting link result
                foreach (var item in db.Archive_Meetings.Where(p => p.Archive_TDID.Equals(tdArchiveId)))
                {
                    // result translates each imported meeting guid to its archive meeting ID and
                    // is the only route from imported links to stored meetings in the stages
                    // below.
                    result.Add(item.Key.Value, item.ID);
                }

                // Meeting Allocation

                // pre-sort period ids
                var periodIdLookup = db.Archive_Periods.Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.PeriodKey != null).ToDictionary(p => p.PeriodKey.Value, q => q.ID);

                // Stored allocations are keyed by integer IDs, so imported links are translated
                // into the same shape for the join.
                var existingAllocations = db.Archive_MeetingAllocations.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();

                // Guids missing from result or periodIdLookup become -1, which matches no stored
                // row, and imports with an empty PeriodID guid are dropped entirely; for example,
                // a meeting guid mapped to 17 and a period guid mapped to 4 give the key {17, 4}.
                var diffQueryAllocations = meetingAllocationList.GroupJoin(existingAllocations,
                        p => new { MeetingID = result.ContainsKey(p.MeetingID) ? result[p.MeetingID] : -1, PeriodID = periodIdLookup.ContainsKey(p.PeriodID) ? periodIdLookup[p.PeriodID] : -1 },
                        q => new { q.MeetingID, q.PeriodID }, (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q }).Where(a => a.a.p.PeriodID != System.Guid.Empty).Select(a => new { p = a.a.p, q = a.q, idx = meetingAllocationList.IndexOf(a.a.p) + 1 });

                foreach (var item in diffQueryAllocations.Where(p => p.q != null))
                {
                    // For a matched row these lines recompute the same IDs the join used, so only
                    // Manual and Order actually change.
                    item.q.PeriodID = periodIdLookup.ContainsKey(item.p.PeriodID) ? periodIdLookup[item.p.PeriodID] : -1;
                    item.q.MeetingID = result.ContainsKey(item.p.MeetingID) ? result[item.p.MeetingID] : -1;
                    item.q.Manual = item.p.Manual;
                    item.q.Order = item.idx;
                }

                // Unresolved links are filtered after mapping, so an allocation whose meeting or
                // period guid is unknown is skipped rather than stored with -1.
                db.Archive_MeetingAllocations.AddRange(diffQueryAllocations.Where(p => p.q == null).Select(p => new DBData.Primary.Model.Archive_MeetingAllocation
                {
                    MeetingID = result.ContainsKey(p.p.MeetingID) ? result[p.p.MeetingID] : -1,
                    PeriodID = periodIdLookup.ContainsKey(p.p.PeriodID) ? periodIdLookup[p.p.PeriodID] : -1,
                    Manual = p.p.Manual,
                    Order = p.idx,
                    Archive_TDID = tdArchiveId,
                }).Where(q => q.MeetingID != -1 && q.PeriodID != -1));

                // A stored allocation is removed when its ID pair matches no translated import, or
                // when its only matches are imports with an empty PeriodID, since those are
                // excluded from diffQueryAllocations.
                db.Archive_MeetingAllocations.RemoveRange(existingAllocations.GroupJoin(meetingAllocationList,
                        p => new { p.MeetingID, p.PeriodID },
                        q2 => new { MeetingID = result.ContainsKey(q2.MeetingID) ? result[q2.MeetingID] : -1, PeriodID = periodIdLookup.ContainsKey(q2.PeriodID) ? periodIdLookup[q2.PeriodID] : -1 },
                        (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q }).Where(a => a.q == null || !diffQueryAllocations.Where(r => r.q != null).Select(r => r.q).Contains(a.a.p)).Select(a => a.a.p));

                // Each link table is saved right after its own diff.
                await db.SaveChangesAsync();

                // Meeting Teacher

                // pre-sort teacher ids
                var teacherIdLookup = db.Archive_Teachers.Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.TeacherKey != null).ToDictionary(p => p.TeacherKey.Value, q => q.ID);

                // Teacher links are scoped through their meeting's archive ID rather than a column
                // of their own.
                var existingTeachers = db.Archive_MeetingTeachers.Where(p => p.Meeting.Archive_TDID.Equals(tdArchiveId)).ToList();

                // This uses the same translated-key join as allocations, without the empty-guid
                // filter; teacher guids resolve through teacherIdLookup.
                var diffQueryTeachers = meetingTeacherList.GroupJoin(existingTeachers,
                        p => new { MeetingID = result.ContainsKey(p.MeetingID) ? result[p.MeetingID] : -1, TeacherID = teacherIdLookup.ContainsKey(p.TeacherID) ? teacherIdLookup[p.TeacherID] : -1 },
                        q => new { q.MeetingID, q.TeacherID }, (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a.p, q, idx = meetingTeacherList.IndexOf(a.p) + 1 });

                // Teacher links carry no Order or other payload, so a match only reassigns the IDs
                // it was joined on.
                foreach (var item in diffQueryTeachers.Where(p => p.q != null))
                {
                    item.q.TeacherID = teacherIdLookup.ContainsKey(item.p.TeacherID) ? teacherIdLookup[item.p.TeacherID] : -1;
                    item.q.MeetingID = result.ContainsKey(item.p.MeetingID) ? result[item.p.MeetingID] : -1;
                }

                // As with allocations, new teacher links are only added when both IDs resolved.
                db.Archive_MeetingTeachers.AddRange(diffQueryTeachers.Where(p => p.q == null).Select(p => new DBData.Primary.Model.Archive_MeetingTeacher
                {
                    MeetingID = result.ContainsKey(p.p.MeetingID) ? result[p.p.MeetingID] : -1,
                    TeacherID = teacherIdLookup.ContainsKey(p.p.TeacherID) ? teacherIdLookup[p.p.TeacherID] : -1,
                }).Where(q => q.MeetingID != -1 && q.TeacherID != -1));

                // Stored teacher links with no translated import match are removed.
                db.Archive_MeetingTeachers.RemoveRange(existingTeachers.GroupJoin(meetingTeacherList,
                        p => new { p.MeetingID, p.TeacherID },
                        q2 => new { MeetingID = result.ContainsKey(q2.MeetingID) ? result[q2.MeetingID] : -1, TeacherID = teacherIdLookup.ContainsKey(q2.TeacherID) ? teacherIdLookup[q2.TeacherID] : -1 },
                        (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q }).Where(a => a.q == null || !diffQueryTeachers.Where(r => r.q != null).Select(r => r.q).Contains(a.a.p)).Select(a => a.a.p));

                await db.SaveChangesAsync();

                // Meeting Unavailable

                var existingUnavailables = db.Archive_MeetingUnavailables.Where(p => p.Meeting.Archive_TDID.Equals(tdArchiveId)).ToList();

                // Unavailable periods join on the translated meeting and period IDs and are scoped
                // through the meeting's archive, like teacher links.
                var diffQueryUnavailables = meetingUnavailableList.GroupJoin(existingUnavailables,
                        p => new { MeetingID = result.ContainsKey(p.MeetingID) ? result[p.MeetingID] : -1, PeriodID = periodIdLookup.ContainsKey(p.PeriodID) ? periodIdLookup[p.PeriodID] : -1 },
                        q => new { q.MeetingID, q.PeriodID }, (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a.p, q, idx = meetingUnavailableList.IndexOf(a.p) + 1 });

                foreach (var item in diffQueryUnavailables.Where(p => p.q != null))
                {
                    // These indexers are used directly, so each guid must be present in its
                    // lookup, which a match on stored IDs other than -1 implies.
                    item.q.PeriodID = periodIdLookup[item.p.PeriodID];
                    item.q.MeetingID = result[item.p.MeetingID];
                    item.q.Reason = item.p.Reason;
                }

                // New unavailable rows keep the imported Reason and, like the other links, are
                // added only when both IDs resolved.
                db.Archive_MeetingUnavailables.AddRange(diffQueryUnavailables.Where(p => p.q == null).Select(p => new DBData.Primary.Model.Archive_MeetingUnavailable
                {
                    MeetingID = result.ContainsKey(p.p.MeetingID) ? result[p.p.MeetingID] : -1,
                    PeriodID = periodIdLookup.ContainsKey(p.p.PeriodID) ? periodIdLookup[p.p.PeriodID] : -1,
                    Reason = p.p.Reason,
                }).Where(q => q.MeetingID != -1 && q.PeriodID != -1));

                // Removal follows the same pattern as the allocation and teacher stages.
                db.Archive_MeetingUnavailables.RemoveRange(existingUnavailables.GroupJoin(meetingUnavailableList,
                        p => new { p.MeetingID, p.PeriodID },
                        q2 => new { MeetingID = result.ContainsKey(q2.MeetingID) ? result[q2.MeetingID] : -1, PeriodID = periodIdLookup.ContainsKey(q2.PeriodID) ? periodIdLookup[q2.PeriodID] : -1 },
                        (p, q2) => new { p, q2 })
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { a, q }).Where(a => a.q == null || !diffQueryUnavailables.Where(r => r.q != null).Select(r => r.q).Contains(a.a.p)).Select(a => a.a.p));

                // This last save commits the unavailable-period changes, and no later step reads
                // them.
                await db.SaveChangesAsync();
            }
        }
    }
}
