/*
 * Edits, creates, confirms, recycles, restores and deletes web-preference student records and
 * their preference receipts. Each public method first runs a DataAccessSecurity check for
 * requestorId. Every method that touches the database opens its own primary TDSContext, loads
 * rows, changes the tracked entities and saves. The single-item recycle, restore and delete
 * methods forward to batch versions that walk the IDs in pages of 2000 and write one log after the
 * save. Parent confirmation updates also add and remove matching records in the authentication
 * context, which is saved after the primary one.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using dbm = SelteRia.DBData.Primary.Model;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using static SelteRia.Business.ImportExport;
using SelteRia.Logging;
using SelteRia.DBData.Authentication;
using authm = SelteRia.DBData.Authentication.Model;
using SelteRia.Model;
using SelteRia.Model.WebPreferences;

namespace SelteRia.Business.WebPreferences
{
    public partial class StudentData
    {
        /// <summary>
        /// Applies edits to existing students and returns the same items it was given, not rows
        /// reloaded from the database.
        /// </summary>
        public static async Task<IEnumerable<WP_Student>> UpdateWPStudents(IEnumerable<WP_Student> items, int schoolId, int requestorId)
        {
            // The access check covers every supplied ID and runs before any validation or database
            // read.
            await DataAccessSecurity.CheckWPStudentAccess(items.Select(a => a.ID), requestorId);

            var logs = new TypedLogChangeSetCollection<WP_Student>();
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // An ID of 0 marks a record that has never been saved, and one such item rejects
                // the whole batch before anything changes.
                if (items.Any(a => a.ID == 0))
                    throw new InvalidInputException("New records cannot be updated, they must be added");
                // A code made only of spaces passes this length test, while the last-name test
                // below rejects whitespace-only names.
                if (items.Any(a => a.Code.Length < 1))
                    throw new InvalidInputException("Each student must have a code with at least 1 character");
                if (items.Any(a => string.IsNullOrWhiteSpace(a.LastName)))
                    throw new InvalidInputException("Each student must have a last name with at least 1 character");

                var ids = items.Select(a => a.ID).ToArray();
                // The email, address and phone chains are loaded eagerly. Only rows that are not
                // recycled and whose underlying student is neither deleted nor archived are
                // fetched.
                var dbItems = await ctx.WP_Students
                    .Include(a => a.Student)
                    .ThenInclude(a => a.Person)
                    .ThenInclude(a => a.PersonEmailAddresses)
                    .ThenInclude(a => a.EmailAddress)
                    .Include(a => a.Student)
                    .ThenInclude(a => a.Person)
                    .ThenInclude(a => a.PersonAddresses)
                    .ThenInclude(a => a.Address)
                    .Include(a => a.Student)
                    .ThenInclude(a => a.Person)
                    .ThenInclude(a => a.PersonNumbers)
                    .ThenInclude(a => a.Number)
                    .Where(a => !a.RecycledOn.HasValue && !a.Student.IsDeleted && !a.Student.IsArchived && ids.Contains(a.ID))
                    .ToArrayAsync();

                foreach (var item in items)
                {
                    var dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    // An item whose row does not exist or was filtered out is skipped without
                    // error, yet it still appears in the returned list.
                    if (dbItem == null)
                    {
                        continue;
                    }
                    else
                    {
                        // The change set is keyed by the item ID and labelled "FirstName
                        // LastName", for example "Ana Lee".
                        var changeSet = new TypedLogChangeSet<WP_Student>(item.ID, item.FirstName + " " + item.LastName, item.ID.ToString(), item);

                        // Only the email flagged Primary is edited in place, so a null or empty
                        // incoming Email overwrites it. A new primary address is added through
                        // PersonData only when none exists and the incoming Email is non-empty.
                        var itemEmail = dbItem.Student.Person.PersonEmailAddresses.FirstOrDefault(a => a.EmailAddress.Primary);
                        if (itemEmail != null)
                            itemEmail.EmailAddress.Address = item.Email;
                        else if (!string.IsNullOrEmpty(item.Email))
                            await PersonData.AddPersonEmailAddress(dbItem.Student.PersonID, item.Email, true, requestorId);

                        // These seven property names go through LoggedChange. Apart from Email, no
                        // other incoming property is touched in this method.
                        changeSet.LoggedChange(dbItem, item, "HomeGroup");
                        changeSet.LoggedChange(dbItem, item, "House");
                        changeSet.LoggedChange(dbItem, item, "RollClass");
                        changeSet.LoggedChange(dbItem, item, "YearLevel");
                        changeSet.LoggedChange(dbItem, item, "UnitCutoff");
                        changeSet.LoggedChange(dbItem, item, "Status");
                        changeSet.LoggedChange(dbItem, item, "AllowPrerequisiteBreaches");

                        // The edit stamp uses DatesAndTimes.Now, and only rows that were found
                        // receive it.
                        dbItem.EditedBy = requestorId;
                        dbItem.EditedOn = DatesAndTimes.Now;

                        logs.Add(changeSet);
                    }
                }

                // The log call receives ctx and runs before the single SaveChangesAsync.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Student, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
            return items;
        }

        /// <summary>
        /// Creates a preference-type receipt with its preference rows under one student and returns
        /// a model built from the saved entity.
        /// </summary>
        public static async Task<WP_Receipt> AddWPReceipt(WP_Receipt receipt, long studentId, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckWPStudentAccess(studentId, requestorId);
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Uses the same filter as the update: the row must not be recycled, and its
                // student must not be deleted or archived.
                var dbItem = await ctx.WP_Students.FirstOrDefaultAsync(a => !a.RecycledOn.HasValue && !a.Student.IsDeleted && !a.Student.IsArchived && a.ID == studentId);
                if (dbItem == null)
                    throw new InvalidInputException("Invalid student ID.");

                // Both the receipt and each preference take the student's WP_FileID. Their own
                // stamps use DateTime.UtcNow, while the student's edit stamp below uses
                // DatesAndTimes.Now.
                var dbReceipt = new dbm.WP_Receipt()
                {
                    WP_FileID = dbItem.WP_FileID,
                    WP_StreamID = receipt.StreamID,
                    Type = (int)WP_Receipt.ReceiptTypes.Preference,
                    IsManagerOverride = receipt.IsManagerOverride,
                    StudentConfirmed = receipt.StudentConfirmed,
                    CreatedOn = DateTime.UtcNow,
                    CreatedBy = requestorId,
                    EditedOn = DateTime.UtcNow,
                    EditedBy = requestorId,
                    WP_Preferences = receipt.Preferences.Select(p => new dbm.WP_Preference()
                    {
                        WP_FileID = dbItem.WP_FileID,
                        WP_GroupID = p.GroupID,
                        WP_GroupSubjectID = p.GroupSubjectID,
                        WP_SubjectID = p.SubjectID,
                        WP_ClassID = p.ClassID,
                        Subgrid = p.Subgrid,
                        Response = p.Response,
                        YesNo = p.YesNo,
                        Reserve = p.Reserve,
                        Breach = p.Breach,
                        GroupOrder = p.GroupOrder,
                        Order = p.Order,
                        CreatedOn = DateTime.UtcNow,
                        CreatedBy = requestorId,
                        EditedOn = DateTime.UtcNow,
                        EditedBy = requestorId,
                    }).ToList(),
                };

                // Adding through the navigation collection lets one save insert the receipt and
                // its preferences together. The model is built after the save, so keys generated
                // by the database are already set on dbReceipt.
                dbItem.WP_Receipts.Add(dbReceipt);

                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DatesAndTimes.Now;

                await ctx.SaveChangesAsync();
                return new WP_Receipt(dbReceipt);
            }
        }

        /// <summary>
        /// Marks one receipt as confirmed by the student. Calling it again leaves the flag true and
        /// only refreshes the edit stamp.
        /// </summary>
        public static async Task SubmitWPReceiptConfirmation(long receiptId, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckWPReceiptAccess(receiptId, requestorId);
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // A recycled receipt is treated the same as a missing one.
                var dbItem = await ctx.WP_Receipts.FirstOrDefaultAsync(
                    a => !a.RecycledOn.HasValue && a.ID == receiptId
                    );

                if (dbItem == null)
                    throw new InvalidInputException("Invalid receipt ID.");

                dbItem.StudentConfirmed = true;

                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DatesAndTimes.Now;

                await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Makes the receipt's parent confirmations match the given list, keyed by ContactID. It
        /// adds new contacts, updates existing ones and removes those left out. It returns one
        /// model per input entry.
        /// </summary>
        public static async Task<IEnumerable<WP_ParentConfirmation>> UpdateWPReceiptConfirmations(
            IEnumerable<WP_ParentConfirmation> confirmations, 
            long receiptId, 
            int schoolId, 
            int requestorId
            )
        {
            await DataAccessSecurity.CheckWPReceiptAccess(receiptId, requestorId);
            var result = new List<WP_ParentConfirmation>();
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false))
            using (var ctx2 = await AuthContext.GetContext(false))
            {
                var dbItem = await ctx.WP_Receipts
                    .Include(a => a.WP_ParentConfirmations)
                    .FirstOrDefaultAsync(
                        a => !a.RecycledOn.HasValue && a.ID == receiptId
                        );

                if (dbItem == null)
                    throw new InvalidInputException("Invalid receipt ID.");

                foreach (var confirmation in confirmations)
                {
                    // With duplicate ContactIDs in the input, the first entry adds a row and the
                    // second finds that row and updates it. The result then holds two models for
                    // the same row.
                    var dbConfirmation = dbItem.WP_ParentConfirmations.FirstOrDefault(
                        a => a.ContactID == confirmation.ContactID
                        );
                    if(dbConfirmation == null)
                    {
                        dbConfirmation = new dbm.WP_ParentConfirmation()
                        {
                            ContactID = confirmation.ContactID,
                            ResponseID = confirmation.ResponseID == Guid.Empty ? 
                                        Guid.NewGuid() : 
                                        confirmation.ResponseID,
                            SetOn = confirmation.SetOn,
                            ResponseDate = confirmation.ResponseDate,
                            Approval = (short?)confirmation.Approval,
                        };
                        dbItem.WP_ParentConfirmations.Add(dbConfirmation);
                        // The primary connection's database name is stored with the authentication
                        // record, next to the ResponseID.
                        var dbName = ctx.Database.GetDbConnection().Database;
                        ctx2.ParentConfirmations.Add(new authm.ParentConfirmation()
                        {
                            Id = dbConfirmation.ResponseID,
                            Database = dbName,
                        });
                    }
                    else
                    {
                        dbConfirmation.SetOn = confirmation.SetOn;
                        dbConfirmation.ResponseDate = confirmation.ResponseDate;
                        dbConfirmation.Approval = (short?)confirmation.Approval;
                    }
                    result.Add(new WP_ParentConfirmation(dbConfirmation));
                }

                // Rows added in the first loop carry ContactIDs taken from the input, so this pass
                // never removes them.
                foreach(var dbConfirmation in dbItem.WP_ParentConfirmations)
                {
                    if (!confirmations.Any(a => a.ContactID == dbConfirmation.ContactID))
                    {
                        ctx.WP_ParentConfirmations.Remove(dbConfirmation);
                        // A matching authentication record is removed only if one exists.
                        var authConfirmation = ctx2.ParentConfirmations.FirstOrDefault(a => a.Id == dbConfirmation.ResponseID);
                        if (authConfirmation != null)
                            ctx2.ParentConfirmations.Remove(authConfirmation);
                    }    
                }

                dbItem.EditedBy = requestorId;
                dbItem.EditedOn = DatesAndTimes.Now;

                // These are two separate saves on two contexts, with the primary saved first.
                await ctx.SaveChangesAsync();
                await ctx2.SaveChangesAsync();
            }
            return result;
        }

        /// <summary>
        /// Returns every confirmation linked to the receipt. Unlike the other receipt methods, it
        /// applies no recycled filter to the receipt.
        /// </summary>
        public static async Task<IEnumerable<WP_ParentConfirmation>> GetWPReceiptConfirmations(long receiptId, int requestorId)
        {
            await DataAccessSecurity.CheckWPReceiptAccess(receiptId, requestorId);
            using (var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                return await ctx.WP_ParentConfirmations.Where(a => a.WP_ReceiptID == receiptId).Select(a => new WP_ParentConfirmation(a)).ToArrayAsync();
            }
        }

        /// <summary>
        /// Delegates to the batch version with a one-element array.
        /// </summary>
        public static async Task RecycleWP_Student(long itemId, int requestorId)
        {
            await RecycleWP_Students(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Soft-deletes students by stamping RecycledOn and RecycledBy. The IDs are processed in
        /// pages of 2000 and saved once at the end.
        /// </summary>
        public static async Task RecycleWP_Students(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPStudentAccess(itemIds, requestorId);

            var page = 0;
            // For example, with 4500 IDs the loop takes 2000, 2000 and then 500 IDs, and count
            // goes 4500, 2500, 500, -1500. With no IDs the loop never runs, and the save and the
            // log see nothing.
            var count = itemIds.Count();
            var items = new List<WP_Student>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
            {
                // The 600-second command timeout applies to every query and to the final save on
                // this context.
                db.Database.SetCommandTimeout(600);
                while (count > 0)
                {
                    var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();

                    foreach (var item in db.WP_Students
                        .Where(p => tempIds.Contains(p.ID)))
                    {
                        // A model snapshot is collected for each row that is found, and those
                        // snapshots form the log entry.
                        items.Add(new WP_Student(item));

                        item.RecycledOn = DatesAndTimes.Now;
                        item.RecycledBy = requestorId;
                    }
                    count -= 2000;
                    page++;
                }

                // The single save commits the stamps from all pages together.
                await db.SaveChangesAsync();
            }

            // The log runs only after the save and lists only the IDs that matched rows.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPStudent, null, default(int?), "ID", "{FirstName} {LastName}", "ID", "ID", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Delegates to the batch restore with a one-element array.
        /// </summary>
        public static async Task RestoreWP_Student(long itemId, int requestorId)
        {
            await RestoreWP_Students(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// Mirrors the recycle batch but clears RecycledOn and RecycledBy. The same paging and the
        /// same single save apply.
        /// </summary>
        public static async Task RestoreWP_Students(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckWPStudentAccess(itemIds, requestorId);

            var page = 0;
            var count = itemIds.Count();
            var items = new List<WP_Student>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, contextLogging: false))
            {
                db.Database.SetCommandTimeout(600);
                while (count > 0)
                {
                    var tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();

                    foreach (var item in db.WP_Students
                        .Where(p => tempIds.Contains(p.ID)))
                    {
                        items.Add(new WP_Student(item));

                        item.RecycledOn = null;
                        item.RecycledBy = null;
                    }
                    count -= 2000;
                    page++;
                }

                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPStudent, null, default(int?), "ID", "{FirstName} {LastName}", "ID", "ID", items.ToArray(), requestorId);
        }

        /// <summary>
        /// Delegates to the batch delete with a one-element array.
        /// </summary>
        public static async Task DeleteWP_Student(long itemId, int requestorId)
        {
            await DeleteWP_Students(new[] { itemId }, requestorId);
        }

		/// <summary>
		/// Hard-deletes students together with their receipts and those receipts' preferences. It
		/// uses the same 2000-ID paging as recycle.
		/// </summary>
		public static async Task DeleteWP_Students(IEnumerable<long> itemIds, int requestorId)
		{
			await DataAccessSecurity.CheckWPStudentAccess(itemIds, requestorId);
   
            int page = 0;
            int count = itemIds.Count();

            List<Model.WebPreferences.WP_Student> items = new List<Model.WebPreferences.WP_Student>();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600);
                List<int> files = new List<int>();
                IQueryable<DBData.Primary.Model.WP_Student> temp;
                while (count > 0)
                {
                    long[] tempIds = itemIds.Skip(page * 2000).Take(2000).ToArray();
                    // temp is a query, not a list. The foreach and each RemoveRange below run it
                    // again against the database.
                    temp = db.WP_Students.Where(p => tempIds.Contains(p.ID));
                    foreach (DBData.Primary.Model.WP_Student item in temp)
                    {
                        if (!files.Contains(item.WP_FileID)) files.Add(item.WP_FileID);
                        items.Add(new Model.WebPreferences.WP_Student(item));
                    }
                    // Preferences are removed first, then receipts, then students, so children are
                    // marked for deletion before their parents.
                    db.WP_Preferences.RemoveRange(temp.SelectMany(a => a.WP_Receipts.SelectMany(b => b.WP_Preferences)));
                    db.WP_Receipts.RemoveRange(temp.SelectMany(a => a.WP_Receipts));
                    db.WP_Students.RemoveRange(temp);
                    count = count - 2000;
                    page++;
                }
                await db.SaveChangesAsync();
            }
            
            // The member names come from nameof, so renaming ID on the model keeps these log
            // arguments in step.
            await Logging.Log.MultiLog(Logging.Log.Operation.Delete, Logging.Log.DataType.WPStudent, null, null,
               nameof(Model.WebPreferences.WP_Student.ID), "{FirstName} {LastName}", nameof(Model.WebPreferences.WP_Student.ID), nameof(Model.WebPreferences.WP_Student.ID), items.ToArray(), requestorId);
        }
    }
}
