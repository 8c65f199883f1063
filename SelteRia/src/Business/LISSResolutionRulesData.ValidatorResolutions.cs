/*
 * Reads, creates, updates and deletes resolution rules that belong to a LISS consumption, using
 * the primary TDSContext and returning them as SelteRia.Model.LISSResolutionRule wrappers around
 * the database entities. Each public entry point runs a
 * DataAccessSecurity.CheckLissConsumptionAccess check for the requestor against the owning
 * consumption. Add and Update check each rule's RequirementID and ActionID against the validator
 * that LISSValidatorFactory returns before anything is saved. Every write is logged through Log;
 * added rules are logged after the save, while changed and deleted rules are logged before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.LISSValidation;
using SelteRia.Logging;
using SelteRia.Model;

namespace SelteRia.Business
{
    public class LISSResolutionRulesData
    {
        /// <summary>
        /// Checks access once for the consumption, then loads all of its rules in one query and
        /// wraps each row; a consumption with no rules yields an empty list.
        /// </summary>
        public static async Task<IEnumerable<LISSResolutionRule>> List(int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);

            List<LISSResolutionRule> result = new List<LISSResolutionRule>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (global::SelteRia.DBData.Primary.Model.LISSResolutionRule data in await db.LISSResolutionRules.Where(p => p.LISSConsumptionID.Equals(lissConsumptionId)).ToArrayAsync())
                {
                    result.Add(new LISSResolutionRule(data));
                }
            }

            return result;
        }

        /// <summary>
        /// The access check needs the rule's consumption, so it can only run after the row is
        /// loaded.
        /// </summary>
        public static async Task<LISSResolutionRule> Get(long resolutionRuleId, int requestorId)
        {
            LISSResolutionRule result = new LISSResolutionRule();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                global::SelteRia.DBData.Primary.Model.LISSResolutionRule query = await db.LISSResolutionRules.Where(p => p.ID.Equals(resolutionRuleId)).FirstOrDefaultAsync();
                // When no row has this ID, the caller gets the empty rule created above and no
                // access check is made.
                if (query != null)
                {
                    await DataAccessSecurity.CheckLissConsumptionAccess(query.LISSConsumptionID, requestorId);

                    result = new LISSResolutionRule(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an unsaved rule with no action selected, empty action data and ExecuteForAll off;
        /// nothing is written to the database here.
        /// </summary>
        public static LISSResolutionRule New(int lissConsumptionId, int requirementId)
        {
            return new LISSResolutionRule
            {
                LISSConsumptionID = lissConsumptionId,
                RequirementID = requirementId,
                ActionID = null,
                ActionData1 = string.Empty,
                ActionData2 = string.Empty,
                ExecuteForAll = false,
            };
        }

        /// <summary>
        /// Wraps the rule in a one-element array and returns the single result, so it gets the same
        /// checks as the bulk overload.
        /// </summary>
        public static async Task<LISSResolutionRule> Add(LISSResolutionRule resolutionRule, int lissConsumptionId, int requestorId)
        {
            return (await Add(new LISSResolutionRule[] { resolutionRule }, lissConsumptionId, requestorId)).First();
        }

        /// <summary>
        /// Checks access once for lissConsumptionId, which applies to every rule in the batch.
        /// </summary>
        public static async Task<IEnumerable<LISSResolutionRule>> Add(IEnumerable<LISSResolutionRule> resolutionRules, int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);

            List<LISSResolutionRule> insertedRules = new List<LISSResolutionRule>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                foreach (LISSResolutionRule item in resolutionRules)
                {
                    LISSValidator<object> validator = LISSValidatorFactory.GetValidator<object>(item.RequirementID);
                    // ActionID is compared with the IDs of the validator's available resolutions;
                    // this is null when the validator is null or no resolution matches.
                    LISSResolution<object>? actionResolution = validator?.AvailableResolutions.FirstOrDefault(x => x.ID == item.ActionID);

                    // A rule with a positive ID is treated as already stored. Any exception thrown
                    // in this loop ends the method before SaveChangesAsync runs, so none of the
                    // batch is saved.
                    if (item.ID > 0)
                        throw new Exception("An existing LISS resolution rule cannot be inserted, it must be updated");

                    if(validator == null)
                        throw new Exception("Invalid requirement ID");

                    // A null ActionID is accepted, as in a rule built by New; only an ID that is
                    // set but unknown to the validator is rejected.
                    if (item.ActionID.HasValue && actionResolution == null)
                        throw new Exception("Invalid action ID");

                    global::SelteRia.DBData.Primary.Model.LISSResolutionRule resolutionRuleData = item.LISSResolutionRuleData;
                    // The consumption ID from the parameter overwrites the one carried by the
                    // item, so every rule is stored under the consumption that passed the access
                    // check.
                    resolutionRuleData.LISSConsumptionID = lissConsumptionId;

                    db.LISSResolutionRules.Add(resolutionRuleData);
                    insertedRules.Add(new SelteRia.Model.LISSResolutionRule(resolutionRuleData));
                }

                // save
                await db.SaveChangesAsync();

                // RefreshIds runs only after SaveChangesAsync, once the rows have been written,
                // and the log call below receives these refreshed rules.
                foreach (SelteRia.Model.LISSResolutionRule item in insertedRules)
                    item.RefreshIds();

                // logging
                await Log.MultiLog(Log.Operation.Add, Log.DataType.LISSResolutionRule, nameof(SelteRia.DBData.Primary.Model.LISSResolutionRule.ID), null, nameof(SelteRia.Model.LISSResolutionRule.ID), nameof(SelteRia.Model.LISSResolutionRule.ID), insertedRules.ToArray(), requestorId);
            }

            return insertedRules;
        }

        public static async Task<LISSResolutionRule> Update(LISSResolutionRule resolutionRule, int lissConsumptionId, int requestorId)
        {
            return (await Update(new LISSResolutionRule[] { resolutionRule }, lissConsumptionId, requestorId)).First();
        }

        /// <summary>
        /// Rules are matched by both ID and lissConsumptionId, so only rules of the checked
        /// consumption can be changed.
        /// </summary>
        public static async Task<IEnumerable<LISSResolutionRule>> Update(IEnumerable<LISSResolutionRule> resolutionRules, int lissConsumptionId, int requestorId)
        {
            await DataAccessSecurity.CheckLissConsumptionAccess(lissConsumptionId, requestorId);

            List<LISSResolutionRule> updatedRules = new List<LISSResolutionRule>();

            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                TypedLogChangeSetCollection<SelteRia.Model.LISSResolutionRule> logChanges = new TypedLogChangeSetCollection<SelteRia.Model.LISSResolutionRule>();

                foreach (LISSResolutionRule item in resolutionRules)
                {
                    LISSValidator<object> validator = LISSValidatorFactory.GetValidator<object>(item.RequirementID);
                    LISSResolution<object>? actionResolution = validator?.AvailableResolutions.FirstOrDefault(x => x.ID == item.ActionID);

                    // IDs of zero or below mark rules that were never inserted, so they are
                    // rejected here.
                    if (item.ID <= 0)
                        throw new Exception("A new LISS resolution rule cannot be updated, it must be updated");

                    if (validator == null)
                        throw new Exception("Invalid requirement ID");

                    if (item.ActionID.HasValue && actionResolution == null)
                        throw new Exception("Invalid action ID");

                    // updating
                    global::SelteRia.DBData.Primary.Model.LISSResolutionRule data = db.LISSResolutionRules.Where(p => p.ID.Equals(item.ID) && p.LISSConsumptionID.Equals(lissConsumptionId)).First();
                    // First throws when no rule with this ID exists in this consumption. The rule
                    // is changed but not saved; in that case the whole batch is left unsaved.
                    TypedLogChangeSet<SelteRia.Model.LISSResolutionRule> logChangeset = new TypedLogChangeSet<SelteRia.Model.LISSResolutionRule>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                    // RequirementID, ActionID, ActionData1, ActionData2 and ExecuteForAll are each
                    // passed to LoggedChange with the stored row and the incoming item. These
                    // calls are the only code here that touches the loaded row before the save.
                    logChangeset.LoggedChange(data, item, nameof(SelteRia.Model.LISSResolutionRule.RequirementID));
                    logChangeset.LoggedChange(data, item, nameof(SelteRia.Model.LISSResolutionRule.ActionID));
                    logChangeset.LoggedChange(data, item, nameof(SelteRia.Model.LISSResolutionRule.ActionData1));
                    logChangeset.LoggedChange(data, item, nameof(SelteRia.Model.LISSResolutionRule.ActionData2));
                    logChangeset.LoggedChange(data, item, nameof(SelteRia.Model.LISSResolutionRule.ExecuteForAll));
                    logChanges.Add(logChangeset);

                    // The returned rule wraps the tracked row after the LoggedChange calls, so it
                    // holds whatever state those calls leave on the row.
                    updatedRules.Add(new SelteRia.Model.LISSResolutionRule(data));
                }

                // logging
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.LISSResolutionRule, null, null, logChanges, requestorId, db);

                // save data
                await db.SaveChangesAsync();
            }

            return updatedRules;
        }


        /// <summary>
        /// The access check uses the consumption of the stored row, so the caller does not need to
        /// pass a consumption ID.
        /// </summary>
        public static async Task Delete(long id, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // data is a query, not a loaded list; the access check, RemoveRange and the log
                // each run it again.
                IQueryable<global::SelteRia.DBData.Primary.Model.LISSResolutionRule> data = db.LISSResolutionRules.Where(p => p.ID.Equals(id));

                // First throws when no rule has this ID, so an unknown ID fails before anything is
                // removed or logged.
                await DataAccessSecurity.CheckLissConsumptionAccess(data.Select(p => p.LISSConsumptionID).First(), requestorId);

                db.LISSResolutionRules.RemoveRange(data);
                // Logging runs before SaveChangesAsync, so the query still reads the rows that are
                // about to be deleted.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.LISSResolutionRule, nameof(SelteRia.DBData.Primary.Model.LISSResolutionRule.ID), null, nameof(SelteRia.Model.LISSResolutionRule.ID), nameof(SelteRia.Model.LISSResolutionRule.ID), data.ToArray(), requestorId);

                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes every rule that ties this requirement to this consumption. If the query finds
        /// none, nothing is checked, logged or saved.
        /// </summary>
        public static async Task DeleteByRequirementId(int lissConsumptionId, int requirementId, int requestorId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                IQueryable<global::SelteRia.DBData.Primary.Model.LISSResolutionRule> data = db.LISSResolutionRules.Where(p => p.LISSConsumptionID.Equals(lissConsumptionId) && p.RequirementID.Equals(requirementId));

                if (data.Any())
                {
                    // Every queried row has the same consumption ID, so the access check covers
                    // that one consumption.
                    await DataAccessSecurity.CheckLissConsumptionAccess(data.Select(p => p.LISSConsumptionID).ToArray(), requestorId);

                    db.LISSResolutionRules.RemoveRange(data);
                    // As in Delete, the rows are read for the log before SaveChangesAsync removes
                    // them.
                    await Log.MultiLog(Log.Operation.Delete, Log.DataType.LISSResolutionRule, nameof(SelteRia.DBData.Primary.Model.LISSResolutionRule.ID), null, nameof(SelteRia.Model.LISSResolutionRule.ID), nameof(SelteRia.Model.LISSResolutionRule.ID), data.ToArray(), requestorId);
                    await db.SaveChangesAsync();
                }
            }
        }
    }
}
