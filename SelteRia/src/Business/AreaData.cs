/*
 * Manages the areas linked to a school: counting, listing, fetching, adding, updating, archiving,
 * deleting and importing them from a TDF file. Each method opens its own primary TDSContext and
 * reaches areas through the SchoolAreas link rows filtered by school ID. Archived areas are left
 * out of the active list and out of the code-uniqueness checks. Add, update, delete, archive and
 * import all finish by calling UpdateOrders, which renumbers the school's non-archived areas to
 * 1..n in their current Number order. Writes are recorded through Log, either as whole-record
 * entries or as per-field change sets.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Logging;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state apart from the database.
    /// </summary>
    public class AreaData
    {
        /// <summary>
        /// Uses the same school and not-archived filter as GetAreaList, so the count matches that
        /// list's length.
        /// </summary>
        public static async Task<int> CountArea(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolAreas.Include(a => a.Area).CountAsync(a => a.SchoolID == schoolId && !a.Area.IsArchived);
            }
        }
        public static async Task<IEnumerable<Area>> GetAreaList(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolAreas.Include(a => a.Area).Where(a => a.SchoolID == schoolId && !a.Area.IsArchived).Select(a => a.Area).ToArrayAsync();
            }
        }
        /// <summary>
        /// Mirrors GetAreaList with the archive filter inverted, so it returns only the school's
        /// archived areas.
        /// </summary>
        public static async Task<IEnumerable<Area>> GetAreaArchives(int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolAreas.Include(a => a.Area).Where(a => a.SchoolID == schoolId && a.Area.IsArchived).Select(a => a.Area).ToArrayAsync();
            }
        }


        /// <summary>
        /// True when another non-archived area of the school already has this exact code. The id
        /// argument excludes the area being edited: if area 5 has code "N1", CodeInUse("N1", 5, s)
        /// is false, but CodeInUse("N1", 0, s) is true. Codes held only by archived areas count as
        /// free.
        /// </summary>
        public static async Task<bool> CodeInUse(string code, int id, int schoolId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolAreas.Include(a => a.Area).AnyAsync(a => a.SchoolID == schoolId && !a.Area.IsArchived && a.Area.ID != id && a.Area.Code == code);
            }
        }

        /// <summary>
        /// The access check runs before any query. The lookup is by area ID alone, and a missing
        /// link row gives null through FirstOrDefaultAsync.
        /// </summary>
        public static async Task<Area> GetArea(int areaId, int requestorId)
        {
            await DataAccessSecurity.CheckAreasAccess(areaId, requestorId);
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                return await ctx.SchoolAreas.Include(a => a.Area).Where(a => a.AreaID == areaId).Select(a => a.Area).FirstOrDefaultAsync();
            }
        }
        public static async Task<IEnumerable<Area>> AddArea(IEnumerable<Area> items, int schoolId, int requestorId)
        {
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Only unsaved items with ID 0 or below are accepted; saved rows must go through
                // UpdateArea.
                if (items.Any(a => a.ID > 0)) throw new InvalidInputException("Existing records cannot be added, they must be updated");
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each area must have a name with at least 1 character");
                if (items.Any(a => a.Name.Length < 3)) throw new InvalidInputException("Each area must have a name with at least 3 characters");
                string[] codes = items.Select(a => a.Code).ToArray();
                // Rejects duplicate codes inside the batch itself; the next line then checks the
                // codes against the school's non-archived areas already stored.
                if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each area must have a unique code");
                if (await ctx.SchoolAreas.Include(a=>a.Area).AnyAsync(a => a.SchoolID == schoolId && !a.Area.IsArchived && codes.Contains(a.Area.Code))) throw new InvalidInputException("Each area must have a unique code");
                Campus[] campuses = (await CampusData.ListCampus(schoolId,requestorId)).ToArray();
                foreach (Area item in items)
                {
                    item.SchoolID = schoolId;
                    // A Site of zero or below falls back to the first campus returned by
                    // ListCampus.
                    item.Site = item.Site > 0 ? item.Site : campuses[0].ID;
                    item.CreatedBy = requestorId;
                    item.CreatedOn = DateTime.UtcNow;
                    item.EditedBy = requestorId;
                    item.EditedOn = DateTime.UtcNow;
                    item.RecycledBy = null;
                    item.RecycledOn = null;
                    // The link row is added through the navigation collection, so it is inserted
                    // in the same save and receives the new area's key.
                    item.SchoolAreas.Add(new SchoolArea() { SchoolID = schoolId});
                }
                await ctx.Areas.AddRangeAsync(items);

                await ctx.SaveChangesAsync();
            }
            
            // Runs after the context is disposed; by then the saved items carry their generated
            // IDs.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.Area, "ID", "Name", "Code", "Code", items, requestorId);
            // Passing the batch lets UpdateOrders write each new area's final position back into
            // the returned objects.
            await UpdateOrders(schoolId,requestorId,items);
            return items;
        }

        /// <summary>
        /// Updates only areas linked to this school. IDs that pass the access check but have no
        /// link to the school are skipped without an error.
        /// </summary>
        public static async Task<IEnumerable<Area>> UpdateArea(IEnumerable<Area> items, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckAreasAccess(items.Select(a => a.ID),requestorId);
            TypedLogChangeSetCollection<Area> logs = new TypedLogChangeSetCollection<Area>();
            List<string> errors = new List<string>();
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                if (items.Any(a => a.ID == 0)) throw new InvalidInputException("New records cannot be updated, they must be added");
                if (items.Any(a => a.Code.Length < 1)) throw new InvalidInputException("Each area must have a name with at least 1 character");
                if (items.Any(a => a.Name.Length < 3)) throw new InvalidInputException("Each area must have a name with at least 3 characters");
                string[] codes = items.Select(a => a.Code).ToArray();
                if (codes.GroupBy(a => a).Any(a => a.Count() > 1)) throw new InvalidInputException("Each area must have a unique code");
                // Loads the stored non-archived areas that share any incoming code. A clash counts
                // only when the code belongs to a different ID. With incoming {ID 4, Code "B"}, a
                // stored area 7 with "B" throws, while a stored area 4 with "B" passes.
                Area[] collisions = await ctx.SchoolAreas.Include(a=>a.Area).Where(a => a.SchoolID == schoolId && !a.Area.IsArchived && codes.Contains(a.Area.Code)).Select(a=>a.Area).ToArrayAsync();
                if(collisions.Any(a=>items.Any(b=>b.Code == a.Code && b.ID != a.ID)))throw new InvalidInputException("Each area must have a unique code");
                int[] ids = items.Select(a => a.ID).ToArray();
                Area[] dbItems = await ctx.SchoolAreas.Include(a=>a.Area).Where(a => a.SchoolID == schoolId && ids.Contains(a.AreaID)).Select(a=>a.Area).ToArrayAsync();

                foreach (Area item in items)
                {
                    Area? dbItem = dbItems.FirstOrDefault(a => a.ID == item.ID);
                    if (dbItem == null) continue;
                    // Only Code, Name, Notes, Site and Number are compared and logged for each
                    // item; the edit stamps below are set directly on the tracked row.
                    TypedLogChangeSet<Area> changeSet = new TypedLogChangeSet<Area>(item.ID, item.Name, item.ID.ToString(), item);
                    changeSet.LoggedChange(dbItem, item, nameof(item.Code));
                    changeSet.LoggedChange(dbItem, item, nameof(item.Name));
                    changeSet.LoggedChange(dbItem, item, nameof(item.Notes));
                    changeSet.LoggedChange(dbItem, item, nameof(item.Site));
                    changeSet.LoggedChange(dbItem, item, nameof(item.Number));
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    // Any update also clears the recycle fields and un-archives the area.
                    dbItem.RecycledBy = null;
                    dbItem.RecycledOn = null;
                    dbItem.IsArchived = false;
                    logs.Add(changeSet);
                }
                if (errors.Any()) throw new Exception(string.Join('\n', errors));
                // The change-set log is written through the same context before SaveChangesAsync,
                // so the edits and their log entries are stored in one save.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Area, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
            // Renumbers after saving, so an incoming Number that leaves a gap or a tie is
            // compacted back to 1..n.
            await UpdateOrders(schoolId, requestorId, items);
            return items;
        }
        /// <summary>
        /// Sorts the school's non-archived areas by Number and gives them positions 1, 2, 3 and so
        /// on. For example, Numbers 2, 5, 5, 9 become 1, 2, 3, 4. When callers pass items, matching
        /// objects get the new Number too.
        /// </summary>
        public static async Task UpdateOrders(int schoolId, int requestorId, IEnumerable<Area>? items = null)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            TypedLogChangeSetCollection<Area> logs = new TypedLogChangeSetCollection<Area>();
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                Area[] dbItems = await ctx.SchoolAreas.Include(a=>a.Area).Where(a => a.SchoolID == schoolId && !a.Area.IsArchived).Select(a=>a.Area).OrderBy(a=>a.Number).ToArrayAsync();

                int index = 0;
                foreach (Area dbItem in dbItems)
                {
                    index++;
                    // Rows already at their position get no change set and keep their edit stamps.
                    if (dbItem.Number == index) continue;
                    TypedLogChangeSet<Area> changeSet = new TypedLogChangeSet<Area>(dbItem.ID, dbItem.Name, dbItem.Code, dbItem);
                    changeSet.LoggedChange(dbItem, nameof(dbItem.Number), index);
                    dbItem.EditedBy = requestorId;
                    dbItem.EditedOn = DateTime.UtcNow;
                    logs.Add(changeSet);
                    // The caller's objects are detached from this context, so the new position is
                    // copied onto them by ID.
                    Area? item = items?.FirstOrDefault(a => a.ID == dbItem.ID);
                    if (item != null) item.Number = index;
                }
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Area, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();
            }
        }
        public static async Task DeleteAreas(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckAreasAccess(itemIds, requestorId);
            List<string> errors = new List<string>();
            IEnumerable<Area> dbItems;
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Loads only requested areas that are linked to this school; other IDs are
                // ignored.
                dbItems = await ctx.Areas.Include(a => a.SchoolAreas).Where(a => a.SchoolAreas.Any(b => b.SchoolID == schoolId) && itemIds.Contains(a.ID)).ToArrayAsync();
                foreach (Area area in dbItems)
                {
                    // Link rows are removed explicitly along with each area, so both deletions are
                    // sent in the same save.
                    foreach (SchoolArea schoolLink in area.SchoolAreas) ctx.SchoolAreas.Remove(schoolLink);
                    ctx.Areas.Remove(area);
                }
                if (errors.Any()) throw new Exception(string.Join('\n', errors));
                await ctx.SaveChangesAsync();
            }
            // Logs the copies loaded before deletion, which still hold their ID, Name and Code.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Area, "ID", "Name", "Code", "Code", dbItems, requestorId);
            await UpdateOrders(schoolId, requestorId);
        }

        /// <summary>
        /// Archiving only sets the flag and edit stamps. Link rows stay in place, so
        /// GetAreaArchives still lists these areas, and UpdateOrders then closes the gaps among the
        /// remaining ones.
        /// </summary>
        public static async Task ArchiveAreas(IEnumerable<int> itemIds, int schoolId, int requestorId)
        {
            await DataAccessSecurity.CheckAreasAccess(itemIds, requestorId);
            List<string> errors = new List<string>();
            IEnumerable<Area> dbItems;
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                dbItems = await ctx.Areas.Include(a => a.SchoolAreas).Where(a => a.SchoolAreas.Any(b => b.SchoolID == schoolId) && itemIds.Contains(a.ID)).ToArrayAsync();
                foreach (Area item in dbItems)
                {
                    item.EditedBy = requestorId;
                    item.EditedOn = DateTime.UtcNow;
                    item.IsArchived = true;
                }
                if (errors.Any()) throw new Exception(string.Join('\n', errors));
                await ctx.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Archive, Log.DataType.Area, "ID", "Name", "Code", "Code", dbItems, requestorId);
            await UpdateOrders(schoolId, requestorId);
        }

        /// <summary>
        /// Upserts areas from the TDF file's yard duty areas, matching them by exact code against
        /// every area of the school, archived ones included. It returns insert, update, archive and
        /// skip counts.
        /// </summary>
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, Guid authenticationSession, Microsoft.Extensions.Logging.ILogger logger, SchoolSetupOptions options = null)
        {
            string typeName = "Areas";
            TDFFileManager tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
            Campus[] campuses = (await CampusData.ListCampus(schoolId, requestorId)).ToArray();
            TDFFileReaderWriter readerWriter = await tdfData.GetReaderWriter();
            IEnumerable<YardDutyArea> importAreas = readerWriter.ReadYardDutyAreas();
            NORLAVEX_ImportLog result = new NORLAVEX_ImportLog();
            List<Area> addItems = new List<Area>();
            List<Area> updItems = new List<Area>();
            List<Area> arcItems = new List<Area>();
            TypedLogChangeSetCollection<Area> logs = new TypedLogChangeSetCollection<Area>();
            using (TDSContext ctx = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Archived areas are loaded as well, so an imported code that matches one brings
                // it back as active.
                Area[] items = await ctx.Areas.Include(a => a.SchoolAreas).Where(a => a.SchoolAreas.Any(b => b.SchoolID == schoolId)).ToArrayAsync();
                // Rows with a null or empty code are counted as skipped and removed before
                // matching.
                IEnumerable<YardDutyArea> skippedItems = importAreas.Where(a => string.IsNullOrEmpty(a.Code));
                if (skippedItems.Any())
                {
                    result.SkippedItems.Add(new NORLAVEX_SkippedRecordCount() { Name = typeName, Count = skippedItems.Count(), Reason = "Empty Codes" });
                    importAreas = importAreas.Except(skippedItems).ToArray();
                }
                // Supplies numbers for new areas and for matched areas without one. They may
                // repeat existing numbers until UpdateOrders runs at the end.
                int index = 0;
                foreach (YardDutyArea item in importAreas)
                {
                    Area? match = items.FirstOrDefault(a => a.Code == item.Code);
                    // Site is a 1-based position in the campus list: Site 2 with three campuses
                    // maps to campuses[1].ID, while Site 0 or Site 4 maps to 0.
                    int campusId = item.Site > 0 && campuses.Length >= item.Site ? campuses[item.Site - 1].ID : 0;
                    if (match == null)
                    {
                        Area newItem = new Area()
                        {
                            SchoolID = schoolId,
                            Code = item.Code,
                            Name = item.Name,
                            Notes = "",
                            Site = campusId,
                            Number = ++index,
                            CreatedOn = DateTime.UtcNow,
                            CreatedBy = requestorId,
                            EditedOn = DateTime.UtcNow,
                            EditedBy = requestorId,
                            IsArchived = false,
                            SchoolAreas = new List<SchoolArea>(1) { new SchoolArea() { SchoolID = schoolId } }
                        };
                        ctx.Areas.Add(newItem);
                        addItems.Add(newItem);
                    }
                    else
                    {
                        TypedLogChangeSet<Area> changeSet = new TypedLogChangeSet<Area>(match.ID, match.Name, match.Code, match);
                        changeSet.LoggedChange(match, item, nameof(item.Code));
                        // A null imported Name keeps the stored name, and a campus of 0 keeps the
                        // stored Site.
                        changeSet.LoggedChange(match, nameof(item.Name), item.Name ?? match.Name);
                        changeSet.LoggedChange(match, nameof(item.Site), (campusId > 0 ? campusId : match.Site));
                        changeSet.LoggedChange(match, nameof(match.Notes), match.Notes);
                        // Notes are passed their current value, and an existing Number is kept
                        // unless it is zero or below.
                        changeSet.LoggedChange(match, nameof(match.Number), match.Number <= 0 ? ++index : match.Number);
                        match.IsArchived = false;
                        match.EditedOn = DateTime.UtcNow;
                        match.EditedBy = requestorId;
                        updItems.Add(match);
                        logs.Add(changeSet);
                    }
                }
                // With ArchiveExisting set, every active area that no import row matched is
                // archived. Areas that are already archived are skipped and not counted. A null
                // options value means nothing is archived.
                if (options?.ArchiveExisting ?? false)
                {
                    foreach (Area item in items.Where(a => !updItems.Contains(a)))
                    {
                        if (item.IsArchived) continue;
                        item.IsArchived = true;
                        item.EditedOn = DateTime.UtcNow;
                        item.EditedBy = requestorId;
                        arcItems.Add(item);
                    }
                }
                // The first save gives new areas their IDs before MultiLog records them; the
                // second save stores the log entries.
                await ctx.SaveChangesAsync();
                if(addItems.Any())await Log.MultiLog(Log.Operation.Add, Log.DataType.Area, null, null, "ID", "Name", "Code", "Code", addItems, requestorId, ctx);
                if (updItems.Any()) await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.Area, logs, requestorId, ctx);
                await ctx.SaveChangesAsync();

                result.UpsertCounts.Add(new NORLAVEX_UpsertCount() { Name = typeName, InsertCount = addItems.Count(), UpdateCount = updItems.Count(), ArchiveCount = arcItems.Count() });
            }
            // Runs after the context closes and renumbers every active area, including newly added
            // and revived ones.
            await UpdateOrders(schoolId,requestorId);
            return result;
        }
    }
}
