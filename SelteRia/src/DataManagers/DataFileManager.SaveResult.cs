/*
 * Rebuilds the stored timetable rows of one timetable archive from that archive's allocations,
 * class groups, courses, roll classes and edits. The method loads each archive table into memory
 * and copies the allocations of each MRCG's lead class group to the other groups of that MRCG. It
 * then joins allocations through class groups, courses and roll classes to form a timetable row
 * for each course of a group in each period allocated to that group. Timetable edits are matched
 * to those rows by course and period: a matched row gets its teacher, room or class overwritten,
 * and an unmatched edit becomes a new row. Finally the archive's existing timetable rows are
 * deleted and the rebuilt ones inserted in a single save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using SelteRia.Model;
using SelteRia.Model.TDArchive;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        /// <summary>
        /// Declared with new, so it hides an inherited SaveResult of the same signature; a call
        /// made through a base-type reference does not reach this version.
        /// </summary>
        new
        public async System.Threading.Tasks.Task SaveResult(int tdArchiveId)
        {
            using TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false);

            // The limit is in seconds and covers every command this context sends, including the
            // final save.
            context.Database.SetCommandTimeout(300);

            // Each archive table is materialised with ToList, so all later joins and lookups run
            // in memory over these lists.
            var allocs = context.Archive_Allocations.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var ccs = context.Archive_ClassGroups.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var courses = context.Archive_Courses.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var rollClasses = context.Archive_RollClasses.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var teachers = context.Archive_Teachers.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var rooms = context.Archive_Rooms.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var teds = context.Archive_TimetableEdits.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();
            var classes = context.Archive_Classes.Where(x => x.Archive_TDID == tdArchiveId).Select(p => p).ToList();

            // Only the MRCG side is filtered by archive; a class-group link row is kept when its
            // MRCG belongs to this archive.
            var mrcgClassGroups = context.Archive_MRCGClassGroups.Join(context.Archive_MRCGs.Where(x => x.Archive_TDID == tdArchiveId), p => p.MRCGID, q => q.ID, (p, q) => p).ToList();

            // For each MRCG, firstId is the class group with the lowest Order; it acts as the lead
            // group whose allocations are copied to the rest.
            var mrcggs = mrcgClassGroups.GroupBy(x => x.MRCGID).Select(p => new { groupId = p.Key, firstId = p.OrderBy(x => x.ClassGroup.Order).FirstOrDefault().ClassGroupID }).OrderBy(x => x.firstId).Select(p => p).ToList();

            var toAllocs = allocs.Select(p => new { tDid = p.Archive_TDID, periodId = p.PeriodID, ccId = p.ClassGroupID, manual = p.Manual, order = p.Order });

            List<TDS_AllocationsArchive> mergedAllocs = new List<TDS_AllocationsArchive>();

            foreach (var item in mrcggs)
            {
                // Pairs every member group of the MRCG, the lead group included, with the lead
                // group's ID.
                var linkedGroups = mrcgClassGroups.Where(x => x.MRCGID == item.groupId).Select(q => new { q.ClassGroupID, LinkClassGroupID = item.firstId });

                // Each allocation of the lead group is repeated once per member group. For
                // example, with lead group 4 and members 4, 7 and 9, an allocation of group 4 in
                // period 12 yields copies for groups 4, 7 and 9 in period 12.
                foreach (var alloc in toAllocs.Join(linkedGroups, p => p.ccId, q => q.LinkClassGroupID, (p, q) => new { p.tDid, p.periodId, ccId = q.ClassGroupID, p.manual, p.order }))
                {
                    mergedAllocs.Add(new TDS_AllocationsArchive() { TDArchiveID = alloc.tDid, PeriodID = alloc.periodId, ClassGroupID = alloc.ccId, Manual = alloc.manual, Order = alloc.order });
                }
            }

            // Anonymous types compare by value, so Union drops exact duplicates, such as the copy
            // made for the lead group itself.
            var combinedAllocs = toAllocs.ToList().Union(mergedAllocs.Select(q => new { tDid = q.TDArchiveID, periodId = q.PeriodID, ccId = q.ClassGroupID, manual = q.Manual, order = q.Order })).ToList();

            List<Archive_Timetable> timetable = new List<Archive_Timetable>();

            // Joins class group to course, then to every allocation of that group, then to its
            // roll class. GroupRowID is built as roll class code, block and row; code 7A, block 2
            // and row 3 give "7A 2 (3)".
            foreach (var result in ccs.Join(courses, p => p.ID, q => q.ClassGroupID, (p, q) => new { p, q })
                .Join(combinedAllocs, a => a.p.ID, r => r.ccId, (a, r) => new { a, r })
                .Join(rollClasses, b => b.a.p.RollClassID, s => s.ID, (b, s) => new { b.a.p.Archive_TDID, b.a.p.RollClassID, b.r.periodId, b.a.q.ClassID, b.a.q.RoomID, b.a.q.TeacherID, rid = s.Code + " " + b.a.p.RollClassBlock + " (" + b.a.q.Row + ")" }))
            {
                Archive_Timetable ttNew = new Archive_Timetable
                {
                    Archive_TDID = result.Archive_TDID,
                    RollClassID = result.RollClassID,
                    PeriodID = result.periodId,
                    ClassID = result.ClassID,
                    RoomID = result.RoomID,
                    TeacherID = result.TeacherID,
                    GroupRowID = result.rid
                };

                timetable.Add(ttNew);
            }

            //we now have a list of timetables that have been generated from MRCGG

            var toLink = timetable.Join(courses, p => new { p.ClassID, p.GroupRowID }, q => new { q.ClassID, q.GroupRowID }, (p, q) => new { p, q })
                .GroupJoin(teachers, a => a.p.TeacherID, r => r.TeacherID, (a, pr) => new { a, pr })
                .SelectMany(a => a.pr.DefaultIfEmpty(), (a, r2) => new { a.a, r2 })
                .GroupJoin(rooms, a => a.a.p.RoomID, s => s.ID, (a, ps) => new { a, ps })
                .SelectMany(a => a.ps.DefaultIfEmpty(), (a, s2) => new { Timetable = a.a.a.p, Course = a.a.a.q })
                .Distinct().ToList();

            // Links each edit to the course with the same class group and row; the cast lets the
            // edit's key match the course's nullable ClassGroupID.
            var teds2 = teds.Join(courses, p => new { ClassGroupID = (int?)p.ClassGroupID, p.Row }, q => new { q.ClassGroupID, q.Row }, (p, q) => new { p, q });

            // Each left join includes a type letter in its key, so an edit of type T can only
            // match a teacher, R a room, and C or S a class. The other lookups stay null.
            var tedSource = teds2
                .GroupJoin(teachers, a => new { a.p.Type, a.p.Code }, b => new { Type = "T", b.Teacher.Code }, (a, b2) => new { a, b2 })
                .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { edit = a.a, teacher = b })
                .GroupJoin(rooms, a => new { a.edit.p.Type, a.edit.p.Code }, c => new { Type = "R", c.Code }, (a, c2) => new { a, c2 })
                .SelectMany(a => a.c2.DefaultIfEmpty(), (a, c) => new { a.a.edit, a.a.teacher, room = c })
                .GroupJoin(classes, a => new { a.edit.p.Type, a.edit.p.Code }, d => new { Type = "C", d.Code }, (a, d2) => new { a, d2 })
                .SelectMany(a => a.d2.DefaultIfEmpty(), (a, d) => new { a.a.edit, a.a.teacher, a.a.room, class1 = d })
                .GroupJoin(classes, a => new { a.edit.p.Type, a.edit.p.Code }, e => new { Type = "S", e.Code }, (a, e2) => new { a, e2 })
                .SelectMany(a => a.e2.DefaultIfEmpty(), (a, e) => new { TimetableEdit = a.a.edit.p, Course = a.a.edit.q, Teacher = a.a.teacher, Room = a.a.room, Class = a.a.class1 ?? e });

            foreach (var item in tedSource)
            {
                // Course is compared by reference, so only the course object from the courses list
                // that the edit joined to matches.
                var q = toLink.Where(p => p.Course == item.Course && p.Timetable.PeriodID == item.TimetableEdit.PeriodID).Select(p => p.Timetable);

                // No rebuilt row exists for this course and period, so the edit creates one with
                // IDs taken from whichever lookup matched.
                if (q.Count() == 0)
                {
                    Archive_Timetable tNew = new Archive_Timetable()
                    {
                        Archive_TDID = tdArchiveId,
                        RollClassID = item.Course.ClassGroup.RollClassID,
                        PeriodID = item.TimetableEdit.PeriodID,
                        ClassID = item.Class?.ID,
                        RoomID = item.Room?.ID,
                        TeacherID = item.Teacher?.ID,
                        GroupRowID = item.Course.ClassGroup.RollClass.Code + " " + item.Course.ClassGroup.RollClassBlock + " (" + item.Course.Row + ")"
                    };

                    // Adding the row to toLink means a later edit for the same course and period
                    // updates this row instead of creating another.
                    toLink.Add(new { Timetable = tNew, Course = item.Course });

                    context.Archive_Timetables.Add(tNew);
                }
                else
                {
                    foreach (var item2 in q)
                    {
                        if (item2 != null)
                        {
                            // Only the field named by the edit's type is overwritten, and it
                            // becomes null when the code found no matching teacher, room or class.
                            switch (item.TimetableEdit.Type)
                            {
                                case "T":
                                    item2.TeacherID = item.Teacher?.ID;
                                    break;
                                case "R":
                                    item2.RoomID = item.Room?.ID;
                                    break;
                                case "C":
                                case "S":
                                    item2.ClassID = item.Class?.ID;
                                    break;
                            }
                        }
                    }
                }
            }

            // This query reads stored rows, so rows added to the context in the loop above are not
            // among those removed.
            context.Archive_Timetables.RemoveRange(context.Archive_Timetables.Where(p => p.Archive_TDID == tdArchiveId));

            // These objects are the ones edited through toLink, so edit changes are included in
            // what gets inserted.
            context.Archive_Timetables.AddRange(timetable);

            // The deletes, the rows created from edits and the rebuilt rows are all written by
            // this one call.
            await context.SaveChangesAsync();
        }
    }
}
