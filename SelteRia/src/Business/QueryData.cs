/*
 * Saves and reads stored queries, their nested condition groups and items, and query filters with
 * their items, opening a new database context for each call. A query's groups form a tree: root
 * groups carry a QueryID, and child groups carry only a parent QueryGroupID. Saving walks the
 * caller's flat group list by ParentId and Index to rebuild that tree. Recycling stamps RecycledOn
 * and RecycledBy, restoring clears them, and deleting removes child rows before parents. A query
 * filter becomes raw SQL: its query field's SQL fragment gets a date range, then a HAVING clause
 * of COUNT(*) comparisons is appended, and ProcessAlertAction runs that SQL to store an email
 * message when rows come back.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Messaging;
using SelteRia.Model;
using SelteRia.Model.ScheduledTasks;
using ZenvaFen;
using Task = System.Threading.Tasks.Task;

namespace SelteRia.Business
{
    /// <summary>
    /// Only static members, so no instance state exists. The two dictionaries below are read-only
    /// lookups shared by every call.
    /// </summary>
    public class QueryData
    {
        #region query fields

        /// <summary>
        /// Reads every query field row with no condition and wraps each one, so the result also
        /// holds rows other lists would skip as recycled.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_QueryField>> GetQueryFieldList()
        {
            List<NORLAVEX_QueryField> result = new();

            // The context lives only for the using block, so all rows are read and wrapped before
            // it is disposed.
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // The identity Select plus ToArrayAsync pulls the whole table into memory before
                // any wrapping happens.
                foreach (var field in await db.QueryFields.Select(p => p).ToArrayAsync())
                    result.Add(new NORLAVEX_QueryField(field));
            }

            return result;
        }

        /// <summary>
        /// Never returns null: an unmatched ID yields the default-constructed field object. The
        /// lookup ignores RecycledOn.
        /// </summary>
        public static async Task<NORLAVEX_QueryField> GetQueryField(int queryFieldId)
        {
            var result = new NORLAVEX_QueryField();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // FirstOrDefaultAsync gives null when nothing matches, which leaves the default
                // object in result.
                var query = await db.QueryFields.Where(p => p.ID.Equals(queryFieldId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new NORLAVEX_QueryField(query);
                }
            }

            return result;
        }

        #endregion query fields

        #region query stuff

        /// <summary>
        /// Builds one two-string pair per OperationType member, name first and numeric value
        /// second, for use in pickers. It is marked async but awaits nothing, so the task is
        /// already complete when returned.
        /// </summary>
        public static async Task<IEnumerable<IEnumerable<string>>> GetOperationTypes()
        {
            List<List<string>> result = new();
            Type enumType = typeof(TDS_QueryFilterItem.OperationType);

            // Declaring the loop variable as int casts each boxed enum value, so the second string
            // is the member's number, not its name.
            foreach (int value in Enum.GetValues(enumType))
            {
                var childResult = new List<string>();
                childResult.Add(Enum.GetName(enumType, value));
                childResult.Add(value.ToString());
                result.Add(childResult);
            }

            return result;
        }

        /// <summary>
        /// Filters the operation pairs by dataTypeId. A value of -1 delegates to the unfiltered
        /// overload. A value of 3 drops the four ordering comparisons, 4 keeps only Equals and
        /// NotEquals, and any other value returns every member, as -1 does.
        /// </summary>
        public static async Task<IEnumerable<IEnumerable<string>>> GetOperationTypes(int dataTypeId)
        {
            // Checked before the loop so the -1 case reuses the plain listing instead of repeating
            // it.
            if (dataTypeId == -1)
                return await GetOperationTypes();

            List<List<string>> result = new();
            Type enumType = typeof(TDS_QueryFilterItem.OperationType);

            foreach (int value in Enum.GetValues(enumType))
            {
                // Example: with dataTypeId 3, GreaterThan, GreaterThanEqual, LessThan and
                // LessThanEqual are skipped, and the other members are still added.
                if (dataTypeId == 3)
                {
                    if (value == (int)TDS_QueryFilterItem.OperationType.GreaterThan
                        || value == (int)TDS_QueryFilterItem.OperationType.GreaterThanEqual
                        || value == (int)TDS_QueryFilterItem.OperationType.LessThan
                        || value == (int)TDS_QueryFilterItem.OperationType.LessThanEqual)
                        continue;
                }
                // Example: with dataTypeId 4 the result holds exactly two pairs, one for Equals
                // and one for NotEquals.
                if (dataTypeId == 4)
                {
                    if (value != (int)TDS_QueryFilterItem.OperationType.Equals
                        && value != (int)TDS_QueryFilterItem.OperationType.NotEquals)
                        continue;
                }

                var childResult = new List<string>();
                childResult.Add(Enum.GetName(enumType, value));
                childResult.Add(value.ToString());
                result.Add(childResult);
            }

            return result;
        }

        /// <summary>
        /// Maps each OperationType number to a SQL comparison operator padded with spaces. Query
        /// item text and the filter HAVING clause both use it. A number with no entry makes the
        /// indexer throw KeyNotFoundException, so a new enum member needs an entry here.
        /// </summary>
        private static readonly Dictionary<int, string> OperationDict = new()
        {
            {(int) TDS_QueryFilterItem.OperationType.Equals, " = "},
            {(int) TDS_QueryFilterItem.OperationType.GreaterThan, " > "},
            {(int) TDS_QueryFilterItem.OperationType.GreaterThanEqual, " >= "},
            {(int) TDS_QueryFilterItem.OperationType.LessThan, " < "},
            {(int) TDS_QueryFilterItem.OperationType.LessThanEqual, " <= "},
            {(int) TDS_QueryFilterItem.OperationType.NotEquals, " != "},
        };

        /// <summary>
        /// Same name-then-number pairs as GetOperationTypes, taken from LogicType, and it likewise
        /// completes synchronously.
        /// </summary>
        public static async Task<IEnumerable<IEnumerable<string>>> GetLogics()
        {
            List<List<string>> result = new();
            Type enumType = typeof(TDS_QueryFilterItem.LogicType);

            foreach (int value in Enum.GetValues(enumType))
            {
                var childResult = new List<string>();
                childResult.Add(Enum.GetName(enumType, value));
                childResult.Add(value.ToString());
                result.Add(childResult);
            }

            return result;
        }

        /// <summary>
        /// Returns only queries whose RecycledOn is null. Groups and items are not loaded here;
        /// GetQuery fills those.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_Query>> GetQueryList()
        {
            List<NORLAVEX_Query> result = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (var query in await db.Queries.Where(p => p.RecycledOn == null).ToArrayAsync())
                    result.Add(new NORLAVEX_Query(query));
            }

            return result;
        }

        /// <summary>
        /// Loads one query and then its live group tree and items. Each helper opens its own
        /// context, so this makes three connections. An unmatched ID returns the default query with
        /// Groups and Items left unset. Recycled queries are still returned, because the lookup
        /// ignores RecycledOn.
        /// </summary>
        public static async Task<NORLAVEX_Query> GetQuery(int queryId)
        {
            var result = new NORLAVEX_Query();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var query = await db.Queries.Where(p => p.ID.Equals(queryId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new NORLAVEX_Query(query);
                    // GetQueryGroups flattens the tree depth-first, and GetQueryItems needs that
                    // list to know which groups to read items from, so groups must load first.
                    result.Groups = await GetQueryGroups(queryId);
                    // The sort runs across all groups together, not per group. For example, an
                    // item with Index 2 in group A and one with Index 1 in group B come out B
                    // first.
                    result.Items = (await GetQueryItems(result.Groups)).OrderBy(p => p.Index);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an unsaved template with the default ID and the requestor stamped as both creator
        /// and editor. Nothing is written to the database.
        /// </summary>
        public static NORLAVEX_Query GetNewQuery(int requestorId)
        {
            return new NORLAVEX_Query(new DBData.Primary.Model.Query()
            {
                Name = "New Query",
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            }
            );
        }
        /// <summary>
        /// Inserts or updates a query and then saves its whole group tree. When ID is positive, it
        /// updates the name, recycles stored groups and items the caller no longer sends, and
        /// saves. When ID is zero or negative, it inserts the query and logs the addition. Either
        /// way, every group in query.Groups is then saved recursively from the roots.
        /// </summary>
        public static async Task<NORLAVEX_Query> AddQuery(NORLAVEX_Query query, int requestorId)
        {
            // Audit stamps are set only for new queries, so an existing query keeps the creator it
            // already has.
            if (query.ID == 0)
            {
                query.CreatedOn = DatesAndTimes.Now;
                query.CreatedBy = requestorId;
                query.EditedOn = DatesAndTimes.Now;
                query.EditedBy = requestorId;
            }

            NORLAVEX_Query updatedQuery;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Only a positive ID selects the update path; zero or negative IDs are inserted as
                // new rows.
                if (query.ID > 0)
                {
                    //update
                    var dbQuery = await db.Queries.Where(p => p.ID.Equals(query.ID)).FirstOrDefaultAsync();
                    // The row is expected to exist for a positive ID, because its fields are
                    // assigned without a null check.
                    dbQuery.Name = query.Name;
                    dbQuery.EditedOn = DatesAndTimes.Now;
                    dbQuery.EditedBy = requestorId;

                    //recycle any query group fields and query items that existed prior to this but are not present in the new set
                    var queryGroups = await GetQueryGroups(query.ID);
                    // These are the IDs of the live groups stored now, read before any recycling,
                    // including nested groups.
                    int[] queryGroupIds = queryGroups.Select(p => p.ID).ToArray();
                    // Only positive IDs count as kept, because new groups from the caller carry ID
                    // 0.
                    int[] givenQueryGroupIds = query.Groups.Where(p => p.ID > 0).Select(p => p.ID).ToArray();
                    // Recycles stored groups missing from the caller's set. Example: stored groups
                    // 10, 11 and 12, with the caller sending 10, 12 and a new group with ID 0,
                    // recycles only group 11. The arrays are captured in the expression, so
                    // Contains becomes an IN list on the database side.
                    foreach (var queryGroup in await db.QueryGroupFields.Where(p => queryGroupIds.ToArray().Contains(p.ID) && givenQueryGroupIds.ToArray().Contains(p.ID) == false && p.RecycledOn == null).ToArrayAsync())
                    {
                        queryGroup.RecycledOn = DatesAndTimes.Now;
                        queryGroup.RecycledBy = requestorId;
                    }
                    // Items come from the groups as they were before this recycling, so items
                    // under a group just recycled are also recycled unless the caller resent their
                    // IDs.
                    var queryItems = await GetQueryItems(queryGroups);
                    int[] queryItemIds = queryItems.Select(p => p.ID).ToArray();
                    int[] givenQueryItemIds = query.Items.Where(p => p.ID > 0).Select(p => p.ID).ToArray();
                    foreach (var queryItem in await db.QueryItems.Where(p => queryItemIds.ToArray().Contains(p.ID) && givenQueryItemIds.ToArray().Contains(p.ID) == false && p.RecycledOn == null).ToArrayAsync())
                    {
                        queryItem.RecycledOn = DatesAndTimes.Now;
                        queryItem.RecycledBy = requestorId;
                    }

                    // One save commits the name change and every recycle stamp together.
                    await db.SaveChangesAsync();

                    // The result is rebuilt from the stored row, so it shows the saved name and
                    // edit stamps but carries no Groups or Items.
                    updatedQuery = new NORLAVEX_Query(dbQuery);
                }
                else
                {
                    //insert
                    db.Queries.Add(query.QueryData);
                    // The insert must be saved before the new key exists.
                    await db.SaveChangesAsync();
                    // RefreshIDs runs before query.ID is read for the log entry and as the parent
                    // of the root groups below, both of which need the new key.
                    query.RefreshIDs();

                    updatedQuery = query;

                    // Only the insert path writes this log entry; the update path above logs
                    // nothing.
                    await Log.AddLog(Log.Operation.Add, Log.DataType.Query, query.ID, query.ID.ToString(), query.ID.ToString(), "ID", null, query.ID.ToString(),
                        requestorId);
                }

                //ADD GROUPS RECURSIVELY
                foreach (var queryGroup in query.Groups.Where(p => p.ParentId == -1).ToList())
                {
                    // Root groups are those with ParentId -1. Each gets the query's ID as QueryID
                    // and no parent group. Kept groups still carry their positive IDs, so
                    // AddQueryGroupField updates them in place rather than adding duplicates. A
                    // group whose ParentId matches no group's Index is never reached and never
                    // saved.
                    await InsertQueryGroups(queryGroup, query.Groups, updatedQuery.ID, null, requestorId);
                }
            }

            // For the insert path this is the caller's own object; for the update path it is a
            // fresh wrapper without groups or items.
            return updatedQuery;
        }

        /// <summary>
        /// Changes only the name and edit stamps of an existing query; it does not touch groups or
        /// items. A zero ID is rejected with an exception before any database work.
        /// </summary>
        public static async Task<NORLAVEX_Query> UpdateQuery(NORLAVEX_Query query, int requestorId)
        {
            if (query.ID == 0)
                throw new Exception("A query cannot be updated, it must be inserted");

            LogChangeSet taskSet = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var dbQuery = await db.Queries.Where(p => p.ID.Equals(query.ID)).FirstOrDefaultAsync();
                // The name difference between the stored row and the caller's object is recorded
                // in taskSet, and that set is written to the log after the context closes.
                taskSet.LoggedChange(dbQuery, query, "Name");
                dbQuery.EditedOn = DatesAndTimes.Now;
                dbQuery.EditedBy = requestorId;
                await db.SaveChangesAsync();

                // The caller's object is replaced with a wrapper of the stored row, so the
                // returned query has no Groups or Items.
                query = new NORLAVEX_Query(dbQuery);
            }

            await Log.LogChangeSet(Log.Operation.Edit, Log.DataType.Query, query.ID, query.ID.ToString(), query.ID.ToString(), taskSet, requestorId);

            return query;
        }

        /// <summary>
        /// Wraps the single ID in an array so the batch method does the work and the logging.
        /// </summary>
        public static async Task RecycleQuery(int queryId, int requestorId)
        {
            await RecycleQueries(new int[] { queryId }, requestorId);
        }

        /// <summary>
        /// Soft-deletes queries together with groups and items reached through the join below,
        /// using one save and one multi-entry log. An empty ID list does nothing at all, not even
        /// logging. SetCommandTimeout takes seconds, so 600 allows ten minutes for large batches.
        /// </summary>
        public static async Task RecycleQueries(IEnumerable<int> queryIds, int requestorId)
        {
            List<NORLAVEX_Query> recycleQueries = new();

            if (queryIds.Any())
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    db.Database.SetCommandTimeout(600);

                    foreach (var query in await db.Queries.Where(p => queryIds.Contains(p.ID)).ToArrayAsync())
                    {
                        // The snapshot is taken before stamping, so the log receives each query as
                        // it was before being recycled.
                        recycleQueries.Add(new NORLAVEX_Query(query));

                        query.RecycledOn = DatesAndTimes.Now;
                        query.RecycledBy = requestorId;

                        // The join pairs each group reached through the query's QueryGroupFields
                        // navigation with every group whose QueryGroupID points at it. Only those
                        // matched groups, and the items under them, get the stamps in this loop.
                        foreach (var queryGroup in from p in query.QueryGroupFields join q in db.QueryGroupFields on p.ID equals q.QueryGroupID select q)
                        {
                            queryGroup.RecycledOn = DatesAndTimes.Now;
                            queryGroup.RecycledBy = requestorId;

                            // Items are reached through each matched group's QueryItems
                            // navigation, so they share the group's recycle time and requestor.
                            foreach (var queryItem in queryGroup.QueryItems)
                            {
                                queryItem.RecycledOn = DatesAndTimes.Now;
                                queryItem.RecycledBy = requestorId;
                            }
                        }
                    }
                    // All stamps for all queries are committed together, so a failure leaves none
                    // of them saved.
                    await db.SaveChangesAsync();
                }
                // Logging happens after the context is disposed and only when at least one ID was
                // given.
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Query, "ID", "ID", "ID", "ID", recycleQueries.ToArray(), requestorId);
            }
        }

        /// <summary>
        /// Single-ID wrapper over the batch restore.
        /// </summary>
        public static async Task RestoreQuery(int queryId, int requestorId)
        {
            await RestoreQueries(new int[] { queryId }, requestorId);
        }

        /// <summary>
        /// Clears the recycle stamps on queries and on the same joined groups and items that
        /// recycling stamps. Unlike RecycleQueries, it opens the context, saves and calls the log
        /// even when the ID list is empty.
        /// </summary>
        public static async Task RestoreQueries(IEnumerable<int> queryIds, int requestorId)
        {
            List<NORLAVEX_Query> queries = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);

                if (queryIds.Any())
                {
                    foreach (var query in await db.Queries.Where(p => queryIds.Contains(p.ID)).ToArrayAsync())
                    {
                        query.RecycledOn = null;
                        query.RecycledBy = null;

                        // Same join shape as RecycleQueries, so restoring reaches exactly the
                        // groups and items that recycling stamped.
                        foreach (var queryGroup in from p in query.QueryGroupFields join q in db.QueryGroupFields on p.ID equals q.QueryGroupID select q)
                        {
                            queryGroup.RecycledOn = null;
                            queryGroup.RecycledBy = null;

                            foreach (var queryItem in queryGroup.QueryItems)
                            {
                                queryItem.RecycledOn = null;
                                queryItem.RecycledBy = null;
                            }
                        }
                    }
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.Query, "ID", "ID", "ID", "ID", queries.ToArray(), requestorId);
        }

        public static async Task DeleteQuery(int queryId, int requestorId)
        {
            await DeleteQueries(new int[] { queryId }, requestorId);
        }

        /// <summary>
        /// Permanently removes queries, the groups whose QueryID equals a removed query, and the
        /// items of those groups, all in one save. Snapshots for the log are taken before removal.
        /// An empty ID list still saves and logs with an empty list.
        /// </summary>
        public static async Task DeleteQueries(IEnumerable<int> queryIds, int requestorId)
        {
            List<NORLAVEX_Query> queries = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);

                if (queryIds.Any())
                {
                    SelteRia.DBData.Primary.Model.Query[] temp =
                        await db.Queries.Where(p => queryIds.Contains(p.ID)).ToArrayAsync();
                    foreach (var query in temp)
                    {
                        queries.Add(new NORLAVEX_Query(query));
                    }

                    // The join runs against the in-memory snapshot list, matching groups by
                    // QueryID and then items by QueryGroupID. Items are staged first, then groups,
                    // then queries, so children precede their parents.
                    db.QueryItems.RemoveRange(from p in queries
                                              join g in db.QueryGroupFields on p.ID equals g.QueryID
                                              join q in db.QueryItems on g.ID equals q.QueryGroupID
                                              select q);
                    // Only groups whose QueryID equals a deleted query are selected; groups linked
                    // solely through QueryGroupID are not part of this join.
                    db.QueryGroupFields.RemoveRange(from p in queries
                                                    join q in db.QueryGroupFields on p.ID equals q.QueryID
                                                    select q);
                    db.Queries.RemoveRange(temp);
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Query, "ID", "ID", "ID", "ID", queries.ToArray(),
                requestorId);
        }

        /// <summary>
        /// Saves one group, its items and, recursively, its child groups. A root call passes
        /// queryId and a null parent; child calls pass a null queryId and the parent's saved ID, so
        /// only roots keep a QueryID. Children are matched by ParentId equal to this group's Index,
        /// which is a position in the caller's list, not a database key. Always returns true.
        /// </summary>
        private static async Task<bool> InsertQueryGroups(TDS_QueryGroupField queryGroup, IEnumerable<TDS_QueryGroupField> childGroups, int? queryId, int? queryGroupId, int requestorId)
        {
            var newQueryGroup = GetNewQueryGroup(queryId, requestorId);
            // Copying the caller's ID makes AddQueryGroupField update a kept group and insert a
            // new one whose ID is 0.
            newQueryGroup.ID = queryGroup.ID;
            newQueryGroup.QueryGroupID = queryGroupId;
            newQueryGroup.Logic = queryGroup.Logic;
            newQueryGroup.Start = queryGroup.Start;
            newQueryGroup.End = queryGroup.End;
            // For an insert this is the newly generated key; for an update it is the same ID.
            // Either way it becomes the parent link for the items and child groups below.
            int insertedGroupId = (await AddQueryGroupField(newQueryGroup, requestorId)).ID;

            //ADD ITEMS
            foreach (var queryItem in queryGroup.QueryItems)
            {
                // Starting from the template keeps the audit stamps, and copying the ID makes
                // AddQueryItem update existing items rather than insert copies. AddQueryItem
                // throws if QueryFieldID is not positive, which stops the rest of the tree from
                // being saved.
                var newQueryItem = GetNewQueryItem(requestorId);
                newQueryItem.ID = queryItem.ID;
                newQueryItem.QueryGroupID = insertedGroupId;
                newQueryItem.Index = queryItem.Index;
                newQueryItem.QueryFieldID = queryItem.QueryFieldID;
                newQueryItem.Operation = queryItem.Operation;
                newQueryItem.Value = queryItem.Value;
                await AddQueryItem(newQueryItem, requestorId);
            }

            //ADD CHILD GROUPS
            foreach (var childGroup in childGroups.Where(p => p.ParentId == queryGroup.Index).ToList())
            {
                // Example: group A with Index 1 and ParentId -1 is saved with QueryID set; group B
                // with Index 2 and ParentId 1 is then saved with QueryGroupID equal to A's saved
                // ID and a null QueryID.
                await InsertQueryGroups(childGroup, childGroups, null, insertedGroupId, requestorId);
            }

            return true;
        }

        #endregion query stuff

        #region query group stuff

        /// <summary>
        /// Returns the live groups of a query as a flat, depth-first list: each root group is
        /// followed at once by all its descendants, then the next root. All lookups share one
        /// context. Roots are matched by QueryID alone, without a check on QueryGroupID.
        /// </summary>
        public static async Task<IEnumerable<TDS_QueryGroupField>> GetQueryGroups(int queryId)
        {
            List<TDS_QueryGroupField> result = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (var queryGroup in await db.QueryGroupFields.Where(p => p.QueryID == queryId && p.RecycledOn == null).ToArrayAsync())
                {
                    result.Add(new TDS_QueryGroupField(queryGroup));
                    // The recursive helper appends straight into result, which is why descendants
                    // land right after their root.
                    await GetChildQueryGroups(result, db, queryGroup.ID);
                }

            }

            return result;
        }

        /// <summary>
        /// Appends live child groups of parentId to the shared list, recursing into each child
        /// before moving to its next sibling. A child must have a null QueryID to be found. The
        /// group links are expected to form a tree, because a cycle would recurse without end. The
        /// return value is the same list and callers ignore it.
        /// </summary>
        private static async Task<IEnumerable<TDS_QueryGroupField>> GetChildQueryGroups(List<TDS_QueryGroupField> result,
            TDSContext db, int parentId)
        {
            foreach (var queryGroup in await db.QueryGroupFields.Where(p => p.QueryGroupID == parentId && p.QueryID == null && p.RecycledOn == null).ToArrayAsync())
            {
                result.Add(new TDS_QueryGroupField(queryGroup));
                await GetChildQueryGroups(result, db, queryGroup.ID);
            }

            return result;
        }

        /// <summary>
        /// Never returns null; an unmatched ID gives the default group. Recycled groups are
        /// returned as well.
        /// </summary>
        public static async Task<TDS_QueryGroupField> GetQueryGroupField(int queryGroupFieldId)
        {
            var result = new TDS_QueryGroupField();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var query = await db.QueryGroupFields.Where(p => p.ID.Equals(queryGroupFieldId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new TDS_QueryGroupField(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Unsaved group template with AND logic. A null queryId is how child groups are built,
        /// since only roots carry a QueryID.
        /// </summary>
        public static TDS_QueryGroupField GetNewQueryGroup(int? queryId, int requestorId)
        {
            return new TDS_QueryGroupField(new DBData.Primary.Model.QueryGroupField()
            {
                QueryID = queryId,
                Logic = (int)TDS_QueryFilterItem.LogicType.AND,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            }
            );
        }

        /// <summary>
        /// Inserts a group whose ID is 0 or updates one whose ID is positive, then writes an Add
        /// log entry under the Query data type in both cases. The update path copies QueryID,
        /// QueryGroupID, Logic, Start and End, so it can also move a group to a new parent.
        /// </summary>
        public static async Task<TDS_QueryGroupField> AddQueryGroupField(TDS_QueryGroupField queryGroup, int requestorId)
        {
            if (queryGroup.ID == 0)
            {
                queryGroup.CreatedOn = DatesAndTimes.Now;
                queryGroup.CreatedBy = requestorId;
                queryGroup.EditedOn = DatesAndTimes.Now;
                queryGroup.EditedBy = requestorId;
            }

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                if (queryGroup.ID > 0)
                {
                    var dbQueryGroupField = await db.QueryGroupFields.Where(p => p.ID.Equals(queryGroup.ID)).FirstOrDefaultAsync();
                    dbQueryGroupField.QueryID = queryGroup.QueryID;
                    dbQueryGroupField.QueryGroupID = queryGroup.QueryGroupID;
                    // Logic is nullable on the wrapper, and .Value throws
                    // InvalidOperationException when it is null; GetNewQueryGroup always sets it
                    // to AND.
                    dbQueryGroupField.Logic = (int)queryGroup.Logic.Value;
                    dbQueryGroupField.Start = queryGroup.Start;
                    dbQueryGroupField.End = queryGroup.End;
                    dbQueryGroupField.EditedOn = DatesAndTimes.Now;
                    dbQueryGroupField.EditedBy = requestorId;
                    await db.SaveChangesAsync();

                    queryGroup = new TDS_QueryGroupField(dbQueryGroupField);
                }
                else
                {
                    db.QueryGroupFields.Add(queryGroup.QueryGroupData);
                    await db.SaveChangesAsync();
                    // RefreshIDs runs after the save, before queryGroup.ID is read for the log
                    // entry and returned to InsertQueryGroups, which needs the new key.
                    queryGroup.RefreshIDs();
                }
            }

            await Log.AddLog(Log.Operation.Add, Log.DataType.Query,
                queryGroup.ID, queryGroup.ID.ToString(), queryGroup.ID.ToString(),
                "ID", null, queryGroup.ID.ToString(), requestorId);

            return queryGroup;
        }

        /// <summary>
        /// Builds one new root group for queryId from a flat item list and attaches every item to
        /// it. The group is OR if any item has OR logic and AND otherwise; for example, items
        /// marked AND, OR and AND give an OR group. No log entry is written here.
        /// </summary>
        public static async Task<TDS_QueryGroupField> AddQueryGroupField(int queryId, IEnumerable<TDS_QueryItem> queryItems, int requestorId)
        {
            // This initial object is replaced by the template once the context is open.
            TDS_QueryGroupField queryGroup = new();
            TDS_QueryFilterItem.LogicType logic = TDS_QueryFilterItem.LogicType.AND;
            if (queryItems.Where(items => items.Logic == (int)TDS_QueryFilterItem.LogicType.OR).Any())
                logic = TDS_QueryFilterItem.LogicType.OR;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                queryGroup = GetNewQueryGroup(queryId, requestorId);
                queryGroup.Logic = logic;

                db.QueryGroupFields.Add(queryGroup.QueryGroupData);
                await db.SaveChangesAsync();
                queryGroup.RefreshIDs();
                // The generated key is read once and written into each item before it is saved.
                int insertedQueryGroupId = queryGroup.ID;
                foreach (var item in queryItems)
                {
                    item.QueryGroupID = insertedQueryGroupId;
                    // Each item is saved through its own context, so a validation failure partway
                    // through leaves the group and any earlier items already stored.
                    await AddQueryItem(item, requestorId);
                }
            }

            return queryGroup;
        }

        #endregion query group stuff

        #region query item stuff

        /// <summary>
        /// Runs one query per group and returns all their live items in one flat list, copying each
        /// group's logic onto its items. Example: groups 5 (OR) and 6 (AND) with two items each
        /// give four items, the first two marked OR.
        /// </summary>
        public static async Task<IEnumerable<TDS_QueryItem>> GetQueryItems(IEnumerable<TDS_QueryGroupField> queryGroups)
        {
            List<TDS_QueryItem> result = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (var queryGroup in queryGroups)
                {
                    foreach (var queryItem in await db.QueryItems.Where(p => p.QueryGroupID.Equals(queryGroup.ID) && p.RecycledOn == null).ToArrayAsync())
                    {
                        var item = new TDS_QueryItem(queryItem);
                        // Logic exists on the item only in memory, taken from its group, and the
                        // cast throws InvalidOperationException if the group's nullable Logic is
                        // unset.
                        item.Logic = (int)queryGroup.Logic;
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Never returns null; an unmatched ID gives the default item. Recycled items are included.
        /// </summary>
        public static async Task<TDS_QueryItem> GetQueryItem(int queryItemId)
        {
            var result = new TDS_QueryItem();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var query = await db.QueryItems.Where(p => p.ID.Equals(queryItemId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new TDS_QueryItem(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Template whose group and field IDs are 0, so AddQueryItem rejects it until both are set
        /// to positive values.
        /// </summary>
        public static TDS_QueryItem GetNewQueryItem(int requestorId)
        {
            return new TDS_QueryItem()
            {
                QueryGroupID = 0,
                QueryFieldID = 0,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            };
        }

        /// <summary>
        /// Inserts an item whose ID is 0 or updates one whose ID is positive, after checking its
        /// links; no log entry is written. The update path also moves the item to whatever group
        /// and field it now names.
        /// </summary>
        public static async Task<TDS_QueryItem> AddQueryItem(TDS_QueryItem queryItem, int requestorId)
        {
            // Items without a positive field ID and a positive group ID are rejected before any
            // database work.
            if (queryItem.QueryFieldID <= 0 || !(queryItem.QueryGroupID > 0))
                throw new Exception("An invalid query item cannot be added");

            if (queryItem.ID == 0)
            {
                queryItem.CreatedOn = DatesAndTimes.Now;
                queryItem.CreatedBy = requestorId;
                queryItem.EditedOn = DatesAndTimes.Now;
                queryItem.EditedBy = requestorId;
            }

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                if (queryItem.ID > 0)
                {
                    var dbQueryItem = await db.QueryItems.Where(p => p.ID.Equals(queryItem.ID)).FirstOrDefaultAsync();
                    dbQueryItem.QueryGroupID = queryItem.QueryGroupID;
                    dbQueryItem.QueryFieldID = queryItem.QueryFieldID;
                    // Operation is stored as its number, the same integer keys OperationDict uses
                    // when the item is turned into SQL text.
                    dbQueryItem.Operation = (int)queryItem.Operation;
                    dbQueryItem.Value = queryItem.Value;
                    dbQueryItem.Index = queryItem.Index;
                    dbQueryItem.EditedBy = requestorId;
                    dbQueryItem.EditedOn = DatesAndTimes.Now;
                    await db.SaveChangesAsync();
                }
                else
                {
                    db.QueryItems.Add(queryItem.QueryItemData);
                    await db.SaveChangesAsync();
                    // RefreshIDs runs after the save, so the returned item carries the generated
                    // key when the caller reads its ID.
                    queryItem.RefreshIDs();
                }
            }

            return queryItem;
        }

        /// <summary>
        /// Single-ID wrapper over the batch item recycle.
        /// </summary>
        public static async Task RecycleQueryItem(int queryItemId, int requestorId)
        {
            await RecycleQueryItems(new int[] { queryItemId }, requestorId);
        }

        /// <summary>
        /// Stamps only the listed items as recycled, leaving their groups untouched, in one save.
        /// An empty list does nothing, and no log entry is written.
        /// </summary>
        public static async Task RecycleQueryItems(IEnumerable<int> queryItemIds, int requestorId)
        {
            List<TDS_QueryItem> recycleFilterQueryItems = new();

            if (queryItemIds.Any())
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    db.Database.SetCommandTimeout(600);

                    List<int> queryGroupIds = new();

                    foreach (var queryItem in await db.QueryItems.Where(p => queryItemIds.Contains(p.ID)).ToArrayAsync())
                    {
                        recycleFilterQueryItems.Add(new TDS_QueryItem(queryItem));

                        queryItem.RecycledOn = DatesAndTimes.Now;
                        queryItem.RecycledBy = requestorId;
                    }

                    await db.SaveChangesAsync();
                }
            }
        }

        #endregion query item stuff

        #region query

        /// <summary>
        /// Builds a text expression for a query's root groups, meaning those matching QueryID with
        /// no parent, each wrapped in parentheses. From the second group on, that group's own
        /// Logic, rendered with ToString, goes between the groups. Example with roots X and Y: " (
        /// X ) " then " ( X )  &lt;Y's logic&gt;  ( Y ) ".
        /// </summary>
        private static async Task<string> PrepareQueryToRun(int queryId)
        {
            string result = string.Empty;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (var queryGroup in await db.QueryGroupFields.Where(p => p.QueryID.Equals(queryId) && p.QueryGroupID == null && p.RecycledOn == null).ToArrayAsync())
                {
                    // The empty check means no separator precedes the first group.
                    if (!string.IsNullOrEmpty(result))
                        result = result + " " + queryGroup.Logic.ToString() + " ";

                    result = result + " ( " + await PrepareSubQuery(queryGroup, db) + " ) ";
                }

                return result;
            }
        }

        /// <summary>
        /// Produces a group's expression: its live items joined by the group's LogicType name, then
        /// each live child group in parentheses, built recursively with the same context. Example:
        /// an AND group with items A and B and child C yields "A AND B AND ( C ) ".
        /// </summary>
        private static async Task<string> PrepareSubQuery(DBData.Primary.Model.QueryGroupField dbQueryGroup, TDSContext db)
        {
            StringBuilder sb = new();
            int counter = 0;

            foreach (var item in await db.QueryItems.Where(p => p.QueryGroupID.Equals(dbQueryGroup.ID) && p.RecycledOn == null).ToArrayAsync())
            {
                // The counter keeps the logic word off the front of the first item.
                if (counter > 0)
                    sb.Append(" ").Append(Enum.GetName(typeof(TDS_QueryFilterItem.LogicType), dbQueryGroup.Logic)).Append(" ");

                sb.Append(GetQueryItemString(item));

                counter++;
            }

            foreach (var childGroup in await db.QueryGroupFields.Where(p => p.QueryGroupID.Equals(dbQueryGroup.ID) && p.QueryID == null && p.RecycledOn == null).ToArrayAsync())
            {
                // Checking the builder length also covers a group with no items, so a lone child
                // group gets no leading logic word.
                if (sb.Length > 0)
                    sb.Append(" ").Append(Enum.GetName(typeof(TDS_QueryFilterItem.LogicType), dbQueryGroup.Logic));

                sb.Append(" ( ");
                sb.Append(await PrepareSubQuery(childGroup, db));
                sb.Append(" ) ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Renders one condition as the bracketed field number, the padded operator and the raw
        /// value. Example: field 7, Equals and value 5 give "[7]  =  5", with doubled spaces
        /// because the dictionary entries are already padded.
        /// </summary>
        private static string GetQueryItemString(DBData.Primary.Model.QueryItem item)
        {
            string field = string.Format("[{0}]", item.QueryFieldID);
            string operation = OperationDict[item.Operation];

            return field + " " + operation + " " + item.Value;
        }

        /// <summary>
        /// Builds the filter's SQL and runs it through SqlQueryRaw, which maps result columns onto
        /// TDS_QueryResult by name, returning every row as a list.
        /// </summary>
        private static async Task<IEnumerable<TDS_QueryResult>> RunQueryFilter(int queryFilterId, int schoolId)
        {
            string sqlQueryToRun = await GetSqlQueryToRun(queryFilterId);

            List<TDS_QueryResult> result = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                result.AddRange(await db.Database.SqlQueryRaw<TDS_QueryResult>(sqlQueryToRun).ToListAsync());
            }

            return result;
        }

        private static async Task<string> GetSqlQueryToRun(int queryFilterId)
        {
            StringBuilder sb = new();

            var queryFilterDetail = await GetQueryFilter(queryFilterId);
            var queryField = await GetQueryField(queryFilterDetail.QueryFieldID);
            string rawSqlFragment = queryField.SQLFragment;
            // The items are read again here from the database, in stored order, and that order
            // decides the clause order.
            var filterItems = await GetQueryFilterItems(queryFilterId);

            DateTime startDate = DateTime.MinValue;
            DateTime endDate = DateTime.MinValue;
            // A set LastXDays takes precedence over stored dates. Example: 7 gives a range from
            // seven days before now up to now. Without it, both StartDate and EndDate must hold
            // values, or .Value throws InvalidOperationException.
            if (queryFilterDetail.LastXDays != null)
            {
                startDate = DatesAndTimes.Now.AddDays(-1 * queryFilterDetail.LastXDays.Value);
                endDate = DatesAndTimes.Now;
            }
            else
            {
                startDate = queryFilterDetail.StartDate.Value;
                endDate = queryFilterDetail.EndDate.Value;
            }
            // Every occurrence of each marker is replaced, and the yyyy-MM-dd format drops the
            // time of day, so both ends are whole dates.
            string sqlFragment = rawSqlFragment.Replace("@StartDate", "'" + startDate.ToString("yyyy-MM-dd") + "'")
                        .Replace("@EndDate", "'" + endDate.ToString("yyyy-MM-dd") + "'");

            int counter = 0;
            sb.Append(" Having");

            foreach (var item in filterItems)
            {
                // The word placed before a comparison is that item's own Logic, so the first
                // item's Logic is never used. Example: items (GreaterThan, 3) and (OR, LessThan,
                // 10) give " Having COUNT(*)  >  3 OR  COUNT(*)  <  10".
                if (counter > 0)
                    sb.Append(" ").Append(Enum.GetName(typeof(TDS_QueryFilterItem.LogicType), item.Logic)).Append(" ");

                sb.Append(" COUNT(*) ");
                sb.Append(OperationDict[(int)item.Operation]);
                sb.Append(" ").Append(item.Value);

                counter++;
            }

            // Inserting at index 0 puts the fragment before " Having".
            sb.Insert(0, sqlFragment);

            return sb.ToString();
        }

        /// <summary>
        /// Loads an alert action, runs the query filter that action.QueryID names, and when at
        /// least one row returns, stores an email message from requestorId to the action's address.
        /// The subject is the filter's name and the body is the action's message with tags
        /// replaced. An empty result stores nothing.
        /// </summary>
        public static async Task ProcessAlertAction(int actionId, int schoolId, int clientSystemId, int requestorId)
        {
            //first get the action required
            var action = await TasksData.GetAlertAction(actionId, requestorId);
            //run the query now and get the result
            var result = await RunQueryFilter(action.QueryID, schoolId);

            //in case of record found, generate email with the replaced with token values
            if (result.Any())
            {
                // The filter is loaded again here just for its name.
                string emailSubject = (await GetQueryFilter(action.QueryID)).Name;
                // Only the first row's values fill the tags; any further rows are ignored.
                string emailBody = await ReplaceQueryFilterTags(action.Message, result.FirstOrDefault(), requestorId);
                string emailRecipient = action.Email;

                Message message = new Message()
                {
                    Sender = requestorId,
                    SchoolID = schoolId,
                    ClientSystemID = clientSystemId,
                    Title = emailSubject,
                    Content = emailBody,
                    Distribution = new List<Messaging.Types.DistributionType>() { Messaging.Types.DistributionType.Email },
                    Recipients = new List<MessageRecipient>()
                    {
                        new MessageRecipient() {RecipientType = Messaging.Types.RecipientType.User, CustomTarget = emailRecipient}
                    }
                };

                // The message is only stored here; this method does not send it.
                await message.Store();
            }
        }

        /// <summary>
        /// Numbered tag texts offered to users through GetQueryTags. ReplaceQueryFilterTags uses
        /// the literal texts, not this dictionary, so a new tag added here alone is listed but
        /// never replaced.
        /// </summary>
        private static readonly Dictionary<int, string> QueryTagsDict = new()
        {
            { 1 , "[Value]" },
            {2, "[Owner]" },
            {3, "[School]" }
        };

        /// <summary>
        /// Replaces every [Value], [Owner] and [School] in the body. [School] becomes the name of
        /// the school found by the row's SchoolID, fetched with the requestor's ID on each call. A
        /// null Owner makes string.Replace remove the [Owner] tags.
        /// </summary>
        private static async Task<string> ReplaceQueryFilterTags(string emailMessageBody, TDS_QueryResult queryResult, int requestorId)
        {
            emailMessageBody = emailMessageBody.Replace("[Value]", queryResult.Value.ToString()).
                Replace("[Owner]", queryResult.Owner).
                Replace("[School]", (await SchoolData.GetSchool(queryResult.SchoolID, requestorId)).Name);

            return emailMessageBody;
        }

        #endregion query

        #region query filter

        /// <summary>
        /// Returns only live filters; their items are not loaded.
        /// </summary>
        public static async Task<IEnumerable<NORLAVEX_QueryFilter>> GetQueryFilterList()
        {
            List<NORLAVEX_QueryFilter> result = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (var query in await db.QueryFilters.Where(p => p.RecycledOn == null).ToArrayAsync())
                    result.Add(new NORLAVEX_QueryFilter(query));
            }

            return result;
        }

        /// <summary>
        /// Loads a filter together with its live items. An unmatched ID gives the default filter
        /// with Items unset, and a recycled filter is still returned.
        /// </summary>
        public static async Task<NORLAVEX_QueryFilter> GetQueryFilter(int queryFilterId)
        {
            var result = new NORLAVEX_QueryFilter();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var query = await db.QueryFilters.Where(p => p.ID.Equals(queryFilterId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new NORLAVEX_QueryFilter(query);
                    result.Items = await GetQueryFilterItems(query.ID);
                }
            }

            return result;
        }

        /// <summary>
        /// Unsaved filter template with QueryFieldID 0, both dates at DateTime.MinValue and no
        /// LastXDays; nothing is written to the database.
        /// </summary>
        public static NORLAVEX_QueryFilter GetNewQueryFilter(int requestorId)
        {
            return new NORLAVEX_QueryFilter(new DBData.Primary.Model.QueryFilter()
            {
                Name = "New Query Filter",
                QueryFieldID = 0,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MinValue,
                LastXDays = null,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            }
            );
        }

        /// <summary>
        /// Returns [number, tag text] pairs from QueryTagsDict in dictionary order. The key comes
        /// first here, the reverse of the name-then-number order in the enum listings. It completes
        /// synchronously.
        /// </summary>
        public static async Task<IEnumerable<IEnumerable<string>>> GetQueryTags()
        {
            List<List<string>> result = new();
            Type enumType = typeof(TDS_QueryFilterItem.OperationType);

            foreach (var tag in QueryTagsDict)
            {
                var childResult = new List<string>();
                childResult.Add(tag.Key.ToString());
                childResult.Add(tag.Value);
                result.Add(childResult);
            }

            return result;
        }

        /// <summary>
        /// Inserts a filter whose ID is 0 or updates one whose ID is positive, in its own context.
        /// After that context closes, every item in query.Items is saved through
        /// AddQueryFilterItem, linked to the resulting filter ID. On update, stored live items
        /// whose IDs the caller no longer sends are recycled first; on insert, an Add log entry is
        /// written.
        /// </summary>
        public static async Task<NORLAVEX_QueryFilter> AddQueryFilter(NORLAVEX_QueryFilter query, int requestorId)
        {
            if (query.ID == 0)
            {
                query.CreatedOn = DatesAndTimes.Now;
                query.CreatedBy = requestorId;
                query.EditedOn = DatesAndTimes.Now;
                query.EditedBy = requestorId;
            }

            NORLAVEX_QueryFilter updatedQuery;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                if (query.ID > 0)
                {
                    //update
                    var dbQueryFilter = await db.QueryFilters.Where(p => p.ID.Equals(query.ID)).FirstOrDefaultAsync();
                    dbQueryFilter.Name = query.Name;
                    dbQueryFilter.QueryFieldID = query.QueryFieldID;
                    dbQueryFilter.StartDate = query.StartDate;
                    dbQueryFilter.EndDate = query.EndDate;
                    dbQueryFilter.LastXDays = query.LastXDays;
                    dbQueryFilter.EditedOn = DatesAndTimes.Now;
                    dbQueryFilter.EditedBy = requestorId;

                    //recycle any query items that existed prior to this but are not present in the new set
                    var queryFilterItems = await GetQueryFilterItems(dbQueryFilter.ID);
                    var queryItemIds = queryFilterItems.Select(p => p.ID);
                    // Only positive IDs count as kept, because new items carry ID 0.
                    int[] givenQueryItemIds = query.Items.Where(p => p.ID > 0).Select(p => p.ID).ToArray();
                    // This set is enumerated synchronously, without an async call. Example: stored
                    // items 4 and 5, with the caller sending 4 and a new item, recycles item 5.
                    foreach (var queryItem in db.QueryFilterItems.Where(p => queryItemIds.ToArray().Contains(p.ID) && givenQueryItemIds.ToArray().Contains(p.ID) == false && p.RecycledOn == null))
                    {
                        queryItem.RecycledOn = DatesAndTimes.Now;
                        queryItem.RecycledBy = requestorId;
                    }

                    await db.SaveChangesAsync();

                    // The result is built from the stored row, so it carries no Items from the
                    // caller.
                    updatedQuery = new NORLAVEX_QueryFilter(dbQueryFilter);
                }
                else
                {
                    //insert
                    db.QueryFilters.Add(query.QueryFilterData);
                    await db.SaveChangesAsync();
                    // RefreshIDs runs before query.ID is read for the log entry and for
                    // updatedQuery.ID, which the item loop below needs.
                    query.RefreshIDs();

                    updatedQuery = query;

                    await Log.AddLog(Log.Operation.Add, Log.DataType.Query, query.ID, query.ID.ToString(), query.ID.ToString(), "ID", null, query.ID.ToString(),
                        requestorId);
                }
            }

            // The items are saved only once the filter has a positive key to link them to.
            if (updatedQuery.ID > 0)
            {
                //ADD ITEMS
                foreach (var item in query.Items)
                {
                    var newQueryItem = GetNewQueryFilterItem(requestorId);
                    // Copying the ID makes existing items update in place and new ones insert;
                    // every item is re-pointed to this filter.
                    newQueryItem.ID = item.ID;
                    newQueryItem.QueryFilterID = updatedQuery.ID;
                    newQueryItem.Logic = item.Logic;
                    newQueryItem.Operation = item.Operation;
                    newQueryItem.Value = item.Value;
                    await AddQueryFilterItem(newQueryItem, requestorId);
                }
            }

            return updatedQuery;
        }

        public static async Task RecycleQueryFilter(int queryId, int requestorId)
        {
            await RecycleQueryFilters(new int[] { queryId }, requestorId);
        }

        /// <summary>
        /// Soft-deletes filters and, through the QueryFilterItems navigation, all their items, in
        /// one save, then logs snapshots taken before stamping. An empty ID list does nothing and
        /// writes no log entry.
        /// </summary>
        public static async Task RecycleQueryFilters(IEnumerable<int> queryIds, int requestorId)
        {
            List<NORLAVEX_QueryFilter> recycleQueries = new();

            if (queryIds.Any())
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    db.Database.SetCommandTimeout(600);

                    foreach (var query in await db.QueryFilters.Where(p => queryIds.Contains(p.ID)).ToArrayAsync())
                    {
                        recycleQueries.Add(new NORLAVEX_QueryFilter(query));

                        query.RecycledOn = DatesAndTimes.Now;
                        query.RecycledBy = requestorId;

                        foreach (var queryItem in query.QueryFilterItems)
                        {
                            queryItem.RecycledOn = DatesAndTimes.Now;
                            queryItem.RecycledBy = requestorId;
                        }
                    }
                    await db.SaveChangesAsync();
                }
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.Query, "ID", "ID", "ID", "ID", recycleQueries.ToArray(), requestorId);
            }
        }

        /// <summary>
        /// Single-ID wrapper over the batch filter restore.
        /// </summary>
        public static async Task RestoreQueryFilter(int queryId, int requestorId)
        {
            await RestoreQueryFielters(new int[] { queryId }, requestorId);
        }

        /// <summary>
        /// Clears the recycle stamps on the filters and all their navigated items. Unlike the
        /// recycle path, it always opens the context, saves and calls the log, even for an empty
        /// list.
        /// </summary>
        public static async Task RestoreQueryFielters(IEnumerable<int> queryIds, int requestorId)
        {
            List<NORLAVEX_QueryFilter> queries = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);

                if (queryIds.Any())
                {
                    foreach (var query in await db.QueryFilters.Where(p => queryIds.Contains(p.ID)).ToArrayAsync())
                    {
                        query.RecycledOn = null;
                        query.RecycledBy = null;

                        foreach (var queryItem in query.QueryFilterItems)
                        {
                            queryItem.RecycledOn = null;
                            queryItem.RecycledBy = null;
                        }
                    }
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Restore, Log.DataType.Query, "ID", "ID", "ID", "ID", queries.ToArray(), requestorId);
        }

        /// <summary>
        /// Single-ID wrapper over the batch filter delete.
        /// </summary>
        public static async Task DeleteQueryFilter(int queryId, int requestorId)
        {
            await DeleteQueryFilters(new int[] { queryId }, requestorId);
        }

        /// <summary>
        /// Permanently removes filters and their items in one save, staging the items first so
        /// children precede parents. Snapshots for the log are taken before removal.
        /// </summary>
        public static async Task DeleteQueryFilters(IEnumerable<int> queryIds, int requestorId)
        {
            List<NORLAVEX_QueryFilter> queries = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                db.Database.SetCommandTimeout(600);

                if (queryIds.Any())
                {
                    SelteRia.DBData.Primary.Model.QueryFilter[] temp =
                        await db.QueryFilters.Where(p => queryIds.Contains(p.ID)).ToArrayAsync();
                    foreach (var query in temp)
                    {
                        queries.Add(new NORLAVEX_QueryFilter(query));
                    }
                    // The join runs against the in-memory snapshot list and selects every item row
                    // whose QueryFilterID matches, recycled or not.
                    db.QueryFilterItems.RemoveRange(from p in queries
                                                    join q in db.QueryFilterItems on p.ID equals q.QueryFilterID
                                                    select q);
                    db.QueryFilters.RemoveRange(temp);
                }
                await db.SaveChangesAsync();
            }
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.Query, "ID", "ID", "ID", "ID", queries.ToArray(),
                requestorId);
        }

        #endregion query filter

        #region query filter item stuff

        /// <summary>
        /// Returns a filter's live items in stored order. GetSqlQueryToRun uses that order for the
        /// HAVING clause and GetQueryFilter uses it to fill Items.
        /// </summary>
        public static async Task<IEnumerable<TDS_QueryFilterItem>> GetQueryFilterItems(int queryFilterID)
        {
            List<TDS_QueryFilterItem> result = new();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                foreach (var item in await db.QueryFilterItems.Where(p => p.QueryFilterID.Equals(queryFilterID) && p.RecycledOn == null).ToArrayAsync())
                {
                    result.Add(new TDS_QueryFilterItem(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Never returns null; an unmatched ID gives the default item. Recycled items are included.
        /// </summary>
        public static async Task<TDS_QueryFilterItem> GetQueryFilterItem(int queryFilterItemId)
        {
            var result = new TDS_QueryFilterItem();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                var query = await db.QueryFilterItems.Where(p => p.ID.Equals(queryFilterItemId)).FirstOrDefaultAsync();
                if (query != null)
                {
                    result = new TDS_QueryFilterItem(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Template with AND logic, Equals and an empty Value. Its QueryFilterID is 0, so
        /// AddQueryFilterItem rejects it until a filter is assigned.
        /// </summary>
        public static TDS_QueryFilterItem GetNewQueryFilterItem(int requestorId)
        {
            return new TDS_QueryFilterItem()
            {
                QueryFilterID = 0,
                Logic = TDS_QueryFilterItem.LogicType.AND,
                Operation = TDS_QueryFilterItem.OperationType.Equals,
                Value = string.Empty,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = requestorId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = requestorId,
                RecycledOn = null,
                RecycledBy = null
            };
        }

        /// <summary>
        /// Rejects items without a positive filter ID, then inserts when ID is 0 or updates when it
        /// is positive. No log entry is written.
        /// </summary>
        public static async Task<TDS_QueryFilterItem> AddQueryFilterItem(TDS_QueryFilterItem item, int requestorId)
        {
            if (!(item.QueryFilterID > 0))
                throw new Exception("An invalid query item cannot be added");

            if (item.ID == 0)
            {
                item.CreatedOn = DatesAndTimes.Now;
                item.CreatedBy = requestorId;
                item.EditedOn = DatesAndTimes.Now;
                item.EditedBy = requestorId;
            }

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                if (item.ID > 0)
                {
                    var dbQueryFilterItem = await db.QueryFilterItems.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();
                    dbQueryFilterItem.QueryFilterID = item.QueryFilterID;
                    // Logic and Operation are stored as bytes, while OperationDict is keyed by the
                    // same numbers read back as ints.
                    dbQueryFilterItem.Logic = (byte)item.Logic;
                    dbQueryFilterItem.Operation = (byte)item.Operation;
                    dbQueryFilterItem.Value = item.Value;
                    dbQueryFilterItem.EditedBy = requestorId;
                    dbQueryFilterItem.EditedOn = DatesAndTimes.Now;
                    await db.SaveChangesAsync();
                }
                else
                {
                    db.QueryFilterItems.Add(item.QueryFilterItemData);
                    await db.SaveChangesAsync();
                    // RefreshIDs runs after the save, so the returned item carries the generated
                    // key when the caller reads its ID.
                    item.RefreshIDs();
                }
            }

            return item;
        }

        /// <summary>
        /// Single-ID wrapper over the batch filter-item recycle.
        /// </summary>
        public static async Task RecycleQueryFilterItem(int queryFilterItemId, int requestorId)
        {
            await RecycleQueryFilterItems(new int[] { queryFilterItemId }, requestorId);
        }

        /// <summary>
        /// Stamps only the listed filter items as recycled, in one save, without touching the
        /// filter. An empty list does nothing, and no log entry is written.
        /// </summary>
        public static async Task RecycleQueryFilterItems(IEnumerable<int> queryFilterItemIds, int requestorId)
        {
            List<TDS_QueryFilterItem> recycleFilterQueryItems = new();

            if (queryFilterItemIds.Any())
            {
                using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
                {
                    db.Database.SetCommandTimeout(600);

                    List<int> queryGroupIds = new();

                    foreach (var queryItem in await db.QueryFilterItems.Where(p => queryFilterItemIds.Contains(p.ID)).ToArrayAsync())
                    {
                        recycleFilterQueryItems.Add(new TDS_QueryFilterItem(queryItem));

                        queryItem.RecycledOn = DatesAndTimes.Now;
                        queryItem.RecycledBy = requestorId;
                    }

                    await db.SaveChangesAsync();
                }
            }
        }

        #endregion query filter item stuff
    }
}
