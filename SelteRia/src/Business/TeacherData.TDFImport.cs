/*
 * Imports the teachers of one school from a TDF file into the primary database and returns how
 * many rows were skipped, inserted, updated and archived. ImportFromTDF reads the file's teachers
 * and loads the school's non-deleted teachers in one query. It then matches each file row to a
 * stored teacher by Code: unmatched rows become new teacher and person records, and matched rows
 * are updated through a change set that records each field change. When the options ask for it,
 * stored teachers with no matching row are archived. Changes are saved, audit logs are written and
 * saved, and UpdateOrders then rebuilds the school's ordering.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using SelteRia.DataManagers;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static SelteRia.Model.NORLAVEX_Number;
using ZenvaFen;

namespace SelteRia.Business
{
    /// <summary>
    /// Teacher Data Source.
    /// </summary>
    public partial class TeacherData
    {
        /// <summary>
        /// requestorId is stamped as creator or editor on every row this touches and is passed to
        /// the file lookup and the logs. A null options leaves archiving off.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, Guid authenticationSession, ILogger logger, SchoolSetupOptions options = null)
        {
            // Divisor for the two limit fields in the update branch; every other scaled field
            // divides by the literal 100.
            int sac = 100;
            string typeName = "Teachers";
            TDFFileManager tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
            TDFFileReaderWriter readerWriter = await tdfData.GetReaderWriter();
            IEnumerable<TDS_Teacher> importTeachers = readerWriter.ReadTeachers();
            NORLAVEX_ImportLog result = new NORLAVEX_ImportLog();
            List<DBData.Primary.Model.Teacher> addItems = new List<DBData.Primary.Model.Teacher>();
            List<SelteRia.DBData.Primary.Model.Teacher> updItems = new List<SelteRia.DBData.Primary.Model.Teacher>();
            List<SelteRia.DBData.Primary.Model.Teacher> arcItems = new List<SelteRia.DBData.Primary.Model.Teacher>();
            TypedLogChangeSetCollection<SelteRia.DBData.Primary.Model.Teacher> logs = new TypedLogChangeSetCollection<SelteRia.DBData.Primary.Model.Teacher>();
            using (DBData.Primary.TDSContext ctx = new TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // Loads the school's teachers together with their school links, person, the
                // person's school links and email addresses, because the update and archive steps
                // below read or change all of these. Teachers marked IsDeleted are left out, so
                // they are never matched or archived.
                DBData.Primary.Model.Teacher[] items = await ctx.Teachers.Include(a => a.SchoolTeachers).Include(a => a.Person).ThenInclude(a => a.SchoolPeople)
                    .Include(a => a.Person).ThenInclude(a => a.PersonEmailAddresses).ThenInclude(a => a.EmailAddress).Where(a => a.SchoolTeachers.Any(b => b.SchoolID == schoolId) && !a.IsDeleted).ToArrayAsync();
                //handle any empty codes
                IEnumerable<TDS_Teacher> skippedItems = importTeachers.Where(a => string.IsNullOrEmpty(a.Code));
                // The count and the Except below both use this query, so rows with a null or empty
                // Code are counted once and dropped before matching.
                if (skippedItems.Any())
                {
                    // The skip count is reported in the result, but the import continues with the
                    // remaining rows.
                    result.SkippedItems.Add(new NORLAVEX_SkippedRecordCount() { Name = typeName, Count = skippedItems.Count(), Reason = "Empty Codes" });
                    // Calling ToArray fixes the remaining rows, so the loop runs over a stored
                    // array.
                    importTeachers = importTeachers.Except(skippedItems).ToArray();
                }
                // A single counter is shared by both branches. New teachers take the next value in
                // turn, and updated teachers take it only when their file Number is zero or less.
                int index = 0;
                foreach (TDS_Teacher item in importTeachers)
                {
                    // items is loaded before the loop, so a teacher added earlier in this loop is
                    // never found here. Each repeat of an unmatched code adds another teacher, and
                    // each repeat of a matched code updates that teacher again and is counted
                    // again.
                    DBData.Primary.Model.Teacher match = items.FirstOrDefault(a => a.Code == item.Code);
                    if (match == null)
                    {
                        // The load and limit values from the file are divided by 100, so a file
                        // value of 500 is stored as 5. The other numeric fields start at zero, and
                        // the flags start false.
                        DBData.Primary.Model.Teacher et = new DBData.Primary.Model.Teacher()
                        {
                            Code = item.Code,
                            ProposedAllotment = 0, //Guidlines say not to know this value,
                            DaysUnavailable = 0,
                            PeriodsUnavailable = 0,
                            ProposedLoad = (item.ProposedLoad / 100),
                            MaxYDLoad = 0,
                            ActualLoad = item.ActualLoad / 100,
                            FinalLoad = 0,
                            Priority = 0,
                            CycleLimit = item.CycleLimit / 100,
                            OverallLimit = item.OverallLimit / 100,
                            Uncounted = 0,
                            PeriodsOff = false,
                            ConsecutivePeriods = false,
                            Eligible = false,
                            Key = Guid.Empty
                        };
                        // Missing name parts become empty strings, and a missing gender is passed
                        // to GenderToShort as "N". An email, when present, becomes the person's
                        // only address and is marked primary.
                        DBData.Primary.Model.Person et1 = new DBData.Primary.Model.Person()
                        {
                            FirstName = item.FirstName ?? "",
                            MiddleName = item.MiddleName ?? "",
                            LastName = item.LastName ?? "",
                            Gender = UtilityMethods.GenderToShort(item.Gender ?? "N"),
                            PersonEmailAddresses = (string.IsNullOrEmpty(item.Email) ? new List<PersonEmailAddress>() : new List<PersonEmailAddress>(1)
                            {
                                new PersonEmailAddress() { EmailAddress = new DBData.Primary.Model.EmailAddress() { Address = item.Email, Primary = true, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId } }
                            }),
                            SchoolPeople = new List<SchoolPerson>(1)
                            {
                                new SchoolPerson() { SchoolID = schoolId}
                            },
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId
                        };
                        // New teachers ignore the file's Number: the first new row gets Number and
                        // Order 1, the next gets 2, and so on.
                        et.Number = ++index;
                        et.Order = index;
                        et.CreatedOn = DateTime.UtcNow;
                        et.CreatedBy = requestorId;
                        et.EditedOn = DateTime.UtcNow;
                        et.EditedBy = requestorId;
                        et.IsDeleted = false;
                        et.IsArchived = false;
                        et.SchoolTeachers = new List<SchoolTeacher>(1) { new SchoolTeacher() { SchoolID = schoolId } };

                        et.Person = et1;

                        DBData.Primary.Model.Teacher newItem = et;
                        ctx.Teachers.Add(newItem);
                        addItems.Add(newItem);
                    }
                    else
                    {
                        // The change set is keyed by the stored teacher's ID, display name and
                        // code. Each LoggedChange call below compares a field with its incoming
                        // value, and the set is later written to the edit log.
                        TypedLogChangeSet<DBData.Primary.Model.Teacher> changeSet = new TypedLogChangeSet<DBData.Primary.Model.Teacher>(match.TeacherID, $"{match.Person.FirstName} {match.Person.LastName}", match.Code, match);
                        changeSet.LoggedChange(match, item, "Code");
                        // Null name and gender fields fall back to the stored value, so a blank
                        // cell in the file leaves that field unchanged.
                        changeSet.LoggedChange(match.Person, nameof(DBData.Primary.Model.Person.Title), item.Title ?? match.Person.Title);
                        changeSet.LoggedChange(match.Person, nameof(DBData.Primary.Model.Person.FirstName), item.FirstName ?? match.Person.FirstName);
                        changeSet.LoggedChange(match.Person, nameof(DBData.Primary.Model.Person.MiddleName), item.MiddleName ?? match.Person.MiddleName);
                        changeSet.LoggedChange(match.Person, nameof(DBData.Primary.Model.Person.LastName), item.LastName ?? match.Person.LastName);
                        changeSet.LoggedChange(match.Person, nameof(DBData.Primary.Model.Person.Gender), UtilityMethods.GenderToShort(item.Gender ?? match.Person.Gender));
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Teacher.ProposedLoad), item.ProposedLoad / 100);
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Teacher.ActualLoad), item.ActualLoad / 100);
                        // A missing limit keeps the stored value as it is. Only a value taken
                        // from the file is divided by sac.
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Teacher.CycleLimit), (item.CycleLimit / sac ?? match.CycleLimit));
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Teacher.OverallLimit), (item.OverallLimit / sac ?? match.OverallLimit));
                        // If the file Number is positive, it is used for both Order and Number.
                        // Otherwise index is incremented here; if index was 1, Order becomes 2.
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Teacher.Order), (item.Number > 0 ? item.Number : ++index));
                        // This reads index without incrementing it, so it relies on the Order line
                        // above having run first and gets the same value, 2 in that example.
                        changeSet.LoggedChange(match, nameof(DBData.Primary.Model.Teacher.Number), (item.Number > 0 ? item.Number : index));

                        //Email Address
                        if (!string.IsNullOrEmpty(item.Email))
                        {
                            // An existing address equal to the file's email is preferred. Failing
                            // that, the current primary address is chosen and will be overwritten.
                            DBData.Primary.Model.PersonEmailAddress matchedEmail = match.Person.PersonEmailAddresses?.FirstOrDefault(a => a.EmailAddress.Address == item.Email);
                            if (matchedEmail == null)
                            {
                                matchedEmail = match.Person.PersonEmailAddresses?.FirstOrDefault(a => a.EmailAddress.Primary);
                            }
                            //Mark all as non-primary
                            foreach (var emailAddress in match.Person.PersonEmailAddresses)
                                emailAddress.EmailAddress.Primary = false;

                            if (matchedEmail == null)
                                match.Person.PersonEmailAddresses.Add(new PersonEmailAddress() { EmailAddress = new DBData.Primary.Model.EmailAddress() { Address = item.Email, Primary = true, CreatedOn = DateTime.UtcNow, CreatedBy = requestorId, EditedOn = DateTime.UtcNow, EditedBy = requestorId } });
                            else
                            {
                                // When the match came from the primary fallback, this replaces
                                // that address's text instead of adding a second row.
                                matchedEmail.EmailAddress.Address = item.Email;
                                matchedEmail.EmailAddress.Primary = true;
                                matchedEmail.EmailAddress.EditedOn = DateTime.UtcNow;
                                matchedEmail.EmailAddress.EditedBy = requestorId;
                            }
                        }

                        // A matched teacher is always un-archived, so a teacher archived by an
                        // earlier import comes back when it reappears in the file.
                        match.IsArchived = false;
                        match.EditedOn = DateTime.UtcNow;
                        match.EditedBy = requestorId;
                        // updItems also serves as the set of matched teachers that the archive
                        // step excludes.
                        updItems.Add(match);
                        logs.Add(changeSet);
                    }
                }
                // Archiving runs only when options is given and ArchiveExisting is true.
                if (options?.ArchiveExisting ?? false)
                {
                    foreach (DBData.Primary.Model.Teacher item in items.Where(a => !updItems.Contains(a)))
                    {
                        // Teachers that are already archived are skipped, so they do not count as
                        // archived again.
                        if (item.IsArchived) continue;

                        item.IsArchived = true;
                        item.Person.IsArchived = true;
                        // Only this school's SchoolPerson links are removed, so the person's links
                        // to other schools stay.
                        if (item.Person.SchoolPeople?.Any() ?? false)
                            ctx.SchoolPeople.RemoveRange(item.Person.SchoolPeople.Where(a => a.SchoolID == schoolId).ToArray());
                        item.EditedOn = DateTime.UtcNow;
                        item.EditedBy = requestorId;
                        arcItems.Add(item);
                    }
                }
                // The first save writes the inserts, edits and archives. The log calls below run
                // after it, so they see the added teachers as stored rows.
                await ctx.SaveChangesAsync();
                if (addItems.Any())
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.Teacher, null, null, "TeacherID", "{Person.FirstName} {Person.LastName}", "Code", "Code", addItems, requestorId, ctx);
                if (updItems.Any())
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Teacher, logs, requestorId, ctx);
                // The second save writes whatever the log calls added to the same context.
                await ctx.SaveChangesAsync();
                // If options.ArchiveExisting is off, ArchiveCount is zero. After the context is
                // disposed, UpdateOrders rebuilds the school's ordering in a separate step.
                result.UpsertCounts.Add(new NORLAVEX_UpsertCount() { Name = typeName, InsertCount = addItems.Count(), UpdateCount = updItems.Count(), ArchiveCount = arcItems.Count() });
            }
            //re-ordering
            await UpdateOrders(schoolId, requestorId);
            return result;
        }
    }
}
