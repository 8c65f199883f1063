/*
 * Applies an imported batch of teacher daily-organiser details to the primary database and records
 * every change in a typed change log. The flow runs in a fixed order. First it checks access and
 * updates the linked person records. Then it opens one context and loads the existing detail rows
 * with their teachers, plus each person's phone, mobile and other numbers. It pairs these with the
 * inputs in memory, logging field changes or adding missing numbers. The change log is written
 * before one final save, and the input collection is returned with edit stamps set on the rows it
 * matched.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherDetailsData
    {
        /// <summary>
        /// Returns the same items it receives. An empty collection skips all access checks and
        /// database work.
        /// </summary>
        public static async Task<IEnumerable<TeacherDetail>> CreateImportedTeacherDetails(IEnumerable<TeacherDetail> items, int calendarId, int schoolId, int requestorId)
        {
            if (items.Any())
            {
                // The detail IDs are used both for the batch access check and to select the
                // existing rows below.
                var ids = items.Select(a => a.ID).ToArray();
                await DataAccessSecurity.CheckTeacherBatch(ids, requestorId);

                List<DBData.Primary.Model.Person> persons = [];
                foreach (TeacherDetail item in items)
                {
                    // Persons are fetched one at a time, one awaited call per item, before the
                    // batch update.
                    persons.Add(await PersonData.GetPerson(item.PersonID, requestorId));
                }
                await PersonData.UpdatePersons(persons, null, null, requestorId);

                using (TDSContext db = new(TDSContext.ConnectionType.Primary))
                {
                    var log = new Logging.TypedLogChangeSetCollection<TeacherDetail>();

                    // Holds the calendar's DOFID, or null when no calendar has calendarId; this
                    // value tags every change set and the final log entry.
                    var calendar = db.DO_Calendars.FirstOrDefault(a => a.Id == calendarId)?.DOFID;

                    // Inner join: an input whose ID has no detail row, or whose row has no
                    // teacher, drops out of the changes below. It gets no edit stamp but is still
                    // returned.
                    var exist = (
                        from a in db.DO_TeacherDetails
                        join b in db.Teachers on a.TeacherID equals b.TeacherID
                        where ids.Contains(a.Id)
                        select new { Details = a, Teacher = b }
                        ).ToArray();

                    // Deferred over the materialised array, so each of the three number queries
                    // below filters by the same person IDs.
                    var personIds = exist.Select(a => a.Teacher.PersonID);

                    // Loads phone, mobile and other numbers as three separate queries. This lets
                    // each type be left-joined on its own below.
                    var phone = (
                        from a in db.PersonNumbers
                        join b in db.Numbers on a.NumberID equals b.ID
                        where
                            personIds.Contains(a.PersonID)
                            && b.Type == (int)SelteRia.Model.NORLAVEX_Number.NumberType.Phone
                        select new { a.PersonID, Number = b }).ToArray();
                    var mobile = (
                        from a in db.PersonNumbers
                        join b in db.Numbers on a.NumberID equals b.ID
                        where
                            personIds.Contains(a.PersonID)
                            && b.Type == (int)SelteRia.Model.NORLAVEX_Number.NumberType.Mobile
                        select new { a.PersonID, Number = b }).ToArray();
                    var other = (
                        from a in db.PersonNumbers
                        join b in db.Numbers on a.NumberID equals b.ID
                        where
                            personIds.Contains(a.PersonID)
                            && b.Type == (int)SelteRia.Model.NORLAVEX_Number.NumberType.Other
                        select new { a.PersonID, Number = b }).ToArray();

                    // Left joins keep an input when its person lacks a number of some type; the
                    // missing side is then null and selects the create branch below.
                    var changes =
                        from a in items
                        join b in exist on a.ID equals b.Details.Id
                        join c in phone on b.Teacher.PersonID equals c.PersonID into c2
                        from c in c2.DefaultIfEmpty()
                        join d in mobile on b.Teacher.PersonID equals d.PersonID into d2
                        from d in d2.DefaultIfEmpty()
                        join e in other on b.Teacher.PersonID equals e.PersonID into e2
                        from e in e2.DefaultIfEmpty()
                        select new { input = a, exist = b, phone = c, mobile = d, other = e };

                    foreach (var first in changes)
                    {
                        // One change set per joined row, labelled with the input's first and last
                        // name joined by a space, its Code, the DOF file type, the calendar and
                        // the school.
                        TypedLogChangeSet<TeacherDetail> set = new(first.input.ID, first.input.FirstName + " " + first.input.LastName, first.input.Code, first.input, ImportExport.FileType.DOF, calendar, schoolId);
                        log.Add(set);

                        // Each of these six TeacherDetail properties is passed to LoggedChange
                        // with the tracked Teacher entity and the input.
                        set.LoggedChange(first.exist.Teacher, first.input, nameof(TeacherDetail.Eligible));
                        set.LoggedChange(first.exist.Teacher, first.input, nameof(TeacherDetail.Order));
                        set.LoggedChange(first.exist.Teacher, first.input, nameof(TeacherDetail.Priority));
                        set.LoggedChange(first.exist.Teacher, first.input, nameof(TeacherDetail.Uncounted));
                        set.LoggedChange(first.exist.Teacher, first.input, nameof(TeacherDetail.CycleLimit));
                        set.LoggedChange(first.exist.Teacher, first.input, nameof(TeacherDetail.OverallLimit));

                        if (first.phone != null)
                        {
                            // A null import value is passed as an empty string, so an existing
                            // number is compared against "" rather than left out.
                            set.LoggedChange(first.phone.Number, "PhoneNumber", (object)(first.input.Phone ?? ""));
                        }
                        else if (first.input.Phone?.Length > 0)
                        {
                            var num = new DBData.Primary.Model.Number()
                            {
                                PhoneNumber = first.input.Phone,
                                Type = (int)SelteRia.Model.NORLAVEX_Number.NumberType.Phone,
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = requestorId,
                                EditedOn = DatesAndTimes.Now,
                                EditedBy = requestorId
                            };
                            db.Numbers.Add(num);
                            // Linked through the Number navigation rather than an ID, because the
                            // new number has no key until SaveChangesAsync inserts both rows
                            // together.
                            db.PersonNumbers.Add(new DBData.Primary.Model.PersonNumber()
                            {
                                Number = num,
                                PersonID = first.exist.Teacher.PersonID
                            });
                        }

                        if (first.mobile != null)
                        {
                            set.LoggedChange(first.mobile.Number, "PhoneNumber", (object)(first.input.Mobile ?? ""));
                        }
                        else if (first.input.Mobile?.Length > 0)
                        {
                            var num = new DBData.Primary.Model.Number()
                            {
                                PhoneNumber = first.input.Mobile,
                                Type = (int)SelteRia.Model.NORLAVEX_Number.NumberType.Mobile,
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = requestorId,
                                EditedOn = DatesAndTimes.Now,
                                EditedBy = requestorId
                            };
                            db.Numbers.Add(num);
                            db.PersonNumbers.Add(new DBData.Primary.Model.PersonNumber()
                            {
                                Number = num,
                                PersonID = first.exist.Teacher.PersonID
                            });
                        }

                        if (first.other != null)
                        {
                            set.LoggedChange(first.other.Number, "PhoneNumber", (object)(first.input.OtherPhone ?? ""));
                        }
                        else if (first.input.OtherPhone?.Length > 0)
                        {
                            var num = new DBData.Primary.Model.Number()
                            {
                                PhoneNumber = first.input.OtherPhone,
                                Type = (int)SelteRia.Model.NORLAVEX_Number.NumberType.Other,
                                CreatedOn = DatesAndTimes.Now,
                                CreatedBy = requestorId,
                                EditedOn = DatesAndTimes.Now,
                                EditedBy = requestorId
                            };
                            db.Numbers.Add(num);
                            db.PersonNumbers.Add(new DBData.Primary.Model.PersonNumber()
                            {
                                Number = num,
                                PersonID = first.exist.Teacher.PersonID
                            });
                        }

                        // Stamps the tracked detail row with the edit time and user.
                        first.exist.Details.EditedOn = DatesAndTimes.Now;
                        first.exist.Details.EditedBy = requestorId;

                        // Also stamps the input object, so the returned collection carries the
                        // same edit time and user for matched rows.
                        first.input.EditedOn = DatesAndTimes.Now;
                        first.input.EditedBy = requestorId;
                    }

                    // Runs with the same context while the edits are still pending, before the
                    // single SaveChangesAsync that commits them.
                    await Log.LogTypedChangeSet(SelteRia.Logging.Log.Operation.Edit, SelteRia.Logging.Log.DataType.TeacherDetails, ImportExport.FileType.DOF, calendar, log, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }
            return items;
        }
    }
}
