/*
 * Reads and updates LISS configuration data in the primary TDS database: the global config list,
 * the config links for each consumption, and each consumption's timetable structures. Every method
 * except GetLISSConfigs first awaits DataAccessSecurity.CheckLissConsumptionAccess with the
 * consumption id and requestor id before touching the database. Each call opens and disposes its
 * own TDSContext, so no state is shared between calls. Database entities are mapped to Model
 * types, or reduced to ids, counts or one-entry dictionaries. Removed config links are never
 * deleted: they are switched off by clearing Active, and switched back on if requested again.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Model = SelteRia.Model;

namespace SelteRia.Business
{
    public class LISSConfigData
    {
        /// <summary>
        /// Returns every LISSConfig row sorted by Order, each wrapped in a Model.LISSConfig; an
        /// empty table yields an empty array. It needs no access check because no consumption is
        /// involved.
        /// </summary>
        public static async Task<IEnumerable<Model.LISSConfig>> GetLISSConfigs()
        {
            List<Model.LISSConfig> listTemp = new List<Model.LISSConfig>();
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                IQueryable<SelteRia.DBData.Primary.Model.LISSConfig> dataTemp = db.LISSConfigs.OrderBy(p => p.Order);
                foreach (SelteRia.DBData.Primary.Model.LISSConfig data in await dataTemp.ToArrayAsync())
                {
                    listTemp.Add(new Model.LISSConfig(data));
                }
            }
            return listTemp.ToArray();
        }

        /// <summary>
        /// Only links whose Active is exactly true are returned, so rows with Active false or null
        /// are left out.
        /// </summary>
        public static async Task<IEnumerable<int>> GetLISSConsumptionConfigIds(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            int[] lissConfigs = new int[0];
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                lissConfigs = await db.LISSConsumptionsConfigs
                    .Where(p => p.Active == true &&
                                p.LISSConsumptionID == lissConsumptionId)
                    .Select(p => p.LISSConfigID)
                    .ToArrayAsync();
            }
            return lissConfigs;
        }

        /// <summary>
        /// Unlike GetLISSConsumptionConfigIds, inactive links are kept here and map to false, and a
        /// null Active also maps to false. Keys are the joined config's CallName, so two linked
        /// configs sharing a CallName make ToDictionaryAsync throw.
        /// </summary>
        public static async Task<Dictionary<string, bool>> GetLISSConsumptionConfigs(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            Dictionary<string, bool> LISSConfigMap = new Dictionary<string, bool>();
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                LISSConfigMap = await db.LISSConsumptionsConfigs
                     .Join(
                         db.LISSConfigs,
                         p => p.LISSConfigID,
                         q => q.ID,
                         (p, q) => new { p, q })
                     .Where(q => q.p.LISSConsumptionID == lissConsumptionId)
                     .Select(q => new { q.q.CallName, p = (q.p.Active ?? false) })
                    .ToDictionaryAsync(x => x.CallName, y => y.p);
            }
            return LISSConfigMap;
        }

        /// <summary>
        /// Makes the consumption's active links match lissConfigIds exactly. Example: links to
        /// configs 1 (active), 2 (inactive) and 3 (active) with lissConfigIds {2, 4} leave 1 and 3
        /// inactive, set 2 active, and insert a new active row for 4. An empty array deactivates
        /// every link.
        /// </summary>
        public static async Task UpdateLISSConsumptionConfig(int lissConsumptionId, int[] lissConfigIds, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                // Config ids linked to this consumption that are absent from the requested list;
                // these rows are the ones to deactivate.
                int[] removedLISSConsumptionConfig = await db.LISSConsumptionsConfigs.Where(a => a.LISSConsumptionID.Equals(lissConsumptionId) && !lissConfigIds.Contains(a.LISSConfigID)).Select(a => a.LISSConfigID).ToArrayAsync();
                
                // Change removed items Active to false.
                var removedItems = await db.LISSConsumptionsConfigs
                    .Where(a => a.LISSConsumptionID.Equals(lissConsumptionId) && removedLISSConsumptionConfig.Contains(a.LISSConfigID)).ToArrayAsync();
                foreach (var removedItem in removedItems)
                {
                    removedItem.Active = false;
                }
                
                // For the updated items, Check if there is disabled item which is now added back. If yes, enable the disabled item instead. 
                var reEnableItems = db.LISSConsumptionsConfigs
                    .Where(a => a.LISSConsumptionID.Equals(lissConsumptionId) && lissConfigIds.Contains(a.LISSConfigID) && a.Active != true);
                // The query runs while it is being iterated, and the returned entities are
                // tracked, so setting Active here is written by the following SaveChangesAsync. A
                // null Active also counts as disabled and is switched on.
                foreach (var reEnableItem in reEnableItems)
                {
                    reEnableItem.Active = true;
                }

                // Save above DB change 
                await db.SaveChangesAsync();

                // For the updated items, Check if item does not exist yet for this consumption, which mean it is new added item. Then added it. 
                db.LISSConsumptionsConfigs.AddRange(lissConfigIds.Where(p => !db.LISSConsumptionsConfigs.Where(q => q.LISSConsumptionID.Equals(lissConsumptionId)).Select(q => q.LISSConfigID).Contains(p)).Select(p => new DBData.Primary.Model.LISSConsumptionsConfig
                {
                    LISSConsumptionID = lissConsumptionId,
                    LISSConfigID = p,
                    Active = true
                }));

                // Inserts the rows queued by AddRange. Only ids with no row at all for this
                // consumption are queued, whether that row is active or not, so existing rows are
                // only ever flipped and never duplicated. An id repeated in lissConfigIds queues
                // one row per occurrence.
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Precedence: a code stored on the consumption itself, then "1" when no timetable
        /// structures exist, then the only structure whatever its dates, and otherwise the
        /// structure whose dates include today, or "1" when none does.
        /// </summary>
        public static async Task<Dictionary<string, bool>> GetTimetableStructureCode(int lissConsumptionId, int schoolID, DateTime today, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            Dictionary<string, bool> ttStructure = new Dictionary<string, bool>();
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
				// The consumption's own code is read only when its SchoolID also matches. A school
				// mismatch yields null and falls through to the timetable-structure rules.
				string dbTT = await db.LISSConsumptions
					.Where(w => w.ID == lissConsumptionId && w.SchoolID == schoolID)
					.Select(s => s.TtStructure)
					.SingleOrDefaultAsync();
				// An empty stored code is treated the same as no code.
				if (!string.IsNullOrEmpty(dbTT)) {
					return new Dictionary<string, bool>() { { dbTT, true } };
				}

				// if no active lookup, fallback to basic logic
				if (await db.TimetableStructure.Where(w => w.ConsumptionID == lissConsumptionId).CountAsync() == 0) 
                    return new Dictionary<string, bool>() { { "1", true } };

                // only one Timetable Structure, no TS Code, use it anyway
                List<DBData.Primary.Model.TimetableStructure> activeTimetable = await db.TimetableStructure.Where(ts => ts.ConsumptionID == lissConsumptionId).ToListAsync(); ;
                // A single structure is used even when its date range does not include today.
                if (activeTimetable.Count == 1)
                {
                    return new Dictionary<string, bool>() { { activeTimetable[0].Code, true } };
                }

                // Both the start and end dates count as inside the range. If ranges overlap, the
                // first one returned wins.
                // When no range includes today, fall back to basic logic.
                var currentTimetable = activeTimetable.Where(ts => today >= ts.StartDate && today <= ts.EndDate).FirstOrDefault();
                // Example: with A covering 1 Jan to 30 Jun and B covering 1 Jul to 31 Dec, today =
                // 30 Jun selects A's Code. Every branch returns a one-entry dictionary whose value
                // is true.
                return new Dictionary<string, bool>() { { currentTimetable?.Code ?? "1", true } };
            }
        }

        /// <summary>
        /// Returns all structures for the consumption without filtering by date, even though the
        /// local is named activeTimetable.
        /// </summary>
        public static async Task<IEnumerable<Model.TimetableStructure>> GetLISSConsumptionTimetableStructure(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            List<Model.TimetableStructure> listTemp = new List<Model.TimetableStructure>();
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                List<DBData.Primary.Model.TimetableStructure> activeTimetable = await db.TimetableStructure.Where(ts => ts.ConsumptionID == lissConsumptionId).ToListAsync();
                foreach (DBData.Primary.Model.TimetableStructure data in activeTimetable)
                {
                    listTemp.Add(new Model.TimetableStructure(data));
                }
                return listTemp.ToArray();
            }
        }

        /// <summary>
        /// Counts the structures linked to the consumption with a single query in the database; the
        /// count is 0 when none exist.
        /// </summary>
        public static async Task<int> GetTimetableStructureCount(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                return await db.TimetableStructure.Where(w => w.ConsumptionID == lissConsumptionId).CountAsync();
            }
        }
    }
}
