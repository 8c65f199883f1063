/*
 * Maintains student records: merging a student's person into another person, renumbering a
 * school's students, and recycling, restoring or deleting students. Each method checks the
 * requestor's access through DataAccessSecurity, then opens its own primary TDSContext. It loads
 * the affected rows with the navigation properties it will change, edits them in memory and
 * commits with SaveChangesAsync. Where audit entries are written through Log, they are added to
 * that same context, so they are saved together with the edits. The methods share no state, and
 * none of them depends on another being called first.
 */
using AutoMapper;
using static SelteRia.Business.ImportExport;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen;
using TDS = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class StudentData
    {
        /// <summary>
        /// Merge a student record into a person record
        /// </summary>
        /// <param name="studentId"></param>
        /// <param name="personId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task MergeStudentIntoPerson(int studentId, int personId, int requestorId)
        {
            // Both checks run before any context is opened.
            await DataAccessSecurity.CheckStudentAccess(studentId, requestorId);
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The student's current person is loaded with its address, email and phone link
                // rows and their linked values, because the merge below compares and re-points
                // those rows.
                var student = await ctx.Students
                    .Include(a => a.Person.PersonAddresses).ThenInclude(a => a.Address)
                    .Include(a => a.Person.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Include(a => a.Person.PersonNumbers).ThenInclude(a => a.Number)
                    .FirstOrDefaultAsync(a => a.StudentID == studentId);
                if (student == null) throw new Exception("Missing student record");

                // The target person is loaded with the same collections so the duplicate checks
                // compare against what it already holds. Addresses match on Line1 only, emails on
                // Address and numbers on PhoneNumber. A link row is moved by rewriting its
                // PersonID, and rows whose value the target already has stay on the old person.
                var person = await ctx.People
                    .Include(a => a.PersonAddresses).ThenInclude(a => a.Address)
                    .Include(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress)
                    .Include(a => a.PersonNumbers).ThenInclude(a => a.Number)
                    .FirstOrDefaultAsync(a => a.ID == personId);

                //Merge Addresses
                foreach (var address in student.Person.PersonAddresses)
                    if (!person.PersonAddresses.Any(a => a.Address.Line1 == address.Address.Line1))
                        address.PersonID = personId;
                //Merge Email
                foreach (var email in student.Person.PersonEmailAddresses)
                    if (!person.PersonEmailAddresses.Any(a => a.EmailAddress.Address == email.EmailAddress.Address))
                    {
                        email.PersonID = personId;
                        // A moved email is marked non-primary, leaving whichever email the target
                        // already flags as primary as it was.
                        email.EmailAddress.Primary = false;
                    }
                //Merge Phone Numbers
                foreach (var number in student.Person.PersonNumbers)
                    if (!person.PersonNumbers.Any(a => a.Number.PhoneNumber == number.Number.PhoneNumber))
                        number.PersonID = personId;

                //Merge person record
                var oldPerson = student.Person;
                // The student is re-pointed before the old person is removed, so the student no
                // longer references that person when changes are saved.
                student.Person = person;

                ctx.People.Remove(oldPerson);
                // One save commits the moved link rows, the re-pointed student and the removal
                // together.
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// updates student order
        /// </summary>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public static async Task UpdateOrders(int schoolId, int requestorId, IEnumerable<Model.Student> items = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // Gathers one change set per student whose number actually changes.
            var logs = new TypedLogChangeSetCollection<TDS.Student>();

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Only non-archived students of this school are read, sorted by their current
                // Number, so their relative order is kept while gaps and repeats are closed.
                // Example: numbers 1, 3, 3, 7 become 1, 2, 3, 4. The first and third keep their
                // values, 3 becomes 2 and 7 becomes 4.
                var dbItems = await ctx.SchoolStudents
                    .Include(a => a.Student).ThenInclude(a => a.Person)
                    .Where(a => a.SchoolID == schoolId && !a.Student.IsArchived)
                    .Select(a => a.Student)
                    .OrderBy(a => a.Number)
                    .ToArrayAsync();

                // The index is 1-based because it is incremented before the comparison.
                var index = 0;
                foreach (var dbItem in dbItems)
                {
                    index++;
                    // A student already at its position gets no change set, no edit stamp and no
                    // Order update.
                    if (dbItem.Number == index)
                        continue;
                    // The change set is keyed by StudentID and labelled with the first and last
                    // name and the Code.
                    var changeSet = new TypedLogChangeSet<TDS.Student>(dbItem.StudentID, dbItem.Person.FirstName + " " + dbItem.Person.LastName, dbItem.Code, dbItem);

                    // No other line here writes Number, so the new position goes through this
                    // call.
                    changeSet.LoggedChange(dbItem, nameof(dbItem.Number), index);

                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    logs.Add(changeSet);

                    // items is optional. When given, the caller's matching model receives the new
                    // Order, so the caller sees the renumbering without reloading. Students absent
                    // from items are skipped.
                    var item = items?.FirstOrDefault(a => a.ID == dbItem.StudentID);
                    if (item != null)
                        item.Order = index;
                }

                // The log goes through ctx before the save, so the renumbering and its audit
                // entries commit in the same SaveChangesAsync.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Student, logs, requestorId, ctx);

                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Marks student as recycled (appears in the Recycle Bin)
        /// </summary>
        /// <param name="studentIds"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task RecycleStudents(IEnumerable<int> studentIds, int requestorId)
        {
            await DataAccessSecurity.CheckStudentAccess(studentIds, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Person and its Users are loaded because recycling a student also stamps its
                // person and every user account of that person. Ids with no matching student are
                // simply not in the result.
                var items = await ctx.Students
                    .Include(a => a.Person).ThenInclude(a => a.Users)
                    .Where(a => studentIds.Contains(a.StudentID)).ToArrayAsync();

                foreach (var item in items)
                {
                    item.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    item.RecycledBy = requestorId;

                    item.Person.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                    item.Person.RecycledBy = requestorId;
                    foreach (var user in item.Person.Users)
                    {
                        user.RecycledOn = ZenvaFen.DatesAndTimes.Now;
                        user.RecycledBy = requestorId;
                    }
                }
                // The log entries are added to this context and saved with the recycle.
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Student, null, null, "StudentID", "{Person.FirstName} {Person.LastName}", "Code", "Code", items, requestorId, ctx);
                // Commits the recycle stamps on students, persons and users together with the log
                // entries.
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes student recycled flag
        /// </summary>
        /// <param name="studentIds"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task RestoreStudents(IEnumerable<int> studentIds, int requestorId)
        {
            List<NORLAVEX_Student> students = new List<NORLAVEX_Student>();

            await DataAccessSecurity.CheckStudentAccess(studentIds, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var items = await ctx.Students
                    .Include(a => a.Person).ThenInclude(a => a.Users)
                    .Where(a => studentIds.Contains(a.StudentID)).ToArrayAsync();

                // Clearing both fields on the student, its person and each user undoes the three
                // levels that RecycleStudents stamps.
                foreach (var item in items)
                {
                    item.RecycledOn = null;
                    item.RecycledBy = null;

                    item.Person.RecycledOn = null;
                    item.Person.RecycledBy = null;
                    foreach (var user in item.Person.Users)
                    {
                        user.RecycledOn = null;
                        user.RecycledBy = null;
                    }
                }
                // Uses the same key, display and code arguments as the recycle log, with the
                // Restore operation.
                await Log.MultiLog(Log.Operation.Restore, Log.DataType.Student, null, null, "StudentID", "{Person.FirstName} {Person.LastName}", "Code", "Code", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Deletes a student
        /// </summary>
        /// <param name="studentIds"></param>
        /// <param name="schoolId"></param>
        /// <param name="requestorId"></param>
        /// <returns></returns>
        public static async Task DeleteStudents(IEnumerable<int> studentIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckStudentAccess(studentIds, requestorId);

            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                var items = await ctx.Students
                    .Include(a => a.Person)
                    .Where(a => studentIds.Contains(a.StudentID)).ToArrayAsync();

                // The first save persists RecycledBy on each person before the removal is issued.
                // This method writes no log entry.
                foreach (var item in items)
                    item.Person.RecycledBy = requestorId;

                await ctx.SaveChangesAsync();


                // Distinct drops repeats when several selected students share one person, which
                // MergeStudentIntoPerson can produce. Only Person rows are passed for removal
                // here.
                ctx.People.RemoveRange(items.Select(a => a.Person).Distinct());


                // The second save carries out the removal.
                await ctx.SaveChangesAsync();
            }
        }

    }
}
