/*
 * Reads and writes timetable meetings, with their teacher, instance and unavailable-period child
 * rows, through TDSContext. Each method that touches the database first calls DataAccessSecurity,
 * then opens its own context and disposes it before returning, so calls share no state. The
 * single-item add, update and delete methods hand off to their batch versions. Batch add and
 * update check each item and stage every change, write their log through the same context, then
 * commit once with SaveChangesAsync. Delete commits first and logs afterward, outside the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using TT_Meeting = SelteRia.Model.Timetabling.TT_Meeting;
using DBTT_Meeting = SelteRia.DBData.Primary.Model.TT_Meeting;

namespace SelteRia.Business.Timetabling
{
    /// <summary>
    /// Static helpers only; each method builds model TT_Meeting wrappers from DBTT_Meeting rows
    /// plus arrays of child rows.
    /// </summary>
    public class MeetingData
    {
        /// <summary>
        /// Counts the meetings stored under one timetable file after the file-level access check
        /// passes.
        /// </summary>
        public static async Task<int> GetTT_MeetingCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
            int count = 0;
            using (TDSContext db = new TDSContext())
            {
                count = await db.TT_Meetings.Where(p => (p.TT_FileID == fileId)).CountAsync();
            }
            return count;
        }

        /// <summary>
        /// Returns one TT_Meeting per stored meeting in the file, each with its children, using
        /// four file-scoped queries joined in memory instead of one query per meeting.
        /// </summary>
        public static async Task<IEnumerable<TT_Meeting>> GetTT_Meeting_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
            List<TT_Meeting> result = new List<TT_Meeting>();
            using (TDSContext db = new TDSContext())
            {
                // All four tables are filtered by TT_FileID, so children are matched to meetings
                // only within this file.
                var meetings = await db.TT_Meetings.Where(a => a.TT_FileID == fileId).ToArrayAsync();
                var instances = await db.TT_MeetingInstances.Where(a => a.TT_FileID == fileId).ToArrayAsync();
                // Instances are grouped by meeting ID first, so each meeting matches at most one
                // group. DefaultIfEmpty then keeps meetings with no instances, giving a null
                // group. The join keeps exactly one row per meeting.
                var meetingInstances = meetings.GroupJoin(instances.GroupBy(a => a.TT_MeetingID)
                    .Select(b => new { TT_MeetingID = b.Key, Instances = b }),
                    a => a.ID, 
                    b => b.TT_MeetingID,
                    (a, b2) => new {Meeting = a, b2 })
                    .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { mmp = a, b});
                var teachers = await db.TT_MeetingTeachers.Where(a => a.TT_FileID == fileId).ToArrayAsync();
                var unavailables = await db.TT_MeetingUnavailables.Where(a => a.TT_FileID == fileId).ToArrayAsync();
                // The same left-join pattern is applied for teachers and then unavailables, so the
                // row count stays at one per meeting. The final projection reaches back through
                // the nested anonymous objects (abc.ab.mmp.mmp) to recover the meeting and its
                // three groups, any of which may be null.
                var lastJoin = meetingInstances.GroupJoin(teachers.GroupBy(a => a.TT_MeetingID)
                    .Select(c => new { TT_MeetingID = c.Key, Teachers = c}),
                    a => a.mmp.Meeting.ID,
                    c => c.TT_MeetingID,
                    (a, c2) => new { mmp = a, c2 })
                    .SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => new { ab = a, c })
                    .GroupJoin(unavailables.GroupBy(a => a.TT_MeetingID)
                        .Select(d => new { TT_MeetingID = d.Key, Unavailables = d}),
                    a => a.ab.mmp.mmp.Meeting.ID,
                    d => d.TT_MeetingID,
                    (a, d2) => new { abc = a, d2 })
                    .SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => new { Meeting = a.abc.ab.mmp.mmp.Meeting, Teachers = a.abc.c?.Teachers, Instances = a.abc.ab.mmp.b?.Instances, Unavailables = d?.Unavailables });
                // A null group means the meeting has no rows of that kind; it becomes an empty
                // array so TT_Meeting never receives null collections.
                foreach (var item in lastJoin)
                {
                    result.Add(
                        new TT_Meeting(item.Meeting,
                            item.Teachers?.ToArray() ?? new TT_MeetingTeacher[0],
                            item.Instances?.ToArray() ?? new TT_MeetingInstance[0],
                            item.Unavailables?.ToArray() ?? new TT_MeetingUnavailable[0]));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Loads one meeting by ID after the meeting-level access check. Returns null when no row
        /// has that ID.
        /// </summary>
        public static async Task<TT_Meeting> GetTT_Meeting(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTMeetingAccess(itemId, requestorId);
            TT_Meeting result = null;
            using (TDSContext db = new TDSContext())
            {
                DBTT_Meeting item = await db.TT_Meetings.Where(p => (p.ID.Equals(itemId))).FirstOrDefaultAsync();
                if (item != null)
                {
                    // Children come from the entity's navigation collections rather than from
                    // separate queries as in the list method.
                    result = new TT_Meeting(item, item.TT_MeetingTeachers, item.TT_MeetingInstances, item.TT_MeetingUnavailables);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved meeting, with a fresh DBTT_Meeting and empty child arrays, for a
        /// caller to fill in and pass to AddTT_Meeting. It touches no database and runs no access
        /// check.
        /// </summary>
        public static TT_Meeting GetNewTT_Meeting(string code, int requestorId)
        {
            return new TT_Meeting(new DBTT_Meeting(), new TT_MeetingTeacher[0], new TT_MeetingInstance[0], new TT_MeetingUnavailable[0]);
        }

        /// <summary>
        /// Wraps the item in a one-element batch. Returns the single saved meeting, or null if the
        /// batch produced nothing.
        /// </summary>
        public static async Task<TT_Meeting> AddTT_Meeting(TT_Meeting item, int fileId, int schoolId, int requestorId)
        {
            return (await AddTT_Meetings(new TT_Meeting[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Inserts new meetings and their new child rows into one file. Returns wrappers whose IDs
        /// are refreshed after the save. Empty input returns an empty list without an access check
        /// or a context.
        /// </summary>
        public static async Task<IEnumerable<TT_Meeting>> AddTT_Meetings(IEnumerable<TT_Meeting> items, int fileId, int schoolId, int requestorId)
        {
            List<TT_Meeting> result = new List<TT_Meeting>();
            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
                using (TDSContext db = new TDSContext())
                {
                    foreach (TT_Meeting item in items)
                    {
                        // Only unsaved items (ID 0 or below) are accepted here; saved ones must go
                        // through UpdateTT_Meetings.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing meeting cannot be added, it must be updated");
                        }
                        // Uniqueness is checked against items earlier in this same batch as well
                        // as stored meetings in the file. Two new items with code "A" fail on the
                        // second even though neither is saved yet.
                        if (result.Any(a => a.Code == item.Code) || await db.TT_Meetings.AnyAsync(a => a.Code.Equals(item.Code) && a.TT_FileID.Equals(fileId)))
                        {
                            throw new InvalidInputException("The given code is currently in use by another meeting, please enter a unique code.");
                        }
                        // Codes must have 1 to 15 characters and names 1 to 200. A failure throws
                        // inside the loop, before SaveChangesAsync, so no item of the batch is
                        // stored.
                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new InvalidInputException("Meetings must have a code");
                        }
                        if (item.Code.Length > 15)
                        {
                            throw new InvalidInputException("Meeting codes may only be up to 15 characters long");
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Meetings must have a name");
                        }
                        if (item.Name.Length > 200)
                        {
                            throw new InvalidInputException("Meeting names may only be up to 200 characters long");
                        }

                        // The file ID always comes from the parameter, overriding whatever the
                        // item carried.
                        item.FileID = fileId;
                        // A missing or empty Key is replaced with a new GUID; a caller-supplied
                        // one is kept.
                        if (!item.Key.HasValue || item.Key == Guid.Empty)
                        {
                            item.Key = Guid.NewGuid();
                        }
                        // Child rows are attached to the entity's navigation collections, so they
                        // are inserted together with the meeting and take its generated ID on
                        // save.
                        DBTT_Meeting data = item.Data;
                        // Only sub-items with LinkID 0, meaning no stored row yet, become new
                        // rows. New instance rows get their own Key and audit fields set to the
                        // requestor and the current time.
                        foreach (MeetingInstance subItem in item.Instances.Where(a => a.LinkID == 0))
                        {
                            data.TT_MeetingInstances.Add(new TT_MeetingInstance()
                            {
                                TT_FileID = fileId,
                                TT_PeriodID = subItem.PeriodID,
                                TT_RoomID = subItem.RoomID,
                                Key = System.Guid.NewGuid(),
                                CreatedBy = requestorId,
                                EditedBy = requestorId,
                                CreatedOn = DatesAndTimes.Now,
                                EditedOn = DatesAndTimes.Now
                            });
                        }
                        foreach (MeetingTeacher subItem in item.Teachers.Where(a => a.LinkID == 0))
                        {
                            data.TT_MeetingTeachers.Add(new TT_MeetingTeacher()
                            {
                                TT_FileID = fileId,
                                TT_TeacherID = subItem.TeacherID
                            });
                        }
                        // An empty Reason is stored as "Unavailable".
                        foreach (MeetingUnavailable subItem in item.Unavailables.Where(a => a.LinkID == 0))
                        {
                            data.TT_MeetingUnavailables.Add(new TT_MeetingUnavailable()
                            {
                                TT_FileID = fileId,
                                TT_PeriodID = subItem.PeriodID,
                                Reason = subItem.Reason.Length == 0 ? "Unavailable" : subItem.Reason
                            });
                        }
                        // Adding to the set only stages the insert; nothing reaches the database
                        // until SaveChangesAsync below.
                        db.TT_Meetings.Add(data);
                        result.Add(new TT_Meeting(data, data.TT_MeetingTeachers, data.TT_MeetingInstances, data.TT_MeetingUnavailables));
                    }
                    // The log is written through the same context before the save, so it is
                    // committed in the same SaveChangesAsync as the meetings.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTMeeting, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync(default(CancellationToken));
                    // IDs are generated by the save, so the wrappers built before it must be
                    // refreshed to expose them.
                    foreach (TT_Meeting item in result)
                    {
                        item.RefreshIds();
                    }
                }
                
            }
            return result;
        }

        /// <summary>
        /// Wraps the item in a one-element batch and returns its updated result, or null.
        /// </summary>
        public static async Task<TT_Meeting> UpdateTT_Meeting(TT_Meeting item, int requestorId)
        {
            return (await UpdateTT_Meetings(new TT_Meeting[] { item }, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Updates stored meetings and syncs each child collection with the inbound lists, then
        /// returns wrappers rebuilt from the stored entities in input order. Empty input returns an
        /// empty list with no access check.
        /// </summary>
        public static async Task<IEnumerable<TT_Meeting>> UpdateTT_Meetings(IEnumerable<TT_Meeting> items, int requestorId)
        {
            List<TT_Meeting> result = new List<TT_Meeting>();
            if (items.Any())
            {
                // One access check covers every meeting ID in the batch before any row is loaded.
                await DataAccessSecurity.CheckTTMeetingAccess(items.Select(p => p.ID).ToArray(), requestorId);
                using (TDSContext db = new TDSContext())
                {
                    TypedLogChangeSetCollection<TT_Meeting> logs = new TypedLogChangeSetCollection<TT_Meeting>();
                    List<DBTT_Meeting> dbItems = new List<DBTT_Meeting>();
                    foreach (TT_Meeting item in items)
                    {
                        var dItem = await db.TT_Meetings.Where(p => (p.ID.Equals(item.ID))).FirstOrDefaultAsync();
                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new meeting cannot be updated, it must be inserted");
                        }
                        // The file ID is taken from the stored row, not the inbound item, so new
                        // child rows stay in the meeting's current file.
                        var fileId = dItem.TT_FileID;
                        // Uniqueness excludes the meeting itself, so keeping an unchanged code
                        // passes.
                        if (await db.TT_Meetings.AnyAsync(a => a.Code.Equals(item.Code) && a.TT_FileID.Equals(fileId) && a.ID != item.ID))
                        {
                            throw new InvalidInputException("The given code is currently in use by another meeting, please enter a unique code.");
                        }
                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new InvalidInputException("Meetings must have a code");
                        }
                        if (item.Code.Length > 15)
                        {
                            throw new InvalidInputException("Meeting codes may only be up to 15 characters long");
                        }
                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Meetings must have a name");
                        }
                        if (item.Name.Length > 200)
                        {
                            throw new InvalidInputException("Meeting names may only be up to 200 characters long");
                        }
                        // One change set per meeting gathers the four property comparisons below;
                        // all sets are logged together before the save.
                        TypedLogChangeSet<TT_Meeting> changeSet = new TypedLogChangeSet<TT_Meeting>(item.ID, item.ID.ToString(),
                                item.ID.ToString(), item, null, null, null);
                        logs.Add(changeSet);
                        changeSet.LoggedChange(dItem, item, "Code");
                        changeSet.LoggedChange(dItem, item, "Name");
                        changeSet.LoggedChange(dItem, item, "Load");
                        changeSet.LoggedChange(dItem, item, "Key");
                        var teacherIds = item.Teachers.Select(a => a.TeacherID).ToArray();
                        TT_MeetingTeacher[] existingTeachers = await db.TT_MeetingTeachers
                            .Where(a => a.TT_MeetingID.Equals(item.ID)).ToArrayAsync();
                        // Inbound children are matched to stored rows by LinkID equal to the
                        // stored row's ID. An inbound child whose nonzero LinkID matches no stored
                        // row of this meeting is neither updated nor added.
                        foreach (var subItem in existingTeachers.Join(item.Teachers, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
                        {
                            // Any data that could have changed is changed here
                            subItem.Exitsing.TT_TeacherID = subItem.Inbound.TeacherID;
                        }
                        // Rows added here are not in existingTeachers, so the removal below never
                        // deletes them.
                        foreach (MeetingTeacher subItem in item.Teachers.Where(a => a.LinkID == 0))
                        {
                            db.TT_MeetingTeachers.Add(new TT_MeetingTeacher()
                            {
                                TT_FileID = fileId,
                                TT_MeetingID = item.ID,
                                TT_TeacherID = subItem.TeacherID
                            });
                        }
                        // Teachers are removed by teacher ID, not by link ID. Any stored row whose
                        // teacher, as set by the join above, is missing from the inbound list is
                        // deleted.
                        db.TT_MeetingTeachers.RemoveRange(existingTeachers.Where(a => !teacherIds.Contains(a.TT_TeacherID)).ToArray());
                        // Instances follow the teacher pattern: update matched rows, add LinkID 0
                        // rows, then remove stored rows by period. With stored instances at
                        // periods 3 and 5 and inbound instances at periods 3 and 7, the period 7
                        // row is added and the period 5 row is removed.
                        var instanceIds = item.Instances.Select(a => a.PeriodID).ToArray();
                        TT_MeetingInstance[] existingInstances = await db.TT_MeetingInstances
                            .Where(a => a.TT_MeetingID.Equals(item.ID)).ToArrayAsync();
                        foreach (var subItem in existingInstances.Join(item.Instances, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
                        {
                            // Any data that could have changed is changed here
                            subItem.Exitsing.TT_RoomID = subItem.Inbound.RoomID;
                            subItem.Exitsing.TT_PeriodID = subItem.Inbound.PeriodID;
                        }
                        foreach (MeetingInstance subItem in item.Instances.Where(a => a.LinkID == 0))
                        {
                            db.TT_MeetingInstances.Add(new TT_MeetingInstance()
                            {
                                TT_FileID = fileId,
                                TT_MeetingID = item.ID,
                                TT_RoomID = subItem.RoomID,
                                TT_PeriodID = subItem.PeriodID,
                                Key = System.Guid.NewGuid(),
                                CreatedBy = requestorId,
                                CreatedOn = DatesAndTimes.Now,
                                EditedBy = requestorId,
                                EditedOn = DatesAndTimes.Now
                            });
                        }
                        // The removal compares the periods set by the join above, so a stored row
                        // moved to an inbound period is kept.
                        db.TT_MeetingInstances.RemoveRange(existingInstances.Where(a => !instanceIds.Contains(a.TT_PeriodID)).ToArray());
                        // Unavailables are synced by period in the same way. Only the period of a
                        // matched row is updated, and new rows always get the Reason
                        // "Unavailable", unlike the add path, which uses the inbound reason.
                        var unavailableIds = item.Unavailables.Select(a => a.PeriodID).ToArray();
                        TT_MeetingUnavailable[] existingUnavailables = await db.TT_MeetingUnavailables
                            .Where(a => a.TT_MeetingID.Equals(item.ID)).ToArrayAsync();
                        foreach (var subItem in existingUnavailables.Join(item.Unavailables, a => a.ID, b => b.LinkID, (a, b) => new { Exitsing = a, Inbound = b }))
                        {
                            // Any data that could have changed is changed here
                            subItem.Exitsing.TT_PeriodID = subItem.Inbound.PeriodID;
                        }
                        foreach (MeetingUnavailable subItem in item.Unavailables.Where(a => a.LinkID == 0))
                        {
                            db.TT_MeetingUnavailables.Add(new TT_MeetingUnavailable()
                            {
                                TT_FileID = fileId,
                                TT_MeetingID = item.ID,
                                TT_PeriodID = subItem.PeriodID,
                                Reason = "Unavailable"
                            });
                        }
                        db.TT_MeetingUnavailables.RemoveRange(existingUnavailables.Where(a => !unavailableIds.Contains(a.TT_PeriodID)).ToArray());
                        dbItems.Add(dItem);
                    }
                    // Logging goes through the same context before the save, so the change log and
                    // the edits are committed together.
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTMeeting, null, null, logs, requestorId, db);
                    await db.SaveChangesAsync(default(CancellationToken));
                    // Results are rebuilt from the tracked stored entities, in the same order as
                    // the input items.
                    foreach (DBTT_Meeting dItem in dbItems)
                    {
                        result.Add(new TT_Meeting(dItem, dItem.TT_MeetingTeachers, dItem.TT_MeetingInstances, dItem.TT_MeetingUnavailables));
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Deletes one meeting by delegating to the batch delete.
        /// </summary>
        public static async Task DeleteTT_Meeting(long itemId, int requestorId)
        {
            await DeleteTT_Meetings(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Removes the listed meetings, then logs them. IDs with no stored row are skipped without
        /// error.
        /// </summary>
        public static async Task DeleteTT_Meetings(IEnumerable<Int64> itemIds, int requestorId)
        {
            // Unlike add and update, the access check runs even when the ID list is empty.
            await DataAccessSecurity.CheckTTMeetingAccess(itemIds, requestorId);
            List<TT_Meeting> items = new List<TT_Meeting>();
            using (TDSContext db = new TDSContext())
            {
                DBTT_Meeting[] temp = await db.TT_Meetings.Where(p => (itemIds.Contains(p.ID))).ToArrayAsync();
                foreach (DBTT_Meeting item in temp)
                {
                    // Wrappers for logging are built before removal and carry empty child arrays;
                    // only the meeting row itself feeds the log.
                    items.Add(new TT_Meeting(item, new TT_MeetingTeacher[0], new TT_MeetingInstance[0], new TT_MeetingUnavailable[0]));
                }
                // Only the meeting rows are removed explicitly here.
                db.TT_Meetings.RemoveRange(temp);
                await db.SaveChangesAsync(default(CancellationToken));
            }
            // The log is written after the save and without the context. A failed save throws
            // before reaching it, and this log write is not part of the delete's commit.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTMeeting, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
        }
    }
}
