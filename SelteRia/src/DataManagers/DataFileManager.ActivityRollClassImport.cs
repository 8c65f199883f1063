/*
 * Syncs a calendar's activity roll-class rows with an import list. It loads that calendar's
 * activities and existing roll-class rows, then left-joins imports with a non-blank code onto the
 * existing rows. Matched rows get a new order, unmatched imports become new rows, and existing
 * rows with no match are deleted.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;
using static SelteRia.DBData.Primary.TDSContext;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {
        #region "Import"
        protected async Task ProcessImportActivityRollClass(IEnumerable<CalendarActivityRollClass> importData, int calendarId)
        {               
            List<CalendarActivityRollClass> importList = new List<CalendarActivityRollClass>(importData);
            
            using (TDSContext db = new TDSContext(ConnectionType.Primary, false, false))
            {
                // The timeout is in seconds, so 1800 allows commands up to thirty minutes.
                db.Database.SetCommandTimeout(1800);

                // Maps each activity's key to its database Id, so an import's CalendarActivityID,
                // which is compared against activity keys, can become the foreign key of a new
                // row.
                Dictionary<Guid?, int> activityLookup = db.DO_CalendarActivities
                    .Where(p => p.CalendarID.Equals(calendarId))
                    .ToDictionary(a => a.CalendarActivityKey, b => b.Id);

                // Loaded into memory once, so the joins below run in memory and the entities they
                // return stay tracked by this context.
                List<DO_CalendarActivityRollClass> existing = db.DO_CalendarActivityRollClasses.Where(p => p.CalendarActivity.CalendarID.Equals(calendarId)).ToList();

                // Order is the 1-based position among imports with a non-blank code. For imports
                // A/"x", A/" ", B/"y", the blank one is dropped, so they get orders 1 and 2. The
                // query is deferred and runs again each time it is enumerated.
                var diffQuery = importList
                    .Where(a => a.RollClassCode != null && a.RollClassCode.Trim().Length > 0)
                    .GroupJoin(
                        existing, 
                        p => new { IdKey = (Guid?)p.CalendarActivityID, p.RollClassCode }, 
                        q => new { IdKey = q.CalendarActivity.CalendarActivityKey, q.RollClassCode },
                        (p, q2) => new { p, q2})
                    .SelectMany(a => a.q2.DefaultIfEmpty(), (a, q) => new { Import = a.p, Existing = q, Order = importList.Where(a => a.RollClassCode != null && a.RollClassCode.Trim().Length > 0).ToList().IndexOf(a.p) + 1});

                // Update changed.
                foreach (var item in diffQuery.Where(p => p.Existing != null))
                {
                    // These changes are only tracked here and are written by the next
                    // SaveChangesAsync call.
                    item.Existing.Order = item.Order;             
                }
                             
                // Add new
                foreach (var item in diffQuery.Where(p => p.Existing == null && activityLookup.ContainsKey(p.Import.CalendarActivityID)).Select(p => new DO_CalendarActivityRollClass() { CalendarActivityID = activityLookup[p.Import.CalendarActivityID], RollClassCode = p.Import.RollClassCode, Order = p.Order, CreatedBy = UserContext, CreatedOn = DatesAndTimes.Now, EditedBy = UserContext, EditedOn = DatesAndTimes.Now }))
                {
                    // Imports whose activity key is not in the lookup are skipped by the filter
                    // above.
                    db.DO_CalendarActivityRollClasses.Add(item);
                    await db.SaveChangesAsync();
                }
                             
                // Delete removed
                foreach (var item in from a in existing
                                     join b in importList                                 
                                     on new { IdKey = a.CalendarActivity.CalendarActivityKey, a.RollClassCode } equals new { IdKey = (Guid?)b.CalendarActivityID, b.RollClassCode }
                                     into all
                                     from comb in all.DefaultIfEmpty()
                                     where comb == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(a)
                                     select a)
                {
                    // A row is removed if no import shares its key and code, or if it matched only
                    // an import with a blank code.
                    db.DO_CalendarActivityRollClasses.Remove(item);
                    await db.SaveChangesAsync();
                }
            }
        }
        #endregion
    }
}
