using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ZenvaFen;
using SelteRia.DBData.Primary;
using Primary = SelteRia.DBData.Primary;

namespace SelteRia.Business.DailyOrganiser
{
   public partial class CalendarDayEditData
   {
      /// <summary>
      /// Update a CalendarDayEdit
      /// </summary>
      /// <param name="calendarId">ID of the calendar which the day edit belongs to and used for permission checking</param>
      /// <param name="items">Data to be updated</param>
      /// <param name="fileType">Optional File Type for logging</param>
      /// <param name="fileId">Optional File ID for logging</param>
      /// <param name="requestorId">The ID of the requesting user</param>
      /// <param name="skipLinkedData">When true, it will not uprapply linked data</param>
      /// <returns>A collection of updated objects</returns>
      public async static Task<IEnumerable<SelteRia.Model.Daily.CalendarDayEdit>> UpdateCalendarDayEdits(int calendarId, IEnumerable<SelteRia.Model.Daily.CalendarDayEdit> items, ImportExport.FileType? fileType, int? fileId, int requestorId, bool skipLinkedData = false)
      {
         List<SelteRia.Model.Daily.CalendarDayEdit> result = new List<SelteRia.Model.Daily.CalendarDayEdit>();
         // Empty input returns an empty list without an access check or a database call.
         if (items.Any())
         {
            // Access to every edit is checked before any database work. One failing ID stops the
            // whole batch.
            await DataAccessSecurity.CheckCalendarDayEditAccess(items.Select(p => p.ID).ToArray(), requestorId);

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
               // Allow long running queries, since linked data may be re-applied in the same
               // context.
               db.Database.SetCommandTimeout(300);
               // One change set per edit is collected here across all calendar groups.
               Logging.TypedLogChangeSetCollection<SelteRia.Model.Daily.CalendarDayEdit> logs = new Logging.TypedLogChangeSetCollection<Model.Daily.CalendarDayEdit>();
               foreach (var item in items.GroupBy(a => a.CalendarID).Select(b => new
               {
                  CalendarID = b.Key,
                  Edits = b.ToArray()
               }))
               {
                  // Each calendar is loaded once per group of edits, and its dates and archive
                  // group validate every edit in that group.
                  var calendar = await CalendarData.GetCalendar(item.CalendarID, requestorId);
                  
                  foreach (var edit in item.Edits)
                  {
                     // An ID of zero marks an unsaved edit, which must go through the add path
                     // instead.
                     if (edit.ID == 0)
                     {
                        throw new ZenvaFen.Security.Errors.InvalidInputException("A new calendar day edit cannot be updated, it must be inserted");
                     }
                     // Both bounds are inclusive. An edit on the calendar's start or end date is
                     // accepted.
                     if (edit.Date < calendar.StartDate || edit.Date > calendar.EndDate)
                     {
                        throw new ZenvaFen.Security.Errors.InvalidInputException(String.Format("The date {2:dd/MM/yyyy} for this Calendar Day Edit does not fall between the Calendar start and end dates of {0:dd/MM/yyyy} and {1:dd/MM/yyyy}", calendar.StartDate, calendar.EndDate, edit.Date));
                     }
                     // The day order must exist in the timetable archive group linked to the
                     // calendar.
                     if (await TDArchiveData.Days_CheckOrderInGroup(calendar.ArchiveGroupID, edit.DayOrderNo, requestorId) == false)
                     {
                        throw new ZenvaFen.Security.Errors.InvalidInputException(String.Format("The Timetable Day Order {0} is invalid as it is not contained in a linked Timetable Archive", edit.DayOrderNo));
                     }
                     // Type must be 1 to 4 inclusive. Type 1 on the calendar's start date is
                     // treated as the start-up edit when deleting.
                     if (edit.Type < 1 || edit.Type > 4)
                     {
                        throw new ZenvaFen.Security.Errors.InvalidInputException("The valid value range for a Calendar Day Edit Type is between 1 and 4");
                     }

                     var changeSet = new Logging.TypedLogChangeSet<Model.Daily.CalendarDayEdit>(edit.ID, edit.ID.ToString(), edit.ID.ToString(), edit, ImportExport.FileType.DOF, calendar?.DOFID, calendar?.SchoolID);
                     logs.Add(changeSet);
                     // Single throws if the ID has no row, which aborts the batch before anything
                     // is saved.
                     Primary.Model.DO_CalendarDayEdit dItem = db.DO_CalendarDayEdits.Where(p => p.Id.Equals(edit.ID)).Take(1).Single();
                     // The model and entity name the calendar property differently, so both names
                     // are given.
                     changeSet.LoggedChange(dItem, edit, nameof(edit.CalendarID), nameof(dItem.CalendarID));
                     changeSet.LoggedChange(dItem, edit, nameof(edit.Date));
                     changeSet.LoggedChange(dItem, edit, nameof(edit.DayOrderNo));
                     changeSet.LoggedChange(dItem, edit, nameof(edit.Type));
                     // Edit stamps are set on every edit in the batch, even when no value changed.
                     dItem.EditedOn = DatesAndTimes.Now;
                     dItem.EditedBy = requestorId;
                     result.Add(new Model.Daily.CalendarDayEdit(dItem));
                  }
                  await Logging.Log.LogTypedChangeSet(Logging.Log.Operation.Edit, Logging.Log.DataType.CalendarDayEdit, fileType, fileId, logs, requestorId, db);
               }
               // The edits are saved before the linked data is re-applied, so the recalculation
               // reads the new dates and day orders.
               await db.SaveChangesAsync();
               if (!skipLinkedData)
                  await ApplyAllDayChanges(calendarId, requestorId, db);
               // IDs are refreshed only after the save and the linked data step have finished.
               foreach (var item in result)
                  item.RefreshIDs();
            }
         }
         return result;
      }
      /// <summary>
      /// Recycle a calendar day edit
      /// </summary>
      /// <param name="itemId">ID of the calendar day edit to recycle</param>
      /// <param name="requestorId">The ID of the requesting user</param>
      public async static Task RecycleCalendarDayEdit(int itemId, int requestorId)
      {
         // Single-item form of the batch recycle.
         await RecycleCalendarDayEdits(new int[] { itemId }, requestorId);
      }
      /// <summary>
      /// Recycle calendar day edits
      /// </summary>
      /// <param name="itemIds">IDs of the calendar day edit to recycle</param>
      /// <param name="requestorId">The ID of the requesting user</param>
      public async static Task RecycleCalendarDayEdits(IEnumerable<int> itemIds, int requestorId)
      {
         await DataAccessSecurity.CheckCalendarDayEditAccess(itemIds, requestorId);
         int? dofId = null;
         int count = itemIds.Count();
         List<SelteRia.Model.Daily.CalendarDayEdit> items = new List<Model.Daily.CalendarDayEdit>();
         using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
         {
            // IDs with no matching row are skipped without an error.
            foreach (Primary.Model.DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
            {
               items.Add(new Model.Daily.CalendarDayEdit(item));
               // Recycling only stamps the row. It stays in the table and can be restored.
               item.RecycledOn = DatesAndTimes.Now;
               item.RecycledBy = requestorId;
               // The DOF ID is looked up only until one is found. The whole batch is logged under
               // the first calendar's DOF.
               dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
            }
            await db.SaveChangesAsync();
         }
         // The log is written after the context is disposed, so it is not part of the saved
         // changes.
         await Logging.Log.MultiLog(Logging.Log.Operation.Recycle, Logging.Log.DataType.CalendarDayEdit, ImportExport.FileType.DOF, dofId, nameof(Model.Daily.CalendarDayEdit.ID), nameof(Model.Daily.CalendarDayEdit.Date), nameof(Model.Daily.CalendarDayEdit.ID), nameof(Model.Daily.CalendarDayEdit.DayOrderNo), items.ToArray(), requestorId);
      }
      /// <summary>
      /// Restore a calendar day edit
      /// </summary>
      /// <param name="itemId">ID of the calendar day edit to restore</param>
      /// <param name="requestorId">The ID of the requesting user</param>
      public async static Task RestoreCalendarDayEdit(int itemId, int requestorId)
      {
         // Single-item form of the batch restore.
         await RestoreCalendarDayEdits(new int[] { itemId }, requestorId);
      }
      /// <summary>
      /// Restore calendar day edits
      /// </summary>
      /// <param name="itemIds">IDs of the calendar day edit to restore</param>
      /// <param name="requestorId">The ID of the requesting user</param>
      public async static Task RestoreCalendarDayEdits(IEnumerable<int> itemIds, int requestorId)
      {
         await DataAccessSecurity.CheckCalendarDayEditAccess(itemIds, requestorId);
         int? dofId = null;
         int count = itemIds.Count();
         List<SelteRia.Model.Daily.CalendarDayEdit> items = new List<Model.Daily.CalendarDayEdit>();
         using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
         {
            foreach (Primary.Model.DO_CalendarDayEdit item in await db.DO_CalendarDayEdits.Where(p => itemIds.Contains(p.Id)).ToArrayAsync())
            {
               items.Add(new Model.Daily.CalendarDayEdit(item));
               // Clearing both stamps returns the edit to the active set.
               item.RecycledOn = null;
               item.RecycledBy = null;
               // As with recycling, the batch is logged under the first DOF ID found.
               dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstOrDefaultAsync();
            }
            await db.SaveChangesAsync();
         }
         await Logging.Log.MultiLog(Logging.Log.Operation.Restore, Logging.Log.DataType.CalendarDayEdit, ImportExport.FileType.DOF, dofId, nameof(Model.Daily.CalendarDayEdit.ID), nameof(Model.Daily.CalendarDayEdit.Date), nameof(Model.Daily.CalendarDayEdit.ID), nameof(Model.Daily.CalendarDayEdit.DayOrderNo), items.ToArray(), requestorId);
      }
      /// <summary>
      /// Delete a calendar day edit
      /// </summary>
      /// <param name="calendarId">ID of the calendar which the day edit belongs to and used for permission checking</param>
      /// <param name="itemId">ID of the calendar day edit to delete</param>
      /// <param name="requestorId">The ID of the requesting user</param>      
      public async static Task<IEnumerable<Model.Daily.CalendarDayEdit>> DeleteCalendarDayEdit(int calendarId, int itemId, int requestorId)
      {
         // Linked data is always re-applied for a single delete.
         return await DeleteCalendarDayEdits(calendarId, new int[] { itemId }, requestorId, false);         
      }
      /// <summary>
      /// Delete calendar day edits
      /// </summary>
      /// <param name="calendarId">ID of the calendar which the day edit belongs to and used for permission checking</param>
      /// <param name="itemIds">IDs of the calendar day edit to delete</param>
      /// <param name="requestorId">The ID of the requesting user</param>      
      /// <param name="skipLinkedData">When true, it will not uprapply linked data</param>      
      public async static Task<IEnumerable<Model.Daily.CalendarDayEdit>> DeleteCalendarDayEdits(int calendarId, IEnumerable<int> itemIds, int requestorId, bool skipLinkedData = false)
      {
         await DataAccessSecurity.CheckCalendarDayEditAccess(itemIds, requestorId);
         int? dofId = null;
         int count = itemIds.Count();
         List<SelteRia.Model.Daily.CalendarDayEdit> edits = new List<Model.Daily.CalendarDayEdit>();
         using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
         {
            // Allow long running queries
            db.Database.SetCommandTimeout(300);
            // Rows are loaded before the start-up check, because that check needs each row's type
            // and date.
            var temp = await db.DO_CalendarDayEdits.Where(p => itemIds.Contains(p.Id)).ToArrayAsync();
            // FirstAsync throws if the calendar does not exist, before anything is removed.
            Primary.Model.DO_Calendar calendar = await db.DO_Calendars.Where(a => a.Id.Equals(calendarId)).FirstAsync();
            foreach (var item in temp)
            {
               // We cannot delete the day edit on start up, so we check for that and ignore it.
               if (item.Type == 1 && item.Date.Date == calendar.StartDate.Date)
               {
                  // A skipped edit is also left out of the returned list and the delete log, so
                  // callers only see what was actually removed.
                  continue;
               }
               edits.Add(new Model.Daily.CalendarDayEdit(item));
               // FirstAsync throws here if an edit's calendar row is missing.
               dofId = dofId ?? await db.DO_Calendars.Where(a => a.Id.Equals(item.CalendarID)).Select(a => a.DOFID).FirstAsync();
            }
            // Only the rows that made it into edits are removed, matched by ID. A start-up edit
            // skipped in the loop above was fetched into temp but stays in the database.
            db.DO_CalendarDayEdits.RemoveRange(temp.Join(edits, a => a.Id, b => b.ID, (a, b) => a));
            await db.SaveChangesAsync();
            if (!skipLinkedData)
               await ApplyAllDayChanges(calendarId, requestorId, db);
         }
         // The delete log holds only the edits that were actually removed.
         await Logging.Log.MultiLog(Logging.Log.Operation.Delete, Logging.Log.DataType.CalendarDayEdit, ImportExport.FileType.DOF, dofId, nameof(Model.Daily.CalendarDayEdit.ID), nameof(Model.Daily.CalendarDayEdit.Date), nameof(Model.Daily.CalendarDayEdit.ID), nameof(Model.Daily.CalendarDayEdit.DayOrderNo), edits.ToArray(), requestorId);
         return edits;
      }
      /// <summary>
      /// Called in response to Calendar Closure edits
      /// </summary>
      /// <param name="calendarId">ID of the calendar that has been edited</param>
      /// <param name="date">Date that has just been closed or re-opened</param>
      /// <param name="requestorId">ID of the requestor</param>
      /// <param name="db">Database connection</param>
      private async static Task ApplyClosureChanges(int calendarId, DateTime date, int requestorId, TDSContext db)
      {
         /// If a bell schedule is linked and the school operation calculator is being used, then the lesson, activity and yeargroup day type records need to be updated
         await CalendarDaysData.SetDOCalendarDays(calendarId);
      }
      /// <summary>
      /// Regenerates the calendar days for one calendar and then re-applies the data that depends
      /// on them. It is used after day edits are updated or deleted.
      /// </summary>
      internal async static Task ApplyAllDayChanges(int calendarId, int requestorId, TDSContext db)
      {
         // Snapshot the calendar days before they are regenerated. The before and after arrays let
         // the next two steps see what the day edits changed.
         var initialDates = await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId).ToArrayAsync();
         // This must run between the two reads. Otherwise initialDates and updatedDates would
         // describe the same state.
         await CalendarDaysData.SetDOCalendarDays(calendarId);
         var updatedDates = await db.DO_CalendarDays.Where(a => a.CalendarID == calendarId).ToArrayAsync();
         // The teachers' uncounted tallies follow the days whose cycle start moved, comparing the
         // two snapshots.
         await MirrorDayChanges(calendarId, requestorId, initialDates, updatedDates, db, null);
      }
      /// <summary>
      /// Add new calendar day edits
      /// </summary>
      /// <param name="items">The calendar day edits to add</param>
      /// <param name="calendarId">The ID of the calendar in which the calendar day edits are added</param>
      /// <param name="schoolId">The ID of the school that owns the calendar in which the calendar day edits are added</param>
      /// <param name="requestorId">ID of the requestor performing the operation</param>
      /// <returns>A collection of calendar day edit objects</returns>
      public async static Task<IEnumerable<Model.Daily.CalendarDayEdit>> AddCalendarDayEditsNG(IEnumerable<Model.Daily.CalendarDayEdit> items, int calendarId, int schoolId, int requestorId)
      {
         // Empty input returns this empty array without an access check.
         Model.Daily.CalendarDayEdit[] result = new Model.Daily.CalendarDayEdit[0];
         if (items.Any())
         {
            // Access is checked against the calendar, because new edits have no IDs to check yet.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
               var temp = new List<Primary.Model.DO_CalendarDayEdit>();
               // If the calendar is not found, dofId stays null and the log carries no DOF.
               int? dofId = db.DO_Calendars.FirstOrDefault(a => a.Id == calendarId)?.DOFID;
               foreach (var item in items)
               {
                  // Any ID of zero or less is treated as new. A positive ID means the row already
                  // exists.
                  if (item.ID > 0)
                  {
                     throw new ZenvaFen.Security.Errors.InvalidInputException("An existing calendar day edit cannot be added, it must be updated");
                  }
                  var nItem = new Primary.Model.DO_CalendarDayEdit()
                  {
                     CalendarID = calendarId,
                     Type = item.Type,
                     Date = item.Date,
                     DayOrderNo = item.DayOrderNo,
                     CreatedOn = DatesAndTimes.Now,
                     CreatedBy = requestorId,
                     EditedOn = DatesAndTimes.Now,
                     EditedBy = requestorId
                  };
                  temp.Add(nItem);
                  // Database IDs are only assigned on save. The result is built afterwards so it
                  // can read them.
                  db.DO_CalendarDayEdits.Add(nItem);
               }
               await Logging.Log.MultiLog(Logging.Log.Operation.Add, Logging.Log.DataType.CalendarDayEdit, ImportExport.FileType.DOF, dofId, nameof(Model.Daily.CalendarDayEdit.ID), null, nameof(Model.Daily.CalendarDayEdit.Date), nameof(Model.Daily.CalendarDayEdit.ID), nameof(Model.Daily.CalendarDayEdit.DayOrderNo), items.ToArray(), requestorId, schoolId, db);
               await db.SaveChangesAsync();
               // Calendar days are regenerated after the save so they include the new edits.
               // Linked lessons and activities are not re-applied on this path.
               await CalendarDaysData.SetDOCalendarDays(calendarId);
               // The returned objects are rebuilt from the saved entities, so they carry the new
               // IDs and audit stamps.
               result = temp.Select(a => new Model.Daily.CalendarDayEdit()
               {
                  ID = a.Id,
                  CalendarID = a.CalendarID,
                  Type = a.Type,
                  Date = a.Date,
                  DayOrderNo = a.DayOrderNo,
                  CreatedOn = a.CreatedOn,
                  CreatedBy = a.CreatedBy,
                  EditedOn = a.EditedOn,
                  EditedBy = a.EditedBy
               }).ToArray();
            }
         }
         return result;
      }
   }
}
