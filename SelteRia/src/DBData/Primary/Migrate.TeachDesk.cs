/*
 * Copies one school's timetable data from the primary database into the database named by dbName,
 * in three phases run one after another: file batches with the rows that hang off each file, then
 * composites, then course changes. Each phase first counts the school's source rows to get a batch
 * count, then pages through them by a stable key. Every batch opens fresh source and destination
 * contexts and a destination transaction. A failed batch is rolled back and rethrown, which stops
 * the migration while batches already committed stay in the destination.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary
{
    public partial class Migrate
    {
        public static async Task MigrateTeachDesk(string dbName, int schoolId, IEnumerable<int> userIds)
        {
            // Holds the IDs of the current batch of files and is reassigned on every batch; the
            // child-table queries below read it to pick their rows.
            int[]? coursesIds = null;
            var batchSize = _fileMigrateBatchSize;
            double batches = 0;
            using (var dbContext = new TDSContext(primaryDatabase, false, updateUser: true))
            {
                var filesCount = await dbContext.CM_Files.CountAsync(a => a.SchoolID == schoolId);
                // Rounds up so a partial last batch is still copied, for example 2,500 files with
                // a batch size of 1,000 gives 2.5, rounded to 3 batches; zero files gives 0 and
                // the loop is skipped.
                batches = Math.Ceiling((double)filesCount / (double)batchSize);
            }

            for (int i = 0; i < batches; i++)
            {
                // Pauses between file batches but not before the first one.
                if (i > 0)
                    Thread.Sleep(_forLoopPause);
                using (var dbContext = new TDSContext(primaryDatabase, false, updateUser: true))
                {
                    using (var destContext = new TDSContext(dbName, true, false))
                    {
                        // Only the destination writes are in the transaction; the source context
                        // just reads.
                        using var transaction = destContext.Database.BeginTransaction();
                        try
                        {
                            // Ordering by ID keeps Skip/Take paging stable across the separate
                            // contexts, so batch i covers rows batchSize*i up to
                            // batchSize*(i+1)-1, for example rows 2,000 to 2,999 when i is 2 and
                            // the size is 1,000.
                            var file = await CopyData(userIds, dbContext.CM_Files
                                .Where(a => a.SchoolID == schoolId)
                                .OrderBy(a => a.ID)
                                .Skip(batchSize * i)
                                .Take(batchSize), destContext, "CM_Files", nameof(CM_File), false, "dbo");
                            // The returned rows give the file IDs, and every child query in this
                            // batch is limited to them, so children are copied in the same
                            // transaction as their file and after it.
                            coursesIds = file.Select(a => a.ID).ToArray();
                            await CopyData(userIds, dbContext.CM_FileWPFiles
                                .Where(a => coursesIds.Contains((int)a.CM_FileID)), destContext, "CM_FileWPFiles", null, false, "dbo");
                            await CopyData(userIds, dbContext.CM_Days
                                .Where(a => coursesIds.Contains((int)a.CM_FileID)), destContext, "CM_Days", nameof(CM_Day), false, "dbo");
                            await CopyData(userIds, dbContext.CM_Periods
                                .Where(a => coursesIds.Contains((int)a.CM_FileID)), destContext, "CM_Periods", nameof(CM_Period), false, "dbo");
                            await CopyData(userIds, dbContext.CM_Rooms
                                .Where(a => coursesIds.Contains((int)a.CM_FileID)), destContext, "CM_Rooms", nameof(CM_Room), false, "dbo");
                            await CopyData(userIds, dbContext.CM_Teachers
                                .Where(a => coursesIds.Contains((int)a.CM_FileID)), destContext, "CM_Teachers", nameof(CM_Teacher), false, "dbo");
                            await CopyData(userIds, dbContext.CM_Classes
                                .Where(a => coursesIds.Contains((int)a.CM_FileID)), destContext, "CM_Classes", nameof(CM_Class), false, "dbo");
                            // Class students carry no file ID of their own, so they are joined to
                            // their class to filter by the class's file.
                            await CopyData(userIds, dbContext.CM_ClassStudents
                                .Join(dbContext.CM_Classes, a => a.CM_ClassID, b => b.ID, (a, b) => new { a, b })
                                .Where(a => coursesIds.Contains((int)a.b.CM_FileID))
                                .Select(a => a.a), destContext, "CM_ClassStudents", null, false, "dbo");
                            await CopyData(userIds, dbContext.CM_Lessons
                                .Where(a => coursesIds.Contains((int)a.CM_FileID)), destContext, "CM_Lessons", nameof(CM_Lesson), false, "dbo");
                            // Committing per batch makes each batch durable on its own rather than
                            // the whole migration being atomic.
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            // Undoes only this batch, then rethrows so no later batch or phase
                            // runs.
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            // Runs on success and failure alike, before the contexts are disposed.
                            await destContext.Database.CloseConnectionAsync();
                        }
                    }
                }
            }
            // The remaining two phases use this fixed size instead of the configured file batch
            // size, and they do not pause between batches.
            batchSize = 100000;
            using (var dbContext = new TDSContext(primaryDatabase, false, updateUser: true))
            {
                // Counts composite rows despite the variable name; the count only sizes the batch
                // loop below.
                var filesCount = await dbContext.CM_Composites.CountAsync(a => a.SchoolID == schoolId);
                batches = Math.Ceiling((double)filesCount / (double)batchSize);
            }
            for (int i = 0; i < batches; i++)
            {
                using (var dbContext = new TDSContext(primaryDatabase, false, updateUser: true))
                {
                    using (var destContext = new TDSContext(dbName, true, false))
                    {
                        using var transaction = destContext.Database.BeginTransaction();
                        try
                        {
                            // Composites are paged by CompositeId and copied without any dependent
                            // tables.
                            await CopyData(userIds, dbContext.CM_Composites
                                .Where(a => a.SchoolID == schoolId)
                                .OrderBy(a => a.CompositeId)
                                .Skip(batchSize * i)
                                .Take(batchSize), destContext, "CM_Composites", null, false, "dbo");
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await destContext.Database.CloseConnectionAsync();
                        }
                    }
                }
            }
            // Reuses the 100,000 batch size set for composites.
            using (var dbContext = new TDSContext(primaryDatabase, false, updateUser: true))
            {
                var filesCount = await dbContext.CM_CourseChanges.CountAsync(a => a.SchoolID == schoolId);
                batches = Math.Ceiling((double)filesCount / (double)batchSize);
            }
            for (int i = 0; i < batches; i++)
            {
                using (var dbContext = new TDSContext(primaryDatabase, false, updateUser: true))
                {
                    using (var destContext = new TDSContext(dbName, true, false))
                    {
                        using var transaction = destContext.Database.BeginTransaction();
                        try
                        {
                            // Course changes are paged by Id, with the same commit, rollback and
                            // rethrow handling as the earlier phases.
                            await CopyData(userIds, dbContext.CM_CourseChanges
                                .Where(a => a.SchoolID == schoolId)
                                .OrderBy(a => a.Id)
                                .Skip(batchSize * i)
                                .Take(batchSize), destContext, "CM_CourseChanges", null, false, "dbo");
                            await transaction.CommitAsync();
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            throw;
                        }
                        finally
                        {
                            await destContext.Database.CloseConnectionAsync();
                        }
                    }
                }
            }
        }
    }
}
