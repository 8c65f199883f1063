/*
 * Lists, reads, creates, updates and deletes LISS resolution rules for a consumption. Access is
 * checked through DataAccessSecurity.CheckLissConsumptionAccess, either up front from the given
 * consumption id or from the stored row once it is found. Add and Update ignore any ActionData1
 * and ActionData2 the caller supplies. They copy these from the resolution that
 * LISSValidatorCore.GetResolutions returns for the rule's requirement, matched on ActionID. Writes
 * are recorded through Log.MultiLog or Log.SingleLog, each database method opens its own
 * TDSContext, and the single-item Add and Update wrap the batch versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;
using SelteRia.DBData.Primary;
using Microsoft.EntityFrameworkCore;
using SelteRia.Logging;
using SelteRia.LISSValidation;

namespace SelteRia.Business
{
    public class LISSResolutionRulesData
    {
        public static async Task<IEnumerable<LISSResolutionRule>> List(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            List<LISSResolutionRule> result = new List<LISSResolutionRule>();
            using (TDSContext db = new TDSContext())
            {
                DBData.Primary.Model.LISSResolutionRule[] query = await db.LISSResolutionRules.Where(p => p.LISSConsumptionID.Equals(lissConsumptionId)).ToArrayAsync();
                foreach (DBData.Primary.Model.LISSResolutionRule data in query)
                {
                    result.Add(new LISSResolutionRule(data));
                }
            }
            return result;
        }

        public static async Task<LISSResolutionRule> Get(long resolutionRuleId, int requestorId)
        {
            // Access is checked only when a row is found. An unknown id returns a blank
            // LISSResolutionRule, with no check and no error.
            LISSResolutionRule result = new LISSResolutionRule();
            using (TDSContext db = new TDSContext())
            {
                DBData.Primary.Model.LISSResolutionRule query = await db.LISSResolutionRules.Where(p => p.ID.Equals(resolutionRuleId)).FirstOrDefaultAsync();
                if (query != null)
                { 
                    await DataAccessSecurity.CheckLissConsumptionAccess(query.LISSConsumptionID, requestorId);
                    result = new LISSResolutionRule(query);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds an unsaved template with no action and empty action data; it does not touch the
        /// database.
        /// </summary>
        public static LISSResolutionRule New(int lissConsumptionId, int requirementId)
        {
            return new LISSResolutionRule()
            {
                LISSConsumptionID = lissConsumptionId,
                RequirementID = requirementId,
                ActionID = null,
                ActionData1 = string.Empty,
                ActionData2 = string.Empty,
                ExecuteForAll = false
            };
        }

        public static async Task<LISSResolutionRule> Add(LISSResolutionRule resolutionRule, int lissConsumptionId, int requestorId)
        {
            // One input yields one added rule, so First returns it.
            return (await Add(new LISSResolutionRule[] { resolutionRule }, lissConsumptionId, requestorId)).First();
        }

        public static async Task<IEnumerable<LISSResolutionRule>> Add(IEnumerable<LISSResolutionRule> resolutionRules, int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            List<LISSResolutionRule> result = new List<LISSResolutionRule>();
            using (TDSContext db = new TDSContext())
            {
                foreach (LISSResolutionRule item in resolutionRules)
                {
                    // Gets the resolutions for the item's requirement, narrowed to the one whose
                    // ID equals the chosen ActionID. With no match, both action data fields below
                    // are set to empty strings.
                    var previousResult = (await LISSValidatorCore.GetResolutions(lissConsumptionId, item.RequirementID)).Where(x => x.ID == item.ActionID);

                    // Create new
                    DBData.Primary.Model.LISSResolutionRule data = new DBData.Primary.Model.LISSResolutionRule()
                    {
                        ID = 0,
                        LISSConsumptionID = lissConsumptionId,
                        RequirementID = item.RequirementID,
                        ActionID = item.ActionID,
                        ActionData1 = previousResult.Count() > 0 ? previousResult.First().Action1 : string.Empty,
                        ActionData2 = previousResult.Count() > 0 ? previousResult.First().Action2 : string.Empty,
                        ExecuteForAll = item.ExecuteForAll,
                        ExecuteForAllAction = item.ExecuteForAllAction
                    };
                    db.LISSResolutionRules.Add(data);
                    // Saving inside the loop means each result model is built from the entity
                    // after it was saved. If an exception occurs part way, the earlier items are
                    // already stored.
                    await db.SaveChangesAsync();

                    // Return newly created
                    result.Add(new LISSResolutionRule(data));
                }
                // After the loop, one MultiLog insert call records all the returned models.
                await Log.MultiLog(Log.Operation.Insert, Log.DataType.LISSResolutionRule, "ID", null, string.Empty, string.Empty, result.ToArray(), requestorId);
            }
            return result;
        }

        public static async Task<LISSResolutionRule> Update(LISSResolutionRule resolutionRule, int lissConsumptionId, int requestorId)
        {
            return (await Update(new LISSResolutionRule[] { resolutionRule }, lissConsumptionId, requestorId)).First();
        }

        public static async Task<IEnumerable<LISSResolutionRule>> Update(IEnumerable<LISSResolutionRule> resolutionRules, int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);
            // The result is a copy of the caller's list, so it returns the caller's own objects.
            // The ActionData values set on the entities below are not copied back into them.
            List<LISSResolutionRule> result = new List<LISSResolutionRule>(resolutionRules);
            using (TDSContext db = new TDSContext())
            {
                foreach (LISSResolutionRule item in resolutionRules)
                {
                    var previousResult = (await LISSValidatorCore.GetResolutions(lissConsumptionId, item.RequirementID)).Where(x => x.ID == item.ActionID);

                    // FirstAsync throws an InvalidOperationException when no rule has this ID.
                    var data = await db.LISSResolutionRules.Where(p => p.ID == item.ID).FirstAsync();
                    // A second check runs on the stored consumption, so moving a rule to
                    // lissConsumptionId needs access to both the old and the new consumption.
                    await DataAccessSecurity.CheckLissConsumptionAccess(data.LISSConsumptionID, requestorId);
                    // The snapshot is taken before any field changes, so the log can record old
                    // values against new ones.
                    var oldData = new LISSResolutionRule(data);

                    data.LISSConsumptionID = lissConsumptionId;
                    data.RequirementID = item.RequirementID;
                    data.ActionID = item.ActionID;
                    data.ActionData1 = previousResult.Count() > 0 ? previousResult.First().Action1 : string.Empty;
                    data.ActionData2 = previousResult.Count() > 0 ? previousResult.First().Action2 : string.Empty;
                    data.ExecuteForAll = item.ExecuteForAll;
                    data.ExecuteForAllAction = item.ExecuteForAllAction;

                    // The log entry is written before SaveChangesAsync and uses the caller's item
                    // as the new value.
                    await Log.SingleLog(Log.Operation.Update, Log.DataType.LISSResolutionRule, "ID", item.ID, string.Empty, oldData, item, requestorId);
                    await db.SaveChangesAsync();
                }
            }
            return result;
        }

        public static async Task Delete(long id, int requestorId)
        {
            using (TDSContext db = new TDSContext())
            {
                // This is a deferred query; it runs again for the access check, for RemoveRange
                // and for the log array.
                var data = db.LISSResolutionRules.Where(p => p.ID.Equals(id));
                // First throws when no rule has this id, so a missing id fails before anything is
                // removed.
                await DataAccessSecurity.CheckLissConsumptionAccess(data.Select(p => p.LISSConsumptionID).First(), requestorId);
                db.LISSResolutionRules.RemoveRange(data);
                // The rows are read for the log before SaveChangesAsync, while they still exist in
                // the database.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.LISSResolutionRule, "ID", null, "ID", "ID", data.ToArray(), requestorId);
                await db.SaveChangesAsync();
            }
        }

        public static async Task DeleteByRequirementId(int lissConsumptionId, int requirementId, int requestorId)
        {
            using (TDSContext db = new TDSContext())
            {
                var data = db.LISSResolutionRules.Where(p => p.LISSConsumptionID.Equals(lissConsumptionId) && p.RequirementID.Equals(requirementId));
                // With no matching rows, nothing is checked, logged or saved, and the call returns
                // without error.
                if (data.Any())
                {
                    // Every matched row's consumption id is passed to the array overload, even
                    // though the filter already fixes it to lissConsumptionId.
                    await DataAccessSecurity.CheckLissConsumptionAccess(data.Select(p => p.LISSConsumptionID).ToArray(), requestorId);
                    db.LISSResolutionRules.RemoveRange(data);
                    await Log.MultiLog(Log.Operation.Delete, Log.DataType.LISSResolutionRule, "ID", null, "ID", "ID", data.ToArray(), requestorId);
                    await db.SaveChangesAsync();
                }
            }
        }
    }
}
