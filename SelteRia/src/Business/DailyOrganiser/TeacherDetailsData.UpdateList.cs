/*
 * Applies a batch of edits to existing teacher details in one calendar and returns their refreshed
 * state. After a batch access check, it updates the linked people, then compares each item with
 * its stored row and records the field changes in one change log. It also adds any missing phone,
 * mobile, other or email entries, and rewrites uncounted settings where they changed. Everything
 * is saved in one context, and only then is the teacher cache released and replacement counts
 * recomputed for each cycle the changed uncounted periods cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Model;
using SelteRia.Model.Daily;


namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherDetailsData
    {
        /// <summary>
        /// Every item must be an existing detail: an item with ID 0 throws, and an ID with no
        /// stored row makes First throw. An empty list skips all work and returns an empty list.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> UpdateTeacherDetails_List(int calendarId, IEnumerable<TeacherDetail> items, DateTime date, ImportExport.FileType? fileType, int? fileId, int requestorId)
        {
            if (items.Any())
            {
                // Check access to people ================================
                await DataAccessSecurity.CheckTeacherBatch(items.Select(p => p.ID).ToArray(), requestorId);

                // Each item's person is loaded for the requestor, and the whole list is passed to
                // UpdatePersons along with the file type and file id.
                List<DBData.Primary.Model.Person> persons = new List<DBData.Primary.Model.Person>();
                List<TeacherUncounted> updatedUncounteds = new List<TeacherUncounted>();

                foreach (TeacherDetail item in items)
                {
                    DBData.Primary.Model.Person p = await PersonData.GetPerson(item.PersonID, requestorId);
                    persons.Add(p);
                    
                }
                await PersonData.UpdatePersons(persons, fileType, fileId, requestorId);


                // Load the existing details before making changes ===============================
                IEnumerable<TeacherDetail> oldDetails = await GetTeacherDetails_List(calendarId, date, requestorId);


                // oldDetails was read before this context opened, so it still holds the stored
                // Uncounted and CycleLimit values that each item is compared against below.
                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    // Each item gets its own change set, and the collection is written as one log
                    // entry after the loop.
                    Logging.TypedLogChangeSetCollection<TeacherDetail> changeLog = new Logging.TypedLogChangeSetCollection<TeacherDetail>();
                    foreach (TeacherDetail item in items)
                    {
                        if (item.ID == 0) throw new ZenvaFen.Security.Errors.InvalidInputException("A new teacher detail cannot be updated, it must be inserted");

                        DBData.Primary.Model.DO_TeacherDetail detail = db.DO_TeacherDetails.Where(p => p.Id.Equals(item.ID)).First();

                        // The log entry is always tagged with the DOF file type and the stored
                        // calendar's DOFID and school, whatever fileType was passed in.
                        Logging.TypedLogChangeSet<TeacherDetail> tlog = new Logging.TypedLogChangeSet<TeacherDetail>(item.ID, item.FirstName + " " + item.LastName, item.Code, item, ImportExport.FileType.DOF, detail.Calendar.DOFID, detail.Calendar?.SchoolID);
                        changeLog.Add(tlog);

                        // Null text fields become empty strings, so the logged comparisons and any
                        // newly added numbers or email never carry null.
                        item.Title = item.Title ?? "";
                        item.FirstName = item.FirstName ?? "";
                        item.MiddleName = item.MiddleName ?? "";
                        item.LastName = item.LastName ?? "";
                        item.Code = item.Code ?? "";
                        item.Email = item.Email ?? "";
                        item.Phone = item.Phone ?? "";
                        item.Mobile = item.Mobile ?? "";
                        item.OtherPhone = item.OtherPhone ?? ""; 

                        // Calendar, teacher ID and order are compared against the detail row,
                        // while eligibility, priority, uncounted and the two limits are compared
                        // against its teacher.
                        tlog.LoggedChange(detail, item, "CalendarID");
                        tlog.LoggedChange(detail, item, "TeacherID", "TeacherID");
                        tlog.LoggedChange(detail.Teacher, item, "Eligible");
                        tlog.LoggedChange(detail.Teacher, item, "Priority");
                        tlog.LoggedChange(detail.Teacher, item, "Uncounted");
                        tlog.LoggedChange(detail.Teacher, item, "CycleLimit");
                        tlog.LoggedChange(detail.Teacher, item, "OverallLimit");
                        tlog.LoggedChange(detail, item, "Order");


                        TeacherDetail old = oldDetails.FirstOrDefault(p => p.ID == item.ID);

                        // Uncounted rows are rewritten only when the old detail exists and one of
                        // its two values differs. For example, a CycleLimit change from 3 to 4
                        // triggers an update, and an item missing from oldDetails triggers none.
                        if (old != null && (old.Uncounted != item.Uncounted || old.CycleLimit != item.CycleLimit))
                        {                        
                            List<TeacherUncounted> updateduncounteds = await TeacherDetailsData.UpdateTeacherUncounted(calendarId, date, item.TeacherID, item.Uncounted, item.CycleLimit, requestorId, db);
                            updatedUncounteds.AddRange(updateduncounteds);
                        }
                        

                        // The phone, mobile and other numbers follow one pattern. An existing
                        // number of that type has its change logged from the item field. Otherwise
                        // a new number is added through PersonData with the item's value, which
                        // may be empty.
                        var teacherPhones = detail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
                        if (teacherPhones.Any())
                        {
                            tlog.LoggedChange(teacherPhones.First(), item, "PhoneNumber", "Phone");
                        }
                        else
                        {
                            var number = new NORLAVEX_Number() { PhoneNumber = item.Phone, Type = NORLAVEX_Number.NumberType.Phone };
                            await PersonData.AddPersonNumber(number, detail.Teacher.PersonID, requestorId);
                        }


                        teacherPhones = detail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));
                        if (teacherPhones.Any())
                        {
                            tlog.LoggedChange(teacherPhones.First(), item, "PhoneNumber", "Mobile");
                        }
                        else
                        {
                            var number = new NORLAVEX_Number() { PhoneNumber = item.Mobile, Type = NORLAVEX_Number.NumberType.Mobile };
                            await PersonData.AddPersonNumber(number, detail.Teacher.PersonID, requestorId);
                        }


                        var teacherNumber = detail.Teacher.Person.PersonNumbers.Select(q => q.Number).FirstOrDefault(a => a.Type == (int)NORLAVEX_Number.NumberType.Other);
                        if (teacherNumber != null)
                        {
                            tlog.LoggedChange(teacherNumber, item, "PhoneNumber", "OtherPhone");
                        }
                        else
                        {
                            await PersonData.AddPersonNumber(new NORLAVEX_Number() { PhoneNumber = item.OtherPhone, Type = NORLAVEX_Number.NumberType.Other }, detail.Teacher.PersonID, requestorId);
                        }

                        // Only the first stored email address is compared; with none, the item's
                        // email is added.
                        if (detail.Teacher.Person.PersonEmailAddresses.Any())
                        {
                            tlog.LoggedChange(detail.Teacher.Person.PersonEmailAddresses.First().EmailAddress, item, "Address", "Email");
                        }
                        else
                        {
                            await PersonData.AddPersonEmailAddress(detail.Teacher.PersonID, item.Email, requestorId);
                        }

                        detail.EditedOn = ZenvaFen.DatesAndTimes.Now;
                        detail.EditedBy = requestorId;

                        item.UpdateDetails(detail, requestorId);
                    }
                    // The log is written through the same context before saving, so it is stored
                    // together with the detail changes.
                    await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.TeacherDetails, fileType, fileId, changeLog, requestorId, db);

                    // Saving first means the queries below read the uncounted rows written through
                    // this context.
                    await db.SaveChangesAsync();
                    await db.StoredProcedures.DO_ReleaseTeacherCache(calendarId);


                    foreach (TeacherUncounted uItem in updatedUncounteds)
                    {
                        // The next later uncounted row for the same teacher closes this row's
                        // period. For example, rows dated 1 March and 20 March cover the days
                        // strictly between them.
                        var next = await db.DO_TeacherUncounteds
                           .Where(a => a.CalendarID.Equals(calendarId) && a.TeacherID.Equals(uItem.TeacherID) && a.Date > uItem.Date)
                           .OrderBy(a => a.Date)
                           .FirstOrDefaultAsync();

                        DateTime endDate;

                        if (next != null)
                        {
                            endDate = next.Date;
                        }
                        else
                        {
                            // With no later row, the period runs to the calendar's end date.
                            endDate = await db.DO_Calendars
                                .Where(p => p.Id.Equals(calendarId))
                                .Select(p => p.EndDate)
                                .FirstAsync();
                        }

                        // Both bounds are exclusive, and duplicate cycle starts collapse so each
                        // cycle is recounted once.
                        DateTime[] cycleStarts = await db.DO_CalendarDays
                            .Where(a => a.CalendarID.Equals(calendarId) && a.Date > uItem.Date && a.Date < endDate)
                            .Select(a => a.CycleStart)
                            .Distinct()
                            .ToArrayAsync();

                        // The teacher's Code is taken from the first detail of that teacher in any
                        // calendar and passed to the recount as its name.
                        string teacherName = await db.DO_TeacherDetails
                            .Join(db.Teachers, a => a.TeacherID, b => b.TeacherID, (a, b) => new { a, b })
                            .Where(a => a.a.TeacherID.Equals(uItem.TeacherID))
                            .Select(pair => pair.b.Code)
                            .FirstAsync();

                        foreach (DateTime cyStart in cycleStarts)
                        {
                            await TeacherReplacementData.SetReplacementCounts(calendarId, cyStart, teacherName, db);
                        }
                    }
                }
            }

            if (items.Any())
            {
                // The result is re-read using the first item's CalendarID rather than the
                // calendarId parameter and with no date, then filtered to the IDs that were
                // submitted.
                return (await GetTeacherDetails_List(items.Select(a => a.CalendarID).First(), requestorId))
                    .Where(p => items.Any(i => i.ID == p.ID))
                    .ToList();
            }
            else
            {
                return new List<TeacherDetail>();
            }
        }
    }
}
