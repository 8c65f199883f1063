/*
 * Brings imported roll classes and roll-class groups into the database for one file, and reads
 * back what that file already holds. Each create method left-joins the import records to the
 * file's existing rows by key, reuses a matching row or builds a new one, then overwrites its
 * fields from the import. Roll classes take their year-level foreign key from the year levels
 * passed in, and groups take theirs from the passed roll classes. Only rows built here are added
 * to the context; reused rows are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using ZenvaFen;


namespace SelteRia.DataManagers
{
    public partial class TDFFileManager : DataFileManager<TDF, TDFFileReaderWriter>
    {
        #region RollClasses

        IEnumerable<TT_RollClass> Import_GetRollClasses(TT_File file, SelteRia.DBData.Primary.TDSContext db)
        {
            // ToArray runs the query once, so callers get a fixed snapshot rather than a query
            // that re-runs on each enumeration.
            return db.TT_RollClasses.Where(a => a.TT_FileID == file.ID).ToArray();
        }
        void Import_CreateRollClasses(TT_File file, IEnumerable<RollClass> importData,
            IEnumerable<TT_YearLevel> importData2, SelteRia.DBData.Primary.TDSContext db)
        {
            // Match is by the import key within this file only, so the same key in another file
            // never links to a row here.
            var existingData = db.TT_RollClasses.Where(a => a.TT_FileID == file.ID);
            var dataToAdd = new List<TT_RollClass>();
            var dataToModify = new List<TT_RollClass>();
            // The group join with DefaultIfEmpty is a left join, so ExistingData is null when no
            // stored row has the key. The year-level join is an inner join: a roll class whose
            // YearLevelID is null or matches no year level key is skipped entirely. The Guid? cast
            // lets the nullable YearLevelID be compared with the key.
            foreach (var a in from a in importData
                              join c in existingData on a.RollClassID equals c.Key into temp
                              from b in temp.DefaultIfEmpty()
                              join d in importData2 on a.YearLevelID equals (Guid?)d.Key
                              select new
                              {
                                  NewData = a,
                                  ExistingData = b,
                                  YearLevel = d
                              })
            {
                var item = a.ExistingData;
                if (item == null)
                {
                    // A new row carries the file and key; its ID stays 0 until the database
                    // assigns one.
                    item = new TT_RollClass()
                    {
                        TT_FileID = file.ID,
                        Key = a.NewData.RollClassID,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext
                    };
                }
                // The link uses the year level's database ID, not its import key.
                item.TT_YearLevelID = a.YearLevel.ID;
                item.Code = a.NewData.Code;
                // A missing name is stored as an empty string.
                item.Name = a.NewData.Name ?? "";

                // Only rows loaded from the database have a positive ID, so this separates reused
                // rows from new ones.
                if (item.ID > 0)
                {
                    dataToModify.Add(item);
                }
                else
                {
                    dataToAdd.Add(item);
                }
            }
            // Reused rows already come from this context and are not added again.
            db.TT_RollClasses.AddRange(dataToAdd);
        }
        #endregion

        #region RollClassGroups

        IEnumerable<TT_RollClassGroup> Import_GetRollClassGroups(TT_File file, SelteRia.DBData.Primary.TDSContext db)
        {
            return db.TT_RollClassGroups.Where(a => a.TT_FileID == file.ID).ToArray();
        }
        void Import_CreateRollClassGroups(TT_File file, IEnumerable<RollClassGroup> importData,
            IEnumerable<TT_RollClass> importData2, SelteRia.DBData.Primary.TDSContext db)
        {
            var existingData = db.TT_RollClassGroups.Where(a => a.TT_FileID == file.ID);
            var dataToAdd = new List<TT_RollClassGroup>();
            var dataToModify = new List<TT_RollClassGroup>();
            // The roll-class join is an inner join, so a group whose RollClassID matches no passed
            // roll class is dropped.
            foreach (var a in from a in importData
                              join c in existingData on a.ClassGroupID equals c.Key into temp
                              from b in temp.DefaultIfEmpty()
                              join d in importData2 on a.RollClassID equals d.Key
                              select new
                              {
                                  NewData = a,
                                  ExistingData = b,
                                  RollClass = d
                              })
            {
                var item = a.ExistingData;
                if (item == null)
                {
                    item = new TT_RollClassGroup()
                    {
                        TT_FileID = file.ID,
                        Key = a.NewData.ClassGroupID,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = UserContext,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = UserContext
                    };
                }
                item.TT_RollClassID = a.RollClass.ID;
                item.Block = a.NewData.RollClassBlock;
                // Load is divided by 100m, so an import value of 50 is stored as 0.5.
                item.Load = a.NewData.Load / 100m;
                item.Periods = a.NewData.Periods;
                item.Doubles = a.NewData.Doubles;
                item.Triples = a.NewData.Triples;
                item.Quadruples = a.NewData.Quadruples;
                item.ColourCode = a.NewData.ColourCode;

                if (item.ID > 0)
                {
                    dataToModify.Add(item);
                }
                else
                {
                    dataToAdd.Add(item);
                }
            }
            db.TT_RollClassGroups.AddRange(dataToAdd);
        }
        #endregion

        #region RollClassGroupAllocations

        IEnumerable<TT_RollClassGroupAllocation> Import_GetRollClassGroupAllocations(TT_File file, SelteRia.DBData.Primary.TDSContext db)
        {
            // Allocations with Blocking set are left out of the result.
            return db.TT_RollClassGroupAllocations.Where(a => a.TT_FileID == file.ID && a.Blocking == false).ToArray();
        }
        #endregion
    }
}
