/*
 * Changes the display order of existing teacher detail rows and copies the same order onto the
 * matching teacher in the archive that is valid for the calendar and date. A security check covers
 * the whole batch before any row is touched. Each item is then loaded by ID, given the new order
 * and stamped with the editor, and one save commits every change after logging. The result is a
 * fresh read of the first item's calendar, filtered to the submitted IDs.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherDetailsData
    {
        public static async Task<IEnumerable<TeacherDetail>> SetTeacherDetails(IEnumerable<TeacherDetail> items, int requestorId, int calendarId, DateTime date)
        {
            if (items.Any())
            {

                // Checking every ID at once means an unauthorised ID stops the batch before any
                // row is loaded or changed.
                await DataAccessSecurity.CheckTeacherBatch(items.Select(p => p.ID).ToArray(), requestorId);

                int? dofId = null;
                var archiveId = await TDArchiveData.GetValidArchiveID(calendarId, date, false);

                using (TDSContext db = new TDSContext())
                {
                    var changeset = new TypedLogChangeSetCollection<TeacherDetail>();
                    foreach (var item in items)
                    {
                        // ID 0 marks an unsaved detail, so the whole batch is refused.
                        if (item.ID == 0) throw new InvalidInputException("A new teacher detail cannot be updated");

                        // First throws when no row has this ID.
                        var dItem = db.DO_TeacherDetails.Where(p => p.Id.Equals(item.ID)).First();
                        // Archive teachers are matched by teacher code within the resolved
                        // archive, not by ID.
                        var archTeacher = db.Archive_Teachers.Join(db.Teachers, p => p.TeacherID, q => q.TeacherID, (p, q) => new { p, q })
                            .Where(p => p.p.Archive_TDID.Equals(archiveId) && p.q.Code.Equals(dItem.Teacher.Code))
                            .Select(q => q.q).FirstOrDefault();

                        dItem.Order = item.Order;

                        if (archTeacher != null)
                        {
                            archTeacher.Order = item.Order;
                        }
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                        // Only the first item's calendar DOFID is kept, and it is used for every
                        // later item.
                        dofId = dofId.HasValue ? dofId : dItem.Calendar.DOFID;
                    }
                    int? schoolId = db.DO_Calendars.Where(a => a.DOFID!.Equals(dofId)).Select(a => a.SchoolID).FirstOrDefault();
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TeacherDetails, ImportExport.FileType.DOF, dofId
                        , changeset, requestorId, schoolId, db);
                    await db.SaveChangesAsync();
                }

                if (items.Any())
                {
                    // Rows are read back after the save, so the returned order reflects what was
                    // stored.
                    var data = await TeacherDetailsData.GetTeacherDetails_List(items.First().CalendarID, requestorId);
                    return data.Where(o => items.Select(p => p.ID).Contains(o.ID)).ToList();
                }
                else
                {
                    return new List<TeacherDetail>();
                }
            }
            else
            {
                return new List<TeacherDetail>();
            }
        }
    }
}
