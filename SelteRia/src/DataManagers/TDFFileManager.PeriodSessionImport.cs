using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using YearLevel = SelteRia.Model.IOMapping.YearLevel;

namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        /// <summary>
        /// Matches each imported period to a stored period of this file by Key, updates or creates
        /// it, and returns all of them. Nothing is saved here; new periods are only added to the
        /// context.
        /// </summary>
        private IEnumerable<TT_Period> Import_CreatePeriods(TT_File file, IEnumerable<Period> importData, IEnumerable<TT_Day> importData2, TDSContext db)
        {
            // STEP 8: Create the Periods
            // STEP 8.1: Get the list of Periods
            var list = db.TT_Periods.Where(a => a.TT_FileID == file.ID);
            // STEP 8.2: Preparation
            var list_New = new List<TT_Period>();
            var list_Existing = new List<TT_Period>();
            var list_All = new List<TT_Period>();
            // STEP 8.3: Iterate through Periods
            var joined = importData.GroupJoin(list, a => a.MyGuid, b => b.Key, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a.a, b }).Join(importData2, mmp => mmp.a.DayID, c => c.Key, (mmp, c) => new { NewData = mmp.a, ExistingData = mmp.b, Day = c });
            foreach (var item in joined)
            {
                // STEP 8.3.1: Get Existing Data
                var existingData = item.ExistingData;
                // STEP 8.3.2: If no Existing Data then create
                if (existingData == null)
                {
                    existingData = new TT_Period
                    {
                        TT_FileID = file.ID,
                        Key = item.NewData.MyGuid,
                    };
                }
                // STEP 8.3.3: Update Data
                existingData.TT_Day = item.Day;
                existingData.Code = item.NewData.PeriodCode;
                // A missing name is stored as an empty string, not null.
                existingData.Name = (item.NewData.PeriodName ?? "");
                existingData.Number = item.NewData.PeriodNo;
                existingData.Doubles = item.NewData.Doubles;
                existingData.Triples = item.NewData.Triples;
                existingData.Quadruples = item.NewData.Quadruples;
                existingData.SiteMove = item.NewData.SiteMove;
                // The file gives load in hundredths, so 150 becomes 1.50. Session load below is
                // not scaled.
                existingData.Load = (decimal)item.NewData.Load / 100;
                existingData.StartTime = item.NewData.StartTime;
                existingData.EndTime = item.NewData.EndTime;
                // STEP 8.3.4: If new then add to New list
                if (existingData.ID <= 0)
                {
                    list_New.Add(existingData);
                }
                // STEP 8.3.5: Else add to Existing list
                else
                {
                    list_Existing.Add(existingData);
                }
                // Holds both new and existing periods, so callers see every period in this import,
                // not only the added ones.
                list_All.Add(existingData);
            }
            // STEP 8.4: Add new Items to database
            db.TT_Periods.AddRange(list_New);
            // STEP 8.5: Return Periods
            return list_All;
        }
        /// <summary>
        /// Creates and adds YardDutySessions to the TDSContext. There will not be any SaveChanges methods called by this method.
        /// Thus, ensure that the database context can persist memory until SaveChanges is called.
        /// </summary>
        /// <param name="file">File to be Imported.</param>
        /// <param name="importData">Data to be imported.</param>
        /// <param name="importData2">Periods.</param>
        /// <param name="db">Data Context for Save Methods.</param>
        private void Import_CreateSessions(TT_File file, IEnumerable<YardDutySession> importData, IEnumerable<TT_Period> importData2, TDSContext db)
        {
            // STEP 15: Create the Sessions
            // STEP 15.1: Get the list of Sessions
            var list = db.TT_YardDutySessions.Where(a => a.TT_FileID == file.ID);
            // STEP 15.2: Preparation
            var list_New = new List<TT_YardDutySession>();
            var list_Existing = new List<TT_YardDutySession>();
            // STEP 15.3: Iterate through Sessions
            var joined = importData.GroupJoin(list, a => (Guid?)a.MyGuid, b => b.Key, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a.a, b }).Join(importData2, mmp => mmp.a.PeriodID, c => c.Key, (mmp, c) => new { NewData = mmp.a, ExistingData = mmp.b, Period = c });
            foreach (var item in joined)
            {
                // STEP 15.3.1: Get Existing Data
                var existingData = item.ExistingData;
                // STEP 15.3.2: If no Existing Data then create
                if (existingData == null)
                {
                    existingData = new TT_YardDutySession
                    {
                        TT_FileID = file.ID,
                        Key = item.NewData.MyGuid,
                    };
                }
                // STEP 15.3.3: Update Data
                existingData.TT_Period = item.Period;
                existingData.Code = item.NewData.Code;
                existingData.Name = (item.NewData.Name ?? "");
                // The sign records which side of the period the session falls on. SessionNo 2 with
                // Precedes gives -2, and without it gives 2.
                existingData.Index = (item.NewData.SessionNo * (item.NewData.Precedes ? -1 : 1));
                // File times are used only when both are present. If only one is given, both are
                // derived from the neighbouring periods.
                if (item.NewData.StartTime.HasValue && item.NewData.EndTime.HasValue)
                {
                    existingData.StartTime = item.NewData.StartTime;
                    existingData.EndTime = item.NewData.EndTime;
                }
                else if (item.NewData.Precedes)
                {
                    // The previous period is the one with the highest Index below this period's
                    // Index, taken from all periods passed in.
                    var lastPeriod = importData2.Where(a => a.Index < item.Period.Index)
                        .OrderByDescending(a => a.Index)
                        .FirstOrDefault();
                    // With no earlier period, the session is the 15 minutes before this period. A
                    // period starting 09:00 gives 08:45–09:00.
                    existingData.StartTime = (lastPeriod?.EndTime ?? item.Period.StartTime.Subtract(new TimeSpan(0, 15, 0)));
                    existingData.EndTime = item.Period.StartTime;
                }
                else
                {
                    // The next period is the one with the lowest Index above this period's Index.
                    var nextPeriod = importData2.Where(a => a.Index > item.Period.Index)
                        .OrderBy(a => a.Index)
                        .FirstOrDefault();
                    existingData.StartTime = item.Period.EndTime;
                    // With no later period, the session is the 15 minutes after this period. A
                    // period ending 15:00 gives 15:00–15:15.
                    existingData.EndTime = (nextPeriod?.StartTime ?? item.Period.EndTime.Add(new TimeSpan(0, 15, 0)));
                }
                existingData.Load = item.NewData.Load;
                // STEP 15.3.4: If new then add to New list
                if (existingData.ID <= 0)
                {
                    list_New.Add(existingData);
                }
                // STEP 15.3.5: Else add to Existing list
                else
                {
                    list_Existing.Add(existingData);
                }
            }
            // STEP 15.4: Add new Items to database
            db.TT_YardDutySessions.AddRange(list_New);
        }
        /// <summary>
        /// Creates and adds YardDutyAreas to the TDSContext. There will not be any SaveChanges methods called by this method.
        /// Thus, ensure that the database context can persist memory until SaveChanges is called.
        /// </summary>
        /// <param name="file">File to be Imported.</param>
        /// <param name="importData">Data to be imported.</param>
        /// <param name="db">Data Context for Save Methods.</param>
        private void Import_CreateAreas(TT_File file, IEnumerable<YardDutyArea> importData, TDSContext db)
        {
            // STEP 4: Create the Areas
            // STEP 4.1: Get the list of Areas
            var list = db.TT_YardDutyAreas.Where(a => a.TT_FileID == file.ID);
            // STEP 4.2: Preparation
            var list_New = new List<TT_YardDutyArea>();
            var list_Existing = new List<TT_YardDutyArea>();
            int index = 0;
            // STEP 4.3: Iterate through Areas
            var joined = importData.GroupJoin(list, a => (Guid?)a.MyGuid, b => b.Key, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { NewData = a.a, ExistingData = b });
            foreach (var item in joined)
            {
                // STEP 4.3.1: Get Existing Data
                var existingData = item.ExistingData;
                // STEP 4.3.2: If no Existing Data then create
                if (existingData == null)
                {
                    existingData = new TT_YardDutyArea
                    {
                        TT_FileID = file.ID,
                        Key = item.NewData.MyGuid,
                    };
                }
                // STEP 4.3.3: Update Data
                existingData.Code = item.NewData.Code;
                existingData.Name = (item.NewData.Name ?? "");
                existingData.Site = item.NewData.Site;
                // Order is renumbered from 0 in import order on every import, so existing areas
                // take their position from the current file.
                existingData.Order = index++;
                // STEP 4.3.4: If new then add to New list
                if (existingData.ID <= 0)
                {
                    list_New.Add(existingData);
                }
                // STEP 4.3.5: Else add to Existing list
                else
                {
                    list_Existing.Add(existingData);
                }
            }
            // STEP 4.4: Add new Items to database
            db.TT_YardDutyAreas.AddRange(list_New);
        }
        /// <summary>
        /// Gets the YearLevels within a <see cref="TDF"/> file.
        /// </summary>
        /// <param name="file">File to get the YearLevels of.</param>
        /// <param name="db">Data Context for Save Methods.</param>
        private IEnumerable<TT_YearLevel> Import_GetYearLevels(TT_File file, TDSContext db)
        {
            // ToArray runs the query at once, so later changes to the context do not change the
            // returned set.
            return db.TT_YearLevels.Where(a => a.TT_FileID == file.ID).ToArray();
        }
        /// <summary>
        /// Creates and adds YearLevels to the TDSContext. There will not be any SaveChanges methods called by this method.
        /// Thus, ensure that the database context can persist memory until SaveChanges is called.
        /// </summary>
        /// <param name="file">File to be Imported.</param>
        /// <param name="importData">Data to be imported.</param>
        /// <param name="db">Data Context for Save Methods.</param>
        private void Import_CreateYearLevels(TT_File file, IEnumerable<YearLevel> importData, TDSContext db)
        {
            // STEP 5: Create the YearLevels
            // STEP 5.1: Get the list of YearLevels
            var list = db.TT_YearLevels.Where(a => a.TT_FileID == file.ID);
            // STEP 5.2: Preparation
            var list_New = new List<TT_YearLevel>();
            var list_Existing = new List<TT_YearLevel>();
            // STEP 5.3: Iterate through YearLevels
            var joined = importData.GroupJoin(list, a => a.YearLevelID, b => b.Key, (a, b2) => new { a, b2 }).SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { NewData = a.a, ExistingData = b });
            foreach (var item in joined)
            {
                // STEP 5.3.1: Get Existing Data
                var existingData = item.ExistingData;
                // STEP 5.3.2: If no Existing Data then create
                if (existingData == null)
                {
                    // Created and Edited stamps are set only when the year level is created.
                    // Updating an existing one changes just its Code.
                    existingData = new TT_YearLevel
                    {
                        TT_FileID = file.ID,
                        Key = item.NewData.YearLevelID,
                        CreatedOn = ZenvaFen.DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = ZenvaFen.DatesAndTimes.Now,
                        EditedBy = UserContext
                    };
                }
                // STEP 5.3.3: Update Data
                existingData.Code = item.NewData.Code;
                // STEP 5.3.4: If new then add to New list
                if (existingData.ID <= 0)
                {
                    list_New.Add(existingData);
                }
                // STEP 5.3.5: Else add to Existing list
                else
                {
                    list_Existing.Add(existingData);
                }
            }
            // STEP 5.4: Add new Items to database
            db.TT_YearLevels.AddRange(list_New);
        }
    }
}
