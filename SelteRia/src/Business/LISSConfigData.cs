/*
 * Reads and updates which LISS configurations are switched on for a consumption, and works out the
 * timetable structure code in force for it. Every method except GetLISSConfigs first awaits
 * DataAccessSecurity.CheckLissConsumptionAccess, and each query method opens and disposes its own
 * TDSContext. GetLISSConsumptionConfigs builds its name-to-flag map from
 * GetTimetableStructureCode: a code of "1" yields a fixed map, and any other numeric code reads
 * the stored rows. UpdateLISSConsumptionConfig reads that map to decide which CMS rules must hold
 * before it passes the new id list to UpdateProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.DBData.Primary;
using System.Collections;
using SelteRia.Logging;
using Microsoft.Data.SqlClient;
using fi = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public partial class LISSConfigData
    {
        public static async Task<IEnumerable<LISSConfig>> GetLISSConfigs()
        {
            List<LISSConfig> result = new List<LISSConfig>();
            using (TDSContext db = new TDSContext())
            {
                // Reads all configs with no consumption filter, sorted by Order. Each entity is
                // wrapped in the model LISSConfig, and the array is returned as an IEnumerable.
                fi.LISSConfig[] tempResult = await db.LISSConfigs.OrderBy(p => p.Order).ToArrayAsync();
                foreach (fi.LISSConfig data in tempResult)
                {
                    result.Add(new LISSConfig(data));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// This method is specifically used for the solver as it only needs the required Lissconfigs
        /// </summary>
        /// <param name="lissConsumptionId"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<int>> GetLISSConsumptionConfigIds(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            int[] result = new int[] { };
            using (TDSContext db = new TDSContext())
            {
                // Returns only the rows marked Active for this consumption, as bare config ids
                // with no ordering applied.
                result = await db.LISSConsumptionsConfigs
                    .Where(p => p.Active == true && p.LISSConsumptionID == lissConsumptionId)
                    .Select(p => p.LISSConfigID)
                    .ToArrayAsync();
            }
            return result;
        }

        public static async Task<Dictionary<string, bool>> GetLISSConsumptionConfigs(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            // schoolID is passed as 0, so an explicit TtStructure is used only when the
            // consumption's SchoolID is 0. Otherwise the code comes from the structure rows or the
            // "1" default, and DateTime.Now decides the date-range match.
            var result = await GetTimetableStructureCode(lissConsumptionId, 0, DateTime.Now, requestorId);
            // GetTimetableStructureCode returns a single key set to true, so this line picks that
            // code. Convert.ToInt32 throws a FormatException if the code is not numeric.
            int timetableId = Convert.ToInt32(result.FirstOrDefault(x => x.Value == true).Key);
            if (timetableId == 1)
            {
                // Here result holds only the key "1", so the filter on "CMS AcYear", "CMS
                // AcPeriod" and "Gov_PSK" matches nothing. The returned map is therefore exactly {
                // "CMS Credit Receipt": true }.
                return new Dictionary<string, bool>() { { "CMS Credit Receipt", true } }.Concat(result.Where(x => new[] { "CMS AcYear", "CMS AcPeriod", "Gov_PSK" }.Contains(x.Key)).Select(x => new Dictionary<string, bool>() { { x.Key, false } }).SelectMany(d => d)).ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            else
            {
                using (TDSContext db = new TDSContext())
                {
                    // Reads every row for the consumption, active or not. Each row is keyed by its
                    // linked config's Name, with its Active flag as the value. If two rows have
                    // configs with the same name, ToDictionary throws an ArgumentException.
                    List<wn<string, bool>> tempResult = (await db.LISSConsumptionsConfigs.Where(p => p.LISSConsumptionID == lissConsumptionId).Select(w => new wn<string, bool>(w.LISSConfig.Name, w.Active == true ? true : false)).ToListAsync());
                    return tempResult.ToDictionary(x => x.Name, y => y.Status);
                }
            }
        }

        /// <summary>
        /// Saves are made once the checks for "CMS Credit Receipt" pass; when it is absent no checks
        /// run before the save.
        /// </summary>
        public static async Task UpdateLISSConsumptionConfig(int lissConsumptionId, int[] lissConfigIds, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            // The map comes from GetLISSConsumptionConfigs. "CMS Credit Receipt" is true whenever
            // the structure code is "1"; otherwise the key is present only if a config row with
            // that name is linked to the consumption.
            var getLISSConfigs = await LISSConfigData.GetLISSConsumptionConfigs(lissConsumptionId, requestorId);
            if (getLISSConfigs.ContainsKey("CMS Credit Receipt") && getLISSConfigs["CMS Credit Receipt"] == true)
            {
                // In the true branch, both the "CMS AcPeriod" and the "CMS AcYear" structures must
                // exist for the consumption, checked in that order. The new id list also may not
                // contain the Gov_PSK config id.
                var checkIfCMSAcPeriodStructureExist = await TimetableStructureData.CheckCMSTimetableStructureCount(lissConsumptionId, "CMS AcPeriod", requestorId);
                if (checkIfCMSAcPeriodStructureExist == false)
                {
                    throw new Exception("CMS timetable structure is not defined/created. Please contact the administrator.");
                }
                var checkIfCMSAcYearStructureExist = await TimetableStructureData.CheckCMSTimetableStructureCount(lissConsumptionId, "CMS AcYear", requestorId);
                if (checkIfCMSAcYearStructureExist == false)
                {
                    throw new Exception("CMS timetable structure is not defined/created. Please contact the administrator.");
                }
                if (lissConfigIds.Contains(await LISSRuleDefinitionData.GetLISSConfigIDbyName("Gov_PSK")))
                    throw new Exception("Changes to LISS Data Configurations is not allowed for CMS Credit Receipt. Please contact the administrator.");
            }
            else if (getLISSConfigs.ContainsKey("CMS Credit Receipt") && getLISSConfigs["CMS Credit Receipt"] == false)
            {
                // In the false branch, the new id list may not include the CMS AcYear or the CMS
                // AcPeriod config id. Each name is resolved to its id by a separate lookup.
                if (lissConfigIds.Contains(await LISSRuleDefinitionData.GetLISSConfigIDbyName("CMS AcYear")))
                {
                    throw new Exception("Changes to LISS Data Configurations is not allowed for CMS Credit Receipt. Please contact the administrator.");
                }
                if (lissConfigIds.Contains(await LISSRuleDefinitionData.GetLISSConfigIDbyName("CMS AcPeriod")))
                {
                    throw new Exception("Changes to LISS Data Configurations is not allowed for CMS Credit Receipt. Please contact the administrator.");
                }
            }
            // Any exception thrown above happens before this call, so a rejected list never
            // reaches UpdateProcess.
            await UpdateProcess(lissConsumptionId, lissConfigIds, requestorId);
        }

        /// <summary>
        /// Works out the structure code in force, in this order: an explicit TtStructure on the
        /// consumption, then "1" when no structures exist, then the only structure, then the one
        /// whose date range contains today, else "1". The result always holds exactly one key with
        /// the value true.
        /// </summary>
        public async static Task<Dictionary<string, bool>> GetTimetableStructureCode(int lissConsumptionId, int schoolID, DateTime today, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            using (TDSContext db = new TDSContext())
            {
                // The consumption must match both ID and the given schoolID. With no match,
                // ttStructure is null and the later fallbacks decide.
                string ttStructure = await db.LISSConsumptions.Where(w => w.ID == lissConsumptionId && w.SchoolID == schoolID).Select(s => s.TtStructure).SingleOrDefaultAsync();
                if (!string.IsNullOrEmpty(ttStructure))
                {
                    result = new Dictionary<string, bool> { { ttStructure, true } };
                }
                else if (await db.TimetableStructure.Where(w => w.ConsumptionID == lissConsumptionId).CountAsync() == 0)
                {
                    result = new Dictionary<string, bool> { { "1", true } };
                }
                else
                {
                    // check valid in date range
                    List<fi.TimetableStructure> activeTimetable = await db.TimetableStructure.Where(ts => ts.ConsumptionID == lissConsumptionId).ToListAsync();
                    // A single structure is used whatever its dates. With two or more, the first
                    // whose StartDate to EndDate range holds today wins; both ends are inclusive
                    // and rows are taken in the order they came back. If none matches, the result
                    // is "1". Because a caller may pass DateTime.Now, a range whose EndDate holds
                    // a midnight value stops matching later that same day.
                    if (activeTimetable.Count == 1)
                    {
                        result = new Dictionary<string, bool> { { activeTimetable[0].Code, true } };
                    }
                    else
                        result = new Dictionary<string, bool> { { activeTimetable.Where(ts => today >= ts.StartDate && today <= ts.EndDate).FirstOrDefault()?.Code ?? "1", true } };
                }
                return result;
            }
        }

        /// <summary>
        /// Get the lissconsumption timetable structure
        /// </summary>
        /// <param name="lissConsumptionId"></param>
        /// <returns></returns>
        public async static Task<IEnumerable<TimetableStructure>> GetLISSConsumptionTimetableStructure(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            List<TimetableStructure> result = new List<TimetableStructure>();
            using (TDSContext db = new TDSContext())
            {
                // Returns every structure for the consumption, with no date filter or ordering,
                // unlike GetTimetableStructureCode, which chooses one.
                List<fi.TimetableStructure> activeTimetable = await db.TimetableStructure.Where(ts => ts.ConsumptionID == lissConsumptionId).ToListAsync();
                foreach (fi.TimetableStructure data in activeTimetable)
                {
                    result.Add(new TimetableStructure(data));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Get the count of the timetablestructures for the consumption 
        /// </summary>
        /// <param name="lissConsumptionId"></param>
        /// <returns></returns>
        public async static Task<int> GetTimetableStructureCount(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            using (TDSContext db = new TDSContext())
            {
                // Counts the same rows that GetTimetableStructureCode checks for its "1" fallback;
                // zero means no structures exist.
                return await db.TimetableStructure.Where(w => w.ConsumptionID == lissConsumptionId).CountAsync();
            }
        }
    }
}
