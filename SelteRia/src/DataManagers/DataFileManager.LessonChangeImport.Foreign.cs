using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.FileIO.ReaderWriters;
using DO = SelteRia.Business.DailyOrganiser;
using TDSCtx = SelteRia.DBData.Primary.TDSContext;
using TDSMdl = SelteRia.DBData.Primary.Model;
using DBG = SelteRia.DBData.Primary;
using IOModel = SelteRia.Model.IOMapping;
using Nito.AsyncEx;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DataManagers
{
    // Data imports
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        // Moved unchanged from DataFileManager.LessonChangeImport.cs: the room replacement and lesson cancellation
        // imports on temp-table procedures (FN_CreateRoomEditsImportTable, WriteIdsToTempTable,
        // FN_DeleteTempTable), DailyOrganiserUtils processes, Daily_Date.GetDate and a
        // Model.Framework user context this product lacks. DataFileManager.LessonChangeImport builds their plain form.
        protected async Task ProcessImportRoomReplacements(IEnumerable<IOModel.Daily_Date> importDates, int calendarId)
        {
            // Non-duplicate replacements are processed in full before duplicates, so duplicates
            // are applied on top of the non-duplicate rows.
            await this.ProcessRoomReplacements(importDates, calendarId, false);
            await this.ProcessRoomReplacements(importDates, calendarId, true);
        }

        /// <summary>
        /// Dates are handled one at a time rather than in parallel; the earlier note explains the
        /// shared-state reason. Each date gets its own temp table, which is dropped before the
        /// replacements are processed.
        /// </summary>
        private async Task ProcessRoomReplacements(IEnumerable<IOModel.Daily_Date> importDates, int calendarId, bool duplicates)
        {
                // Don't use transactions unless we need to as they can be more complex

                // Note: we removed date parallelisation here as it potentially opens up data concurrency
                //       problems with DBObjects.Code_ID because even a local IsMutable flag setting won't work across threads
                //       So setting DBObjects.Code_ID IsNotMutable after the process would set it as Not mutable for everyone
                foreach (var d in importDates)
                {
                    // Note: The use of the thread pool for parallelisation means we can't 
                    //       currently rely on the UserContext being available
                    if (UserContext == null)
                        UserContext = new SelteRia.Model.Framework.Authentication.UserContext();

                    string tempTable;
                    List<IOModel.RoomReplacement> importedRoomReplacements;
                    using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
                    {
                        // Get room edits data from file and put them into a temp table that is accessible across the sessions

                        var date = d.GetDate();

                        // This mapping is kept so that the list handed to processing holds the
                        // same objects as the one filtered below; the second mapping is used only
                        // to collect IDs.
                        var importReplacements = IOModel.RoomReplacement.Map(d.RoomReplacements, calendarId, UserContext);

                        // Import the data
                        var importedRoomReplacementIds = IOModel.RoomReplacement.Map(d.RoomReplacements, calendarId, UserContext)
                            .Where(r => r.Duplicate == duplicates).Select(r => r.Id).Distinct().ToArray();

                        // Do this on the current task so we keep the context
                        tempTable = "♯" + Guid.NewGuid().ToString().Replace("-", string.Empty);
                        await db.StoredProcedures.FN_CreateRoomEditsImportTable(tempTable);

                        var timeout = db.Database.GetCommandTimeout();
                        // A timeout of 0 means no limit for the bulk write; the saved value is
                        // restored right after.
                        db.Database.SetCommandTimeout(0);
                        await this.WriteIdsToTempTable(tempTable, importedRoomReplacementIds.Distinct());
                        db.Database.SetCommandTimeout(timeout);

                        // Check for any errors
                        var errors = await db.StoredProcedures.DO_Import_RoomEdit_Errors_GetList(calendarId);
                        if (errors.Any())
                        {
                            // Throw the errors
                            var errMsg = string.Join(Environment.NewLine,
                                errors.Select(err => @$"Line {err.LineNumber}: {err.ErrorMessage}"));
                            throw new Exception(errMsg);
                        }

                        // Only replacements whose Duplicate flag matches this pass are processed,
                        // so each replacement is handled in exactly one of the two passes.
                        importedRoomReplacements = importReplacements
                            .Where(r => r.Duplicate == duplicates).ToList();

                        // Return to immediate execution
                        timeout = db.Database.GetCommandTimeout();
                        db.Database.SetCommandTimeout(null);
                        await db.StoredProcedures.FN_DeleteTempTable(tempTable);
                        db.Database.SetCommandTimeout(timeout);
                    }

                    // Note: Do this after the subset or it might pick up previously existing tables with no data
                    // Note: Also it might pick up data imported in a different year session
                    await DO.DailyOrganiserUtils.Processes_RoomReplacements(importedRoomReplacements);
                }
        }
        /// <summary>
        /// Cancellation reasons are resolved through cancelReasonIdLookup during mapping. Dates are
        /// processed one after another for the shared-state reason given below.
        /// </summary>
        protected async Task ProcessImportLessonCancellations(IEnumerable<IOModel.Daily_Date> importDates, 
            IDictionary<Guid, int> cancelReasonIdLookup, int calendarId) 
        {
                // Don't use transactions unless we need to as they can be more complex

                // Note: we removed date parallelisation here as it potentially opens up data concurrency
                //       problems with DBObjects.Code_ID because even a local IsMutable flag setting won't work across thread
                //       So setting DBObjects.Code_ID IsNotMutable after the process would set it as Not mutable for everyone
                foreach (var d in importDates)
                {
                    // Note: The use of the thread pool for parallelisation means we can't 
                    //       currently rely on the UserContext being available
                    if (UserContext == null)
                        UserContext = new SelteRia.Model.Framework.Authentication.UserContext();

                    // Get the date
                    var date = d.GetDate();

                    string tempTable;
                    IEnumerable<TDSMdl.DO_LessonCancellation> importLessonCancellations;
                    using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
                    {
                        // Map new lesson cancellations data 
                        importLessonCancellations = IOModel.LessonCancellation.Map(
                            d.LessonCancellations, date, calendarId, cancelReasonIdLookup, UserContext).ToList();
                        
                        // Do this on the current task so we keep the context
                        tempTable = "♯" + Guid.NewGuid().ToString().Replace("-", string.Empty);
                        // The cancellation IDs are written to a temp table and the table is
                        // dropped again before processing begins.
                        await db.StoredProcedures.FN_CreateRoomEditsImportTable(tempTable);

                        var timeout = db.Database.GetCommandTimeout();
                        db.Database.SetCommandTimeout(0);
                        await this.WriteIdsToTempTable(tempTable, importLessonCancellations.Select(a => a.ID).Distinct());
                        db.Database.SetCommandTimeout(timeout);

                        timeout = db.Database.GetCommandTimeout();
                        db.Database.SetCommandTimeout(null);
                        await db.StoredProcedures.FN_DeleteTempTable(tempTable);
                        db.Database.SetCommandTimeout(timeout);
                    }

                    // The timing covers only the processing call, not the temp table work above.
                    DateTime startDuration = DateTime.Now;

                    await DO.DailyOrganiserUtils.Processes_LessonCancellations(days: date.AsEnumerable(),
                                                          lessonCancellations: importLessonCancellations,
                                                          calendarId: calendarId, scheduleOnly: false);

                    // Sometimes the changes based on the stored proc can be removed later on than the time below.
                    // So, regardless of the stored proc result summary, we should probably return the duration in
                    // the actual log as a means of verifying the time
                    TimeSpan duration = DateTime.Now - startDuration;
                    // Calls longer than one second are logged with every cancellation ID, one per
                    // line, so slow dates can be traced.
                    if (duration.TotalMilliseconds > 1000)
                        Logger.LogWarning($"### ProcessImportLessonCancellations: {duration.TotalMilliseconds}ms (proc call only) -> {string.Join("\r\n", importLessonCancellations.Select(l => l.ID))}");
                }
        }
    

        // Moved unchanged from DataFileManager.LessonChangeImport.cs: the room-edit import, written on a DO_RoomEdits table,
        // room-edit batches and temp-table procedures this schema lacks.
        protected async Task ProcessImportRoomEdits(IEnumerable<IOModel.Daily_Date> importDates, int calendarId)
        {
                // Don't use transactions unless we need to as they can be more complex
                await Task.WhenAll(importDates.Select(async d =>
                {
                    var date = d.GetDate();
                        
                    // Import the room edits

                    string tempTable;
                    IEnumerable<IOModel.RoomEditBatch> roomEditBatches;
                    using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
                    {
                        // Get room edits data from file and put them into a temp table that is accessible across the sessions
                        var importRoomEdits = IOModel.RoomEdit.Map(d.RoomEdits, calendarId, UserContext);
                        // The table name is a GUID with its dashes stripped, so each date
                        // processed in parallel gets its own table and concurrent tasks never
                        // share one.
                        tempTable = "â™¯" + Guid.NewGuid().ToString().Replace("-", string.Empty);
                        await db.StoredProcedures.FN_CreateRoomEditsImportTable(tempTable);

                        var timeout = db.Database.GetCommandTimeout();
                        db.Database.SetCommandTimeout(null);
                        // The command timeout is lifted while the IDs are written, then the
                        // previous value is restored so later commands on this context keep their
                        // normal limit.
                        await this.WriteIdsToTempTable(tempTable, importRoomEdits.Select(a => a.Id));
                        db.Database.SetCommandTimeout(timeout);
                    
                        // Check for any errors
                        var errors = await db.StoredProcedures.DO_Import_RoomEdit_Errors_GetList(calendarId);
                        // Errors are read after the IDs are in the temp table and before anything
                        // is saved, so a bad file throws with one line per error and no room edits
                        // for the date are added.
                        if (errors.Any())
                        {
                            // Throw the errors
                            var errMsg = string.Join(Environment.NewLine,
                                errors.Select(err => @$"Line {err.LineNumber}: {err.ErrorMessage}"));
                            throw new Exception(errMsg);
                        }
                        
                        // Add the imported room edits
                        db.DO_RoomEdits.AddRange(importRoomEdits);

                        // Details
                        db.DO_RoomEdits.AddRange(importRoomEdits);
                        // Nothing is saved until the error check has passed, so an exception
                        // leaves this date's room edits unchanged.
                        await db.SaveChangesAsync();

                        // Batches
                        roomEditBatches = IOModel.RoomEdit.MapBatches(importRoomEdits);
                    } // Dispose the context because the following proc call won't pick up the current data as it was fetched at the start of the current transaction
                    
                    // .. and process this new batch into the timetable
                    await DO.DailyOrganiserUtils.Processes_RoomEditBatches(calendarId, UserContext.UserID, roomEditBatches);

                    // A fresh context is opened for cleanup because the first one was disposed
                    // before the batch processing, so the processing sees the committed room
                    // edits.
                    using (var db = new TDSCtx(TDSCtx.ConnectionType.Primary, false, false))
                    {
                        var timeout = db.Database.GetCommandTimeout();
                        db.Database.SetCommandTimeout(null);
                        await db.StoredProcedures.FN_DeleteTempTable(tempTable);
                        db.Database.SetCommandTimeout(timeout);
                    }
                
                }));
        }
    }
}
