/*
 * Copies one school's rows from the primary database into the separate database named by dbName,
 * and keeps migration status rows in the authentication database. MigrateSystemLogs and
 * MigrateTasks first count the school's rows, then walk them in pages. Each page gets fresh source
 * and target contexts, its own target transaction, and a one-minute pause before every page after
 * the first. Rows move through the CopyData pair: the query overload loads them, and the data
 * overload remaps user ids, clears user navigation properties and inserts, optionally keeping
 * source identity values. NewSchoolCreateComplete and AnyPreviousMigrateFailure only write or read
 * DatabaseMigration rows.
 */
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using static SelteRia.DBData.Authentication.Model.DatabaseMigration;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        private static readonly int _fileMigrateBatchSize = 10;
        private static readonly int _forLoopPause = 60000; // 60K ms === 1 minute
        /// <summary>
        /// Written as the Stage of the finished migration record that NewSchoolCreateComplete
        /// creates.
        /// </summary>
        private static readonly int _lastMigrationStage = 17;

        /// <summary>
        /// Records a migration for the school that is already finished: Stage is the last stage,
        /// and Completed and NotBefore are both the current UTC time. It returns true once the row
        /// is saved, and save errors propagate to the caller.
        /// </summary>
        public static async Task<bool> NewSchoolCreateComplete(int schoolId = 0)
        {
            var result = false;

            // Ids of 0 or 1, including the default, skip the database entirely and return false.
            if (schoolId > 1)
            {
                using (var ctx = await AuthContext.GetContext())
                {
                    await ctx.DatabaseMigrations.AddAsync(new DatabaseMigration
                    {
                        SchoolID = schoolId,
                        Type = MigrationType.Seperate,
                        Stage = _lastMigrationStage,
                        IncludeLogs = false,
                        NotBefore = DateTime.UtcNow,
                        Completed = DateTime.UtcNow,
                        Complete = true
                    });
                    await ctx.SaveChangesAsync();

                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// A failed run is a row for the school that has a Completed time but is neither Complete
        /// nor Cancelled. Rows that are still running (no Completed time) and rows that were
        /// cancelled do not count.
        /// </summary>
        public static async Task<bool> AnyPreviousMigrateFailure(int schoolId = 0)
        {
            var result = false;

            if (schoolId > 1)
            {
                using (var ctx = await AuthContext.GetContext())
                {
                    result = await ctx.DatabaseMigrations
                        .AnyAsync(a => a.SchoolID == schoolId && a.Completed.HasValue && !a.Complete && !a.Cancelled);
                }
            }

            return result;
        }
        /// <summary>
        /// Uses reflection so one method serves every entity type; properties the type lacks come
        /// back null and are skipped. Any user-id property whose value is not in userIds is set to
        /// 1. For example, CreatedBy 42 with userIds {1, 5} becomes 1. With an empty userIds, every
        /// such property present becomes 1.
        /// </summary>
        private static void CleansUserIds<T>(IEnumerable<T> data, IEnumerable<int> userIds)
        {
            // first cleanse the userIds
            var type = typeof(T);
            var propCreatedBy = type.GetProperty("CreatedBy");
            var propEditedBy = type.GetProperty("EditedBy");
            var propRecycledBy = type.GetProperty("RecycledBy");
            var propPublishedBy = type.GetProperty("PublishedBy");
            var propChangeBy = type.GetProperty("ChangeBy");
            var propInverseCreatedByNavigation = type.GetProperty("InverseCreatedByNavigation");
            var propInverseEditedByNavigation = type.GetProperty("InverseEditedByNavigation");
            var propInverseRecycledByNavigation = type.GetProperty("InverseRecycledByNavigation");
            var propCreatedByNavigation = type.GetProperty("CreatedByNavigation");
            var propEditedByNavigation = type.GetProperty("EditedByNavigation");
            var propRecycledByNavigation = type.GetProperty("RecycledByNavigation");
            var propActionUser = type.GetProperty("ActionUser");

            foreach (var item in data)
            {
                if (propCreatedBy != null && !userIds.Contains((int)propCreatedBy.GetValue(item)))
                    propCreatedBy.SetValue(item, 1);
                if (propEditedBy != null && !userIds.Contains((int)propEditedBy.GetValue(item)))
                    propEditedBy.SetValue(item, 1);
                // RecycledBy is nullable, so a null value is left alone and only a set value
                // outside userIds is replaced.
                if (propRecycledBy != null && ((int?)propRecycledBy.GetValue(item)).HasValue && !userIds.Contains((int)propRecycledBy.GetValue(item)))
                    propRecycledBy.SetValue(item, 1);
                if (propPublishedBy != null && !userIds.Contains((int)propPublishedBy.GetValue(item)))
                    propPublishedBy.SetValue(item, 1);
                if (propChangeBy != null && !userIds.Contains((int)propChangeBy.GetValue(item)))
                    propChangeBy.SetValue(item, 1);
                // Navigation properties are cleared so that adding the row to the context does not
                // also pull linked user objects into the insert.
                if (propInverseCreatedByNavigation != null && propInverseCreatedByNavigation.GetValue(item) != null)
                    propInverseCreatedByNavigation.SetValue(item, null);
                if (propInverseEditedByNavigation != null && propInverseEditedByNavigation.GetValue(item) != null)
                    propInverseEditedByNavigation.SetValue(item, null);
                if (propInverseRecycledByNavigation != null && propInverseRecycledByNavigation.GetValue(item) != null)
                    propInverseRecycledByNavigation.SetValue(item, null);
                if (propCreatedByNavigation != null && propCreatedByNavigation.GetValue(item) != null)
                    propCreatedByNavigation.SetValue(item, null);
                if (propEditedByNavigation != null && propEditedByNavigation.GetValue(item) != null)
                    propEditedByNavigation.SetValue(item, null);
                if (propRecycledByNavigation != null && propRecycledByNavigation.GetValue(item) != null)
                    propRecycledByNavigation.SetValue(item, null);
                if (propActionUser != null && !userIds.Contains((int)propActionUser.GetValue(item)))
                    propActionUser.SetValue(item, 1);
            }
        }

        /// <summary>
        /// Loads the query fully, then hands the array to the data overload. The loaded array is
        /// returned so callers can use the copied rows, as MigrateTasks does with task IDs.
        /// </summary>
        private static async Task<IEnumerable<T>> CopyData<T>(IEnumerable<int> userIds, IQueryable<T> query, TDSContext target, string name, string identity = null, bool useBulk = false, string dbSchema = "dbo") where T : class
        {
            IEnumerable<T> data;

            try
            {

                data = await query.ToArrayAsync();

                await CopyData<T>(userIds, data, target, name, identity, useBulk, dbSchema);
            }
            catch (Exception e)
            {
                var innerEx = e;

                // Walks to the innermost exception, because database errors usually carry the
                // useful message at the bottom of the chain.
                while (innerEx.InnerException != null)
                {
                    innerEx = innerEx.InnerException;
                }

                // The new message names the target set, the SQL of the source query and the
                // innermost message, and the original exception is kept as the inner exception.
                throw new Exception($"CopyData error - name: {name}. query: {query.ToQueryString()}. message: {innerEx.Message}", e);
            }

            return data;
        }


        /// <summary>
        /// name must match a DbSet property on TDSContext. When identity is given, IDENTITY_INSERT
        /// is switched on for that table so the source's key values are inserted unchanged.
        /// </summary>
        private static async Task<IEnumerable<T>> CopyData<T>(IEnumerable<int> userIds, IEnumerable<T> data, TDSContext target, string name, string identity = null, bool useBulk = false, string dbSchema = "dbo") where T : class
        {
            // now save out the data
            if (identity != null)
                await target.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT [{dbSchema}].[{identity}] ON");

            // Looked up before any rows are touched, so an unknown name throws without altering
            // the data.
            var targetProperty = target.GetType().GetProperty(name);

            if (targetProperty == null)
                throw new Exception("Could not find transfer target");

            // Runs before either insert path, so both bulk and tracked inserts see remapped ids
            // and cleared navigations.
            CleansUserIds(data, userIds);

            if (useBulk)
            {
                await target.BulkInsertAsync(data);
            }
            else
            {
                // The non-bulk path goes through the change tracker and a normal SaveChangesAsync
                // on the target context.
                await ((DbSet<T>)targetProperty.GetValue(target)).AddRangeAsync(data);

                await target.SaveChangesAsync();
            }

            // Turned off again because SQL Server allows IDENTITY_INSERT on only one table per
            // session. MigrateTasks switches it on for several tables in turn on one connection.
            if (identity != null)
                await target.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT [{dbSchema}].[{identity}] OFF");

            return data;
        }

        /// <summary>
        /// Inserts the school row into the target only if no row with the same ID exists there, so
        /// repeated runs do not duplicate it. The empty id list remaps any user-id properties the
        /// School type has to 1.
        /// </summary>
        private static async Task MigrateSchool(string dbName, Model.School school)
        {
            using (var ctx = new TDSContext(dbName, false, false))
            {
                var existingSchool = await ctx.Schools.FirstOrDefaultAsync(a => a.ID == school.ID);

                if (existingSchool == null)
                    await CopyData(Array.Empty<int>(), new[] { school }, ctx, nameof(ctx.Schools));
            }
        }

        /// <summary>
        /// Copies a school's system logs in pages of 100,000, committing each page separately. A
        /// failure on a later page leaves earlier pages already committed in the target.
        /// </summary>
        private static async Task MigrateSystemLogs(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId, ILogger logger)
        {
            int pageSize = 100000;
            double totalPages = 0;
            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
            {
                // The count query gets 300 seconds. The page copies below get 1800 seconds (30
                // minutes).
                ctx1.Database.SetCommandTimeout(300);
                int? dbTimeout_ctx1 = ctx1.Database.GetCommandTimeout();
                if (logger != null) logger.LogInformation($"MigrateSystemLogs - get totalPages for school {schoolId}. dbTimeout_1:{dbTimeout_ctx1}.");

                // Worked example: 250,000 logs give 2.5, rounded up to 3 pages (0, 1, 2), with
                // 50,000 rows on the last one. Zero logs give 0 pages, so the loop never runs.
                totalPages = Math.Ceiling(await ctx1.SystemLogs.Where(a => a.SchoolID == schoolId).CountAsync() / (double)pageSize);
            }

            int page = 0;
            while (page < totalPages)
            {
                // Blocks the thread for one minute between pages; no pause happens before the
                // first page.
                if (page > 0) Thread.Sleep(_forLoopPause);

                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    using (var ctx2 = new TDSContext(dbName, true, false))
                    {
                        // The transaction is on the target context only; the source context is
                        // just read.
                        using (var transaction = ctx2.Database.BeginTransaction())
                        {
                            ctx1.Database.SetCommandTimeout(1800);
                            ctx2.Database.SetCommandTimeout(1800);
                            int? dbTimeout_ctx1 = ctx1.Database.GetCommandTimeout();
                            int? dbTimeout_ctx2 = ctx2.Database.GetCommandTimeout();

                            if (logger != null) logger.LogInformation($"MigrateSystemLogs - page {page + 1}/{totalPages} for school {schoolId}. dbTimeout_1:{dbTimeout_ctx1}. dbTimeout_2:{dbTimeout_ctx2}");
                            try
                            {
                                // Page n covers rows pageSize*n up to pageSize*(n+1) of this
                                // filtered query.
                                var systemLogs = ctx1.SystemLogs.Where(a => a.SchoolID == schoolId).Skip(pageSize * page).Take(pageSize);
                                
                                // systemLogs
                                await CopyData(userIds, systemLogs, ctx2, nameof(ctx2.SystemLogs), useBulk: true);

                                await transaction.CommitAsync();
                            }
                            catch (Exception)
                            {
                                // Undoes only the current page before the error is rethrown.
                                await transaction.RollbackAsync();
                                throw;
                            }
                            finally
                            {
                                await ctx2.Database.CloseConnectionAsync();
                            }
                        }
                    }
                }

                page++;
            }
        }
        
        /// <summary>
        /// Copies tasks in pages of 100. Each task page and all of its child rows share one target
        /// transaction, so they are committed or rolled back together.
        /// </summary>
        private static async Task MigrateTasks(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            int pageSize = 100;
            double totalPages = 0;
            using (var ctx1 = new TDSContext(primaryDatabase, false, true))
            {
                totalPages = Math.Ceiling(await ctx1.Tasks_Tasks.Where(a => a.SchoolID == schoolId).CountAsync() / (double)pageSize);
            }

            int page = 0;
            while (page < totalPages)
            {
                // Same one-minute pause between pages as the system log copy.
                if (page > 0) Thread.Sleep(_forLoopPause);

                using (var ctx1 = new TDSContext(primaryDatabase, false, true))
                {
                    using (var ctx2 = new TDSContext(dbName, true, false))
                    {
                        using (var transaction = ctx2.Database.BeginTransaction())
                        {
                            try
                            {
                                // tasks_Task
                                var tasks = await CopyData(userIds, ctx1.Tasks_Tasks.Where(a => a.SchoolID == schoolId).Skip(pageSize * page).Take(pageSize), ctx2, nameof(ctx2.Tasks_Tasks), nameof(Tasks_Task));

                                // Taken from the rows just copied, so the child queries below
                                // fetch only rows that belong to this page's tasks.
                                var taskIds = tasks.Select(a => a.ID).ToArray();

                                // tasks_AlertAction
                                await CopyData(userIds, ctx1.Tasks_AlertActions.Where(a => taskIds.Contains(a.TaskID)), ctx2, nameof(ctx2.Tasks_AlertActions), nameof(Tasks_AlertAction));

                                // tasks_EmailAction
                                await CopyData(userIds, ctx1.Tasks_EmailActions.Where(a => taskIds.Contains(a.TaskID)), ctx2, nameof(ctx2.Tasks_EmailActions), nameof(Tasks_EmailAction));

                                // tasks_Execution
                                await CopyData(userIds, ctx1.Tasks_Executions.Where(a => taskIds.Contains(a.TaskID)), ctx2, nameof(ctx2.Tasks_Executions), nameof(Tasks_Execution));

                                // tasks_Occurrence
                                await CopyData(userIds, ctx1.Tasks_Occurrences.Where(a => taskIds.Contains(a.TaskID)), ctx2, nameof(ctx2.Tasks_Occurrences), nameof(Tasks_Occurrence));

                                // tasks_PublishAction
                                await CopyData(userIds, ctx1.Tasks_PublishActions.Where(a => taskIds.Contains(a.TaskID)), ctx2, nameof(ctx2.Tasks_PublishActions), nameof(Tasks_PublishAction));

                                // tasks_ReportAction
                                await CopyData(userIds, ctx1.Tasks_ReportActions.Where(a => taskIds.Contains(a.TaskID)), ctx2, nameof(ctx2.Tasks_ReportActions), nameof(Tasks_ReportAction));

                                // tasks_StatusAction
                                await CopyData(userIds, ctx1.Tasks_StatusActions.Where(a => taskIds.Contains(a.TaskID)), ctx2, nameof(ctx2.Tasks_StatusActions), nameof(Tasks_StatusAction));

                                // Commits only after the task page and all seven child tables have
                                // been inserted.
                                await transaction.CommitAsync();
                            }
                            catch (Exception)
                            {
                                // Rolls back the whole page, tasks and children alike, then
                                // rethrows so the caller stops the migration.
                                await transaction.RollbackAsync();
                                throw;
                            }
                            finally
                            {
                                await ctx2.Database.CloseConnectionAsync();
                            }
                        }
                    }
                }

                page++;
            }
        }

        private static Task FinalizeAuthDatabase(IEnumerable<int> userIds, string dbName, string primaryDatabase, int schoolId)
        {
            return Task.CompletedTask;
        }
    }
}
