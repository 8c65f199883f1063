/*
 * Merges one teacher's person record into another person, and marks teachers as recycled or
 * restored. Each method checks the requestor's access first, then works in one context and commits
 * everything with a single SaveChangesAsync. The merge moves the old person's non-duplicate
 * address, email and number link rows onto the target person, points the teacher at the target,
 * and removes the old person. Recycle and restore set or clear RecycledOn and RecycledBy on the
 * teacher, its person and that person's users. They write log entries into the same context before
 * saving.
 */
using AutoMapper;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using System.Security.Cryptography;
using static SelteRia.Logging.Log;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen;
using System.ComponentModel.Design;
using Azure;
using Operation = SelteRia.Logging.Log.Operation;
using System.Runtime.CompilerServices;
using System.Collections.Immutable;

namespace SelteRia.Business
{
    public partial class TeacherData
    {
        public static async Task MergeTeacherIntoPerson(int teacherId, int personId, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherAccess(teacherId, requestorId);
            await DataAccessSecurity.CheckPersonAccess(personId, requestorId);

            using (var ctx = new TDSContext())
            {
                // The addresses, emails and numbers are loaded together with their linked entities
                // because the duplicate tests below read Address.Line1, EmailAddress.Address and
                // Number.PhoneNumber through them.
                var teacher =
                    await ctx.Teachers
                        .Include(a => a.Person)
                        .ThenInclude(a => a.PersonAddresses)
                        .ThenInclude(a => a.Address)
                        .Include(a => a.Person)
                        .ThenInclude(a => a.PersonEmailAddresses)
                        .ThenInclude(a => a.EmailAddress)
                        .Include(a => a.Person)
                        .ThenInclude(a => a.PersonNumbers)
                        .ThenInclude(a => a.Number)
                        .FirstOrDefaultAsync(a => a.TeacherID == teacherId);

                if (teacher == null)
                    throw new Exception("Missing teacher record");

                var person =
                    await ctx.People
                        .Include(a => a.PersonAddresses)
                        .ThenInclude(a => a.Address)
                        .Include(a => a.PersonEmailAddresses)
                        .ThenInclude(a => a.EmailAddress)
                        .Include(a => a.PersonNumbers)
                        .ThenInclude(a => a.Number)
                        .FirstOrDefaultAsync(a => a.ID == personId);


                // Now add all the parts to the new person

                foreach (var address in teacher.Person.PersonAddresses)
                {
                    // Only Line1 is compared, so two addresses sharing a first line but differing
                    // in town count as duplicates. A duplicate's link row stays with the old
                    // person.
                    if (person.PersonAddresses.Any(a => a.Address.Line1 == address.Address.Line1))
                    {
                        // Duplicate. ignore.
                    }
                    else
                    {
                        // Only the link row's PersonID changes. The Address entity itself is
                        // neither copied nor altered.
                        address.PersonID = personId;
                    }
                }


                foreach (var email in teacher.Person.PersonEmailAddresses)
                {
                    // Emails count as duplicates when the address text is exactly equal, with no
                    // case folding in this comparison.
                    if (person.PersonEmailAddresses.Any(a => a.EmailAddress.Address == email.EmailAddress.Address))
                    {
                        // Duplicate. ignore.
                    }
                    else
                    {
                        email.PersonID = personId;
                        // Moved emails are marked non-primary, so the target person's existing
                        // emails keep their Primary flags unchanged.
                        email.EmailAddress.Primary = false;
                    }
                }


                foreach (var number in teacher.Person.PersonNumbers)
                {
                    if (person.PersonNumbers.Any(a => a.Number.PhoneNumber == number.Number.PhoneNumber))
                    {
                        // Duplicate. ignore.
                    }
                    else
                    {
                        number.PersonID = personId;
                    }
                }


                // The old person is captured before the teacher is repointed, because afterwards
                // teacher.Person no longer reaches it.
                var oldPerson = teacher.Person;
                // Move the teacher to the new person
                teacher.Person = person;

                ctx.People.Remove(oldPerson);

                // EF Core applies the reassigned links, the teacher's new person and the removal
                // in one save.
                await ctx.SaveChangesAsync();
            }
        }

        public static async Task RecycleTeachers(IEnumerable<int> teacherIds, int requestorId)
        {
            await DataAccessSecurity.CheckTeacherAccess(teacherIds, requestorId);

            using (var ctx = new TDSContext())
            {
                // Ids with no matching teacher are simply absent from the result and are skipped.
                // Users are included because they are recycled along with the person.
                var items = await ctx.Teachers.Include(a => a.Person).ThenInclude(a => a.Users).Where(a => teacherIds.Contains(a.TeacherID)).ToArrayAsync();
                foreach (var item in items)
                {
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;

                    item.Person.RecycledOn = DatesAndTimes.Now;
                    item.Person.RecycledBy = requestorId;

                    // Every user linked to the teacher's person is recycled, not only those tied
                    // to the teacher.
                    foreach (var user in item.Person.Users)
                    {
                        user.RecycledOn = DatesAndTimes.Now;
                        user.RecycledBy = requestorId;
                    }
                }

                // The log entries are added to this context and saved with the recycle.
                await SelteRia.Logging.Log.MultiLog(Operation.Recycle, DataType.Teacher, null, null, "TeacherID", "{Person.FirstName} {Person.LastName}", "Code", "Code", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }

        public static async Task RestoreTeachers(IEnumerable<int> teacherIds, int requestorId)
        {
            var returnList = new List<TDS_Teacher>();

            await DataAccessSecurity.CheckTeacherAccess(teacherIds, requestorId);

            using (var ctx = new TDSContext())
            {
                // This loads the same graph as RecycleTeachers so that all three levels can be
                // restored.
                var items = await ctx.Teachers.Include(a => a.Person).ThenInclude(a => a.Users).Where(a => teacherIds.Contains(a.TeacherID)).ToArrayAsync();
                foreach (var item in items)
                {
                    // Clearing both fields to null reverses RecycleTeachers at the teacher, person
                    // and user levels.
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

                // Restore is logged with the same name template and key fields as recycle. Because
                // the log entries are added to ctx, they are saved together with the restore
                // below.
                await SelteRia.Logging.Log.MultiLog(Operation.Restore, DataType.Teacher, null, null, "TeacherID", "{Person.FirstName} {Person.LastName}", "Code", "Code", items, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }        
        }
    }
}
