/*
 * Reads, adds, updates, recycles and renumbers emergency teacher rows for a calendar, opening a
 * fresh TDSContext per call and, in most public methods, first awaiting a DataAccessSecurity check
 * for the requestor. Reads go through the DO_GetEmergencyTeacherDetails stored procedure and wrap
 * each row as an EmergencyTeacher, dropping recycled rows and, in the dated forms, archived ones.
 * Add and update paths validate codes, pass in-batch and database clashes to
 * UtilityMethods.CheckDuplicates, save, and then re-read through a list method so the returned and
 * logged items carry person names. Adding shifts existing Order values and then calls
 * RefreshEmergencyTeacherOrder to renumber the active rows. Single-item methods wrap their
 * argument in an array and delegate to the plural forms.
 */
using Microsoft.Data.SqlClient;
using AutoMapper.Internal;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.Daily;
using static SelteRia.Business.ImportExport;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Business.DailyOrganiser
{
    /// <summary>
    /// Handles data access for the emergency teacher table. Uses this over linq entities.
    /// </summary>
    public partial class EmergencyTeacherData
    {
        /// <summary>
        /// Counts rows for the calendar straight from the table after the calendar access check.
        /// </summary>
        public static async Task<int> GetEmergencyTeacherCount(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            
            int count = 0;
            using (TDSContext db = new TDSContext())
            {
                // The only filter is the calendar, so recycled and archived rows are counted too,
                // and the result can be larger than the length of either GetEmergencyTeacher_List
                // overload.
                count = await db.DO_EmergencyTeachers.Where(p => p.CalendarID == calendarId).CountAsync();
            }

            return count;
        }

        /// <summary>
        /// Returns the emergency teacher list
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<EmergencyTeacher>> GetEmergencyTeacher_List(int calendarId, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            EmergencyTeacher[] items;
            using (TDSContext db = new TDSContext())
            {
                // Only recycled rows are dropped here; archived rows stay, unlike the dated
                // overload. ToArray runs inside the using block, so the rows are materialised
                // before the context is disposed.
                items = (await db.StoredProcedures.DO_GetEmergencyTeacherDetails(calendarId)).Where(a=> !a.RecycledOn.HasValue).Select(a => new EmergencyTeacher(a)).ToArray();
            }
            return items;
        }

        /// <summary>
        /// Returns the emergency teacher list
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<EmergencyTeacher>> GetEmergencyTeacher_List(int calendarId, DateTime date, int requestorId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            EmergencyTeacher[] items;
            using (TDSContext db = new TDSContext())
            {
                // date.Date drops the time part, so 14:30 on a day asks the procedure for midnight
                // of that day. Both recycled and archived rows are excluded. Each item then gets
                // SetFullName, which the undated overload does not call.
                items = (await db.StoredProcedures.DO_GetEmergencyTeacherDetails(calendarId, date.Date)).Where(a=> !a.RecycledOn.HasValue && !a.ArchiveId.HasValue).Select(a => new EmergencyTeacher(a)).ToArray();
                foreach (var entry in items)
                    entry.SetFullName();
            }
            return items;
        }
        /// <summary>
        /// Returns the emergency teacher
        /// </summary>
        /// <returns></returns>
        public static async Task<EmergencyTeacher?> GetEmergencyTeacher(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckEmergencyTeacherAccess(itemId, requestorId);

            EmergencyTeacher? item = null;
            using (TDSContext db = new TDSContext())
            {
                // The calendar is looked up only because the stored procedure is keyed by
                // calendar; FirstAsync throws if no row has this id.
                var calendarId = await db.DO_EmergencyTeachers.Where(a => a.Id == itemId).Select(a => a.CalendarID).FirstAsync();
                // No RecycledOn filter is applied, so a recycled teacher is still returned. If the
                // id is not among the procedure's rows the loop never runs and null is returned.
                foreach (var entry in (await db.StoredProcedures.DO_GetEmergencyTeacherDetails(calendarId)).Where(a=>a.Id == itemId).Select(a => new EmergencyTeacher(a)).Take(1))
                {
                    item = entry;
                }

            }

            return item;
        }

        /// <summary>
        /// Returns the details of the specific emergency teacher
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async Task<EmergencyTeacher?> GetEmergencyTeacherDetails(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckEmergencyTeacherAccess(itemId, requestorId);

            EmergencyTeacher? item;
            using (TDSContext db = new TDSContext())
            {
                // Reads the table row directly instead of the stored procedure and builds the
                // EmergencyTeacher from it; FirstOrDefaultAsync yields null when the id does not
                // exist.
                item = await db.DO_EmergencyTeachers.Where(a => a.Id == itemId).Select(a => new EmergencyTeacher(a)).FirstOrDefaultAsync();
            }

            return item;
        }

        /// <summary>
        /// Builds an unsaved teacher with every key at 0 and the created and edited stamps set to
        /// now and the requestor; no access check or database call happens. The zero ID is what
        /// AddEmergencyTeachers needs, since it rejects items with a positive ID.
        /// </summary>
        public static EmergencyTeacher GetNewEmergencyTeacher(string name, int requestorId)
        {
            return new EmergencyTeacher(new DO_EmergencyTeacher
            {
                Id = 0,
                SchoolID = 0,
                CalendarID = 0,
                TeacherID = 0,
                Notes = null,
                Order = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledBy = null,
                RecycledOn = null
            });
        }

        public static async Task<EmergencyTeacher?> AddEmergencyTeacher(EmergencyTeacher item, int schoolId, int calendarId, int requestorId)
        {
            // No file type or id is passed; the result is the first re-read row, or null when
            // nothing comes back.
            return (await AddEmergencyTeachers(new EmergencyTeacher[] { item }, schoolId, calendarId, null, null, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Empty input returns an empty list without an access check or any database work. Nothing
        /// is written until the first SaveChangesAsync after the loop, so a validation throw
        /// partway through leaves the database untouched, including the Order shifts already made
        /// on tracked rows.
        /// </summary>
        public static async Task<IEnumerable<EmergencyTeacher>> AddEmergencyTeachers(IEnumerable<EmergencyTeacher> items, int schoolId, int calendarId, FileType? fileType, int? fileId, int requestorId)
        {

            List<EmergencyTeacher> result = new List<EmergencyTeacher>();

            if (items.Any())
            {

                List<DO_EmergencyTeacher> dbItems = new List<DO_EmergencyTeacher>();

                // The access check sits inside the non-empty branch, so it only runs when there is
                // something to add.
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

                using (TDSContext db = new TDSContext())
                {
                    // Duplicates are checked against the active rows of the target calendar.
                    // New items made by GetNewEmergencyTeacher start with CalendarID 0.
                    var existing = await db.DO_EmergencyTeachers
                        .Where(p => p.CalendarID.Equals(calendarId) && !p.RecycledOn.HasValue).ToArrayAsync();

                    // check duplicates
                    var duplicateCodeQuery = items.GroupBy(p => p.Code.ToUpper())
                        .Where(g => g.Count() > 1).Select(g => g.First().Code);
                    // Pairs active stored rows with incoming items on upper-cased code and keeps
                    // pairs with different ids. New items have ID 0, so every match counts: a
                    // stored "AB" and a new "ab" are reported as a duplicate.
                    var dbDuplicateCodeQuery = existing.Join(items, p => p.Teacher.Code.ToUpper(), q => q.Code.ToUpper(), (p, q) => new { p, q })
                        .Where(a => a.p.Id != a.q.ID).Select(a => a.p.Teacher.Code);
                    // Both the in-batch duplicates and the database clashes are handed over
                    // together under the label "code".
                    UtilityMethods.CheckDuplicates("code", duplicateCodeQuery, dbDuplicateCodeQuery);

                    // The DOF id is looked up on the first pass and reused while it is non-null;
                    // all items share calendarId, so one lookup serves the batch.
                    int? dofId = null;
                    foreach (var item in items)
                    {
                        // Items that already have a positive ID are rejected; only unsaved items,
                        // such as those from GetNewEmergencyTeacher, may be added.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing emergency teacher cannot be added, it must be updated");
                        }

                        if (item.Code == null || item.Code.Length < 1)
                        {
                            throw new InvalidInputException("Emergency teacher code should contain at least 1 character.");
                        }

                        // When HasData is set, the caller's created, edited and recycled values
                        // are kept as supplied.
                        if (!item.HasData)
                        {
                            // not checked or set (i.e. externally)
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                            item.RecycledOn = null;
                            item.RecycledBy = null;
                        }

                        // School and calendar always come from the parameters, overriding anything
                        // the item carried.
                        item.SchoolID = schoolId;
                        item.CalendarID = calendarId;

                        // This entity is the one added to the context; its Id is filled in by the
                        // save and used afterwards to pick the new rows out of the re-read list.
                        var data = item.EmergencyTeacherData;

                        // make space (doesn't matter if this fails, its just a change to the prior setting)
                        var exItems = await db.DO_EmergencyTeachers.Where(a => a.CalendarID.Equals(item.CalendarID) && a.Order >= data.Order).ToArrayAsync();
                        // Every row in the calendar with Order at or above the new one moves up by
                        // one, recycled rows included. For example, stored orders 1, 2, 3 and a
                        // new item at 2 become 1, 3, 4 with the new row at 2. Rows added earlier
                        // in this batch are not saved yet, so the query does not see or shift
                        // them.
                        foreach (var exItem in exItems)
                            exItem.Order++;

                        // get DOF id for the file id, if possible...
                        dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(data.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();

                        // workaround - entity framework was handling the related teacher object from db, not the new one. T.ID never was 0
                        if (data.TeacherID > 0 && data.Teacher == null)
                            data.Teacher = await db.Teachers.Where(p => p.TeacherID.Equals(data.TeacherID)).FirstOrDefaultAsync();

                        // After queuing the insert, the next step links the teacher's person to
                        // the school through SchoolPeople when no link exists. That step
                        // dereferences data.Teacher, so each item needs either a Teacher object or
                        // a positive TeacherID that resolves to one.
                        db.DO_EmergencyTeachers.Add(data);

                        // add person number if not there (hence you can't choose existing teacher from list, you have to type in number)
                        if (await db.SchoolPeople.Where(p => p.PersonID == data.Teacher!.PersonID && p.SchoolID == data.SchoolID).FirstOrDefaultAsync() == null)
                            db.SchoolPeople.Add(new SchoolPerson
                            {
                                Person = data.Teacher!.Person,
                                SchoolID = schoolId
                            });

                        // Kept so their generated Ids can filter the re-read after saving.
                        dbItems.Add(data);
                    }

                    // This first save writes the inserts, Order shifts and school links, and it
                    // must come before the re-read because the stored procedure only sees saved
                    // rows with real Ids.
                    await db.SaveChangesAsync();

                    // adding contact - need the number...
                    result = (await GetEmergencyTeacher_List(calendarId, requestorId)).Where(a => dbItems.Select(b => b.Id).Contains(a.ID)).ToList();


                    // do logging - need names which come from Person, hence not in DO_EmergencyTeacher
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.EmergencyTeacher, FileType.DOF, dofId, "ID", null, "{FirstName} {LastName}", "Code", "Code", result.ToArray(), requestorId, schoolId, db);
                    // MultiLog takes the re-read items, which carry FirstName and LastName for the
                    // "{FirstName} {LastName}" text, and is given this context; this second save
                    // follows it so anything it queued there is written.
                    await db.SaveChangesAsync();
                    // items.First().CalendarID was set to calendarId in the loop, so the cache
                    // released is that of the target calendar.
                    await db.StoredProcedures.DO_ReleaseTeacherCache(items.First().CalendarID);
                }

                // fix their rotation etc
                await RefreshEmergencyTeacherOrder(calendarId);
            }
            // The returned rows were read before RefreshEmergencyTeacherOrder renumbered the
            // calendar, so their Order values can differ from the stored ones afterwards.
            return result;
        }

        /// <summary>
        /// Passes no file type or id, so the edit log gets nulls for both, and returns the first
        /// re-read row or null.
        /// </summary>
        public static async Task<EmergencyTeacher?> UpdateEmergencyTeacher(EmergencyTeacher item, int requestorId)
        {
            return (await UpdateEmergencyTeachers(new EmergencyTeacher[] { item }, null, null, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<EmergencyTeacher>> UpdateEmergencyTeachers(IEnumerable<EmergencyTeacher> items, FileType? fileType, int? fileId, int requestorId)
        {
            // Ids are gathered before the emptiness check; with no items the method skips all
            // database work and returns an empty list.
            var ids = items.Select(p => p.ID).ToArray();
            if (items.Any())
            {
                // Access is checked for the whole id set in one call.
                await DataAccessSecurity.CheckEmergencyTeacherAccess(ids, requestorId);

                // create map for cache coherency
                Dictionary<string, Tuple<int,string>> codeRemaps = new Dictionary<string, Tuple<int,string>>();
                // codeRemaps maps a stored code to its calendar and new code; it is applied
                // through a stored procedure only after the main save.
                using (TDSContext db = new TDSContext())
                {
                    // Only active rows of the first item's calendar are loaded, so every item must
                    // belong to that calendar and must not be recycled.
                    var existing = await db.DO_EmergencyTeachers
                        .Where(p => p.CalendarID.Equals(items.First().CalendarID) && !p.RecycledOn.HasValue).ToArrayAsync();

                    // check duplicates
                    var duplicateCodeQuery = items.Join(items, p => p.Code.ToUpper(), q => q.Code.ToUpper(), (p, q) => new { p, q })
                        .Where(a => a.p.ID != a.q.ID).Select(a => a.p.Code);
                    // The clash check compares incoming codes with stored codes, not with the
                    // batch's final state. Keeping your own code passes because the ids match, but
                    // swapping "AB" and "AC" between two teachers in one batch is reported as a
                    // duplicate.
                    var dbDuplicateCodeQuery = existing.Join(items, p => p.Teacher.Code.ToUpper(), q => q.Code.ToUpper(), (p, q) => new { p, q })
                        .Where(a => a.p.Id != a.q.ID).Select(a => a.p.Teacher.Code);
                    UtilityMethods.CheckDuplicates("code", duplicateCodeQuery, dbDuplicateCodeQuery);

                    // Collects one change set per item; they are written together after the loop.
                    TypedLogChangeSetCollection<EmergencyTeacher> logs = new TypedLogChangeSetCollection<EmergencyTeacher>();
                    foreach (var item in items)
                    {
                        // Items with ID 0 are rejected here; they have to go through the add path.
                        if (item.ID == 0) throw new InvalidInputException("A new emergency teachers cannot be updated, it must be inserted");
                        
                        if (item.Code == null || item.Code.Length < 1)
                        {
                            throw new InvalidInputException("Emergency teachers code should contain at least 1 character.");
                        }

                        // First throws if the item's ID is not an active row of the first item's
                        // calendar.
                        var dItem = existing.Where(p => p.Id.Equals(item.ID)).First();
                        // The change set takes its DOF id and school from the stored row's
                        // calendar, not from the fileType and fileId parameters.
                        var changeSet = new TypedLogChangeSet<EmergencyTeacher>(item.ID, item.ID.ToString(), item.ID.ToString(), item, fileType: FileType.DOF, fileId: dItem.Calendar.DOFID, currentSchoolId: dItem.Calendar.SchoolID);
                        logs.Add(changeSet);

                        // Code Remaps to fix calendar cache
                        if(dItem.Teacher.Code != item.Code)
                        {
                            // Dictionary.Add throws if two items share the same stored code.
                            codeRemaps.Add(dItem.Teacher.Code, new Tuple<int, string>(dItem.CalendarID, item.Code));
                        }

                        // fill all the null fields with empty strings for logging purposes
                        item.Title = item.Title ?? "";
                        item.FirstName = item.FirstName ?? "";
                        item.MiddleName = item.MiddleName ?? "";
                        item.LastName = item.LastName ?? "";
                        item.Code = item.Code ?? "";
                        item.Email = item.Email ?? "";
                        item.Phone = item.Phone ?? "";
                        item.Mobile = item.Mobile ?? "";
                        item.OtherPhone = item.OtherPhone ?? "";
                        item.Notes = item.Notes ?? "";

                        // Name fields are paired with the teacher's Person, Code and Priority with
                        // the Teacher, and Notes and Order with the emergency row itself.
                        changeSet.LoggedChange(dItem.Teacher.Person, item, "Title");
                        changeSet.LoggedChange(dItem.Teacher.Person, item, "FirstName");
                        changeSet.LoggedChange(dItem.Teacher.Person, item, "LastName");
                        changeSet.LoggedChange(dItem.Teacher.Person, item, "MiddleName");
                        changeSet.LoggedChange(dItem.Teacher, item, "Code");
                        changeSet.LoggedChange(dItem.Teacher, item, "Priority");
                        changeSet.LoggedChange(dItem, item, "Notes");
                        changeSet.LoggedChange(dItem, item, "Order");

                        // Only the first stored address is paired with the item; a person with no
                        // address gets a new one through PersonData.AddPersonAddress instead.
                        if (dItem.Teacher.Person.PersonAddresses.Any())
                        {
                            item.Address = item.Address ?? "";
                            item.Suburb = item.Suburb ?? "";
                            item.PostCode = item.PostCode ?? "";
                            item.State = item.State ?? "";
                            // update existing address
                            changeSet.LoggedChange(dItem.Teacher.Person.PersonAddresses.First().Address, item, "Line1", "Address");
                            changeSet.LoggedChange(dItem.Teacher.Person.PersonAddresses.First().Address, item, "City", "Suburb");
                            changeSet.LoggedChange(dItem.Teacher.Person.PersonAddresses.First().Address, item, "Postcode", "PostCode");
                            // State and Country are passed as ids resolved by GeographicData from
                            // the item's text values.
                            changeSet.LoggedChange(dItem.Teacher.Person.PersonAddresses.First().Address, "State", GeographicData.GetStateID(item.State!));
                            changeSet.LoggedChange(dItem.Teacher.Person.PersonAddresses.First().Address, "Country", GeographicData.GetCountryID(item.Country!));
                        }
                        else
                        {
                            // add new address
                            TDS_Address address = new TDS_Address
                            {
                                Line1 = item.Address ?? "",
                                City = item.Suburb ?? "",
                                Postcode = item.PostCode ?? "",
                                State = GeographicData.GetStateID(item.State ?? ""),
                                Country = GeographicData.GetCountryID(item.Country ?? ""),
                            };
                            await PersonData.AddPersonAddress(address, dItem.Teacher.PersonID, requestorId);
                        }

                        // Takes the first stored number of each type. A type with no stored number
                        // gets a new one holding the item's value, which is an empty string after
                        // the defaulting above.
                        var phone = dItem.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone)).FirstOrDefault();
                        var mobile = dItem.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile)).FirstOrDefault();
                        var other = dItem.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other)).FirstOrDefault();
                        if (phone != null)
                        {
                            changeSet.LoggedChange(phone, item, "PhoneNumber", "Phone");
                        }
                        else
                        {
                            NORLAVEX_Number number = new NORLAVEX_Number
                            {
                                Type = NORLAVEX_Number.NumberType.Phone,
                                PhoneNumber = item.Phone,
                            };
                            await PersonData.AddPersonNumber(number, dItem.Teacher.PersonID, requestorId);
                        }
                        if (mobile != null)
                        {
                            changeSet.LoggedChange(mobile, item, "PhoneNumber", "Mobile");
                        }
                        else
                        {
                            NORLAVEX_Number number = new NORLAVEX_Number
                            {
                                Type = NORLAVEX_Number.NumberType.Mobile,
                                PhoneNumber = item.Mobile,
                            };
                            await PersonData.AddPersonNumber(number, dItem.Teacher.PersonID, requestorId);
                        }
                        if (other != null)
                        {
                            changeSet.LoggedChange(other, item, "PhoneNumber", "OtherPhone");
                        }
                        else
                        {
                            NORLAVEX_Number number = new NORLAVEX_Number
                            {
                                Type = NORLAVEX_Number.NumberType.Other,
                                PhoneNumber = item.OtherPhone,
                            };
                            await PersonData.AddPersonNumber(number, dItem.Teacher.PersonID, requestorId);
                        }

                        // The first stored email gets the item's address and is flagged primary;
                        // every later one is flagged not primary.
                        if (dItem.Teacher.Person.PersonEmailAddresses.Count > 0)
                        {
                            // remove any primary flags
                            foreach (var address in dItem.Teacher.Person.PersonEmailAddresses.Skip(1))
                            {
                                changeSet.LoggedChange(address.EmailAddress, "Primary", false);
                            }

                            changeSet.LoggedChange(dItem.Teacher.Person.PersonEmailAddresses.First().EmailAddress, item, "Address", "Email");
                            changeSet.LoggedChange(dItem.Teacher.Person.PersonEmailAddresses.First().EmailAddress, "Primary", true);
                        }
                        else
                        {
                            // add a new email so that the main details now becomes the primary
                            await PersonData.AddPersonEmailAddress(dItem.Teacher.PersonID, item.Email, requestorId);
                        }

                        // custom cover teacher details
                        changeSet.LoggedChange(dItem, item, "SpareField1", "EmergencySpareField1");
                        // The row's SpareField1 to SpareField3 are paired with the item's
                        // EmergencySpareField1 to EmergencySpareField3.
                        changeSet.LoggedChange(dItem, item, "SpareField2", "EmergencySpareField2");
                        changeSet.LoggedChange(dItem, item, "SpareField3", "EmergencySpareField3");

                        // Edit stamps are set on every stored row in the batch, whether or not any
                        // field changed.
                        dItem.EditedOn = DatesAndTimes.Now;
                        dItem.EditedBy = requestorId;
                    }

                    // do logging - need names which come from Person, hence not in DO_EmergencyTeacher
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.EmergencyTeacher, fileType, fileId, logs, requestorId, db);

                    // One save covers every change tracked by the context, after the change sets
                    // have been handed to LogTypedChangeSet.
                    await db.SaveChangesAsync();

                    // if we have something that needs to be remapped, update the stored codes
                    if(codeRemaps.Any())
                    {
                        // Flattens the map so each remap carries its calendar, old code and new
                        // code.
                        var tuple = codeRemaps.Select(a => new { CalendarID = a.Value.Item1, OldCode = a.Key, NewCode = a.Value.Item2 });
                        
                        foreach (var remap in tuple)
                        {
                            // One procedure call per changed code: a teacher in calendar 3 renamed
                            // from "AB" to "AC" calls it with 3, "AB", "AC".
                            await db.StoredProcedures.DO_UpdateEmergencyTeacherCode(remap.CalendarID, remap.OldCode, remap.NewCode);
                        }
                    }

                    // Only the first item's calendar is released, in line with the single calendar
                    // the rows were loaded from.
                    await db.StoredProcedures.DO_ReleaseTeacherCache(items.First().CalendarID);
                }

            }

            // Re-reads the first item's calendar, which repeats the calendar access check, and
            // keeps only rows whose ids were in the input; empty input returns an empty list.
            return items.Any() ? (await GetEmergencyTeacher_List(items.Select(a => a.CalendarID).First(), requestorId)).Where(a => items.Select(a => a.ID).Contains(a.ID)).ToList() : [];
        }

        /// <summary>
        /// Recycles the selected emergency teacher by id.
        /// </summary>
        /// <param name="itemId">The primary key of the item to recycle.</param>
        public static async Task RecycleEmergencyTeacher(int itemId, int requestorId)
        {
            // Wraps the id in a one-element array.
            await RecycleEmergencyTeachers(new int[] { itemId }, requestorId);
        }
        /// <summary>
        /// Recycles the selected emergency teacher by ids.
        /// </summary>
        /// <param name="itemIds">The primary keys of the items to recycle.</param>
        public static async Task RecycleEmergencyTeachers(IEnumerable<int> itemIds, int requestorId)
        {
            // Recycling is a soft delete that stamps RecycledOn and RecycledBy. Ids with no row
            // are skipped without error, and rows that are already recycled are stamped again.
            await DataAccessSecurity.CheckEmergencyTeacherAccess(itemIds, requestorId);
            int? dofId = null;

            var count = itemIds.Count();

            List<EmergencyTeacher> items = new List<EmergencyTeacher>();
            using (TDSContext db = new TDSContext())
            {
                var dbItems = await db.DO_EmergencyTeachers.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
                foreach(var item in dbItems)
                {
                    // The snapshot for logging is taken from the table row before the recycle
                    // stamps are set.
                    items.Add(new EmergencyTeacher(item));
                    item.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    item.RecycledBy = requestorId;

                    // get DOF id for the file id, if possible...
                    dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
                }

                // Order values are left as they are here; they are compacted the next time an add
                // runs RefreshEmergencyTeacherOrder.
                await db.SaveChangesAsync();
            }

            // do logging - need names which come from Person, hence not in DO_EmergencyTeacher
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.EmergencyTeacher, FileType.DOF, dofId, "ID", "{FirstName} {LastName}", "Code", "Code", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Deletes the selected emergency teacher by id.
        /// </summary>
        /// <param name="itemId">The primary key of the item to delete.</param>
        public static async Task DeleteEmergencyTeacher(int itemId, int requestorId)
        {
            // Wraps the id in a one-element array for Delete.
            await Delete(new int[] { itemId }, requestorId);
        }

        /// <summary>
        /// Renumbers the emergency teacher order sequentially.
        /// </summary>
        /// <returns></returns>
        private static async Task RefreshEmergencyTeacherOrder(int calendarId)
        {
            // move the places about
            using (TDSContext db = new TDSContext())
            {
                // Only active rows are renumbered, taken in their current Order; recycled rows
                // keep whatever Order they had.
                var effItems = await db.DO_EmergencyTeachers.Where(a => a.CalendarID == calendarId && !a.RecycledOn.HasValue)
                    .OrderBy(a => a.Order).ToArrayAsync();
                // The query is already limited to one calendar, so this grouping yields at most
                // one list.
                var ets = effItems.GroupBy(a => a.CalendarID).Select(a => a.ToList());

                foreach (var calendarEts in ets)
                {
                    // Each row's new Order is its position plus one, so stored orders 1, 3, 4, 7
                    // become 1, 2, 3, 4.
                    foreach (var item in calendarEts.Select(a => new { EmergencyTeacher = a, Order = calendarEts.IndexOf(a) + 1 }))
                    {
                        item.EmergencyTeacher.Order = item.Order;
                    }
                }
                await db.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Unlike the public dated overload, the date is passed to the procedure as given, null
        /// included, and SetFullName is not called.
        /// </summary>
        private static async Task<IEnumerable<EmergencyTeacher>> GetCasual_List(int calendarId, int requestorId, DateTime? date = null)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            EmergencyTeacher[] items;
            using (TDSContext db = new TDSContext())
            {
                items = (await db.StoredProcedures.DO_GetEmergencyTeacherDetails(calendarId, date)).Where(a => !a.RecycledOn.HasValue && !a.ArchiveId.HasValue).Select(a => new EmergencyTeacher(a)).ToArray();
            }
            return items;
        }

        /// <summary>
        /// Differs from AddEmergencyTeachers in parameter order (calendar before school), in
        /// matching codes case-sensitively and without a null-code check, and in that it neither
        /// shifts or refreshes Order, nor adds SchoolPeople links, nor releases the teacher cache.
        /// </summary>
        public static async Task<IEnumerable<EmergencyTeacher>> AddEmergencyTeachersNG(IEnumerable<EmergencyTeacher> items, int calendarId, int schoolId, int requestorId)
        {
            EmergencyTeacher[] result = new EmergencyTeacher[0];
            if (items.Any())
            {
                await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

                using (TDSContext db = new TDSContext())
                {
                    var temp = new List<DO_EmergencyTeacher>();
                    // The DOF id is read once up front and is null when the calendar does not
                    // exist.
                    var dofId = (await db.DO_Calendars.FirstOrDefaultAsync(a => a.Id == calendarId))?.DOFID;
                    var existing = await db.DO_EmergencyTeachers.Where(a => a.CalendarID == calendarId && !a.RecycledOn.HasValue).ToArrayAsync();

                    // check duplicates
                    var duplicateCodeQuery = items.GroupBy(p => p.Code)
                        .Where(g => g.Count() > 1).Select(g => g.Key);
                    // The join matches codes exactly, so a new "ab" does not clash with a stored
                    // "AB".
                    var dbDuplicateCodeQuery = existing.Join(items, p => p.Teacher.Code, q => q.Code, (p, q) => new { p, q })
                        .Where(a => a.p.Id != a.q.ID).Select(a => a.p.Teacher.Code);
                    UtilityMethods.CheckDuplicates("code", duplicateCodeQuery, dbDuplicateCodeQuery);

                    foreach (var item in items)
                    {
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing emergency teacher cannot be added, it must be updated");
                        }

                        if (!item.HasData)
                        {
                            // not checked or set (i.e. externally)
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                            item.RecycledOn = null;
                            item.RecycledBy = null;
                        }

                        // A null or empty gender becomes "N"; anything else goes through
                        // GenderToShort.
                        item.Gender = item.Gender == null || item.Gender == "" ? "N" : UtilityMethods.GenderToShort(item.Gender);
                        item.Notes = item.Notes ?? "";
                        item.SchoolID = schoolId;
                        item.CalendarID = calendarId;
                        var data = item.EmergencyTeacherData;

                        // workaround - entity framework was handling the related teacher object from db, not the new one. T.ID never was 0
                        if (data.TeacherID > 0 && data.Teacher == null)
                            data.Teacher = await db.Teachers.FirstOrDefaultAsync(a => a.TeacherID == data.TeacherID);
                        // temp keeps the added entities so their generated Ids can filter the
                        // re-read after saving.
                        temp.Add(data);
                        db.DO_EmergencyTeachers.Add(data);
                    }

                    await db.SaveChangesAsync();
                    // items was non-empty, so temp has at least one entry. That row's creation day
                    // is passed to GetCasual_List, so a HasData item with an older CreatedOn
                    // changes the date queried.
                    var createdDate = temp.FirstOrDefault()!.CreatedOn;
                    result = (await GetCasual_List(calendarId, requestorId, createdDate.Date)).Where(a => temp.Select(b => b.Id).Contains(a.ID)).ToArray();

                    // do logging - need names which come from Person, hence not in DO_EmergencyTeacher
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.EmergencyTeacher, FileType.DOF, dofId, "ID", null, "{FirstName} {LastName}", "Code", "Code", result, requestorId, schoolId, db);
                    // The second save follows MultiLog, which was given this context.
                    await db.SaveChangesAsync();
                }
            }
            // Empty input returns an empty array with no access check.
            return result;
        }


    }
}
