using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// The Business logic class for a TDF from our backend data access layer (the DBData namespace)
    /// </summary>
    public partial class TDFFileManager : DataFileManager<SelteRia.Model.TDF, TDFFileReaderWriter>
    {
        /// <summary>
        /// Gets a lookup of the most recent version of the subject edits by Code
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, TDS_Subject> GetSubjectLookup()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Subjects are joined by school rather than by file, so every subject edit for the
                // file's school is read. Grouping and ordering run in memory after AsEnumerable.
                // Within each Code the row with the latest CreatedOn wins, and because there is
                // one group per Code, ToDictionary cannot hit a duplicate key.
                return (from a in db.TDFXes
                        join b in db.Subjects on a.SchoolID equals b.SchoolID
                        where a.ID == FileID
                        select b)
                        .AsEnumerable()
                        .GroupBy(a => a.Code)
                        .Select(c => new { Code = c.Key, Subject = new TDS_Subject(c.OrderByDescending(a => a.CreatedOn).First()) })
                        .ToDictionary(a => a.Code, b => b.Subject);
            }
        }

        /// <summary>
        /// Gets a lookup of the Yard Duty Session IDs by Key
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, int> GetYardDutySessionLookup()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // Rows without a Key are filtered out first, so Key.Value cannot fail. Several
                // archived sessions may share a Key, and grouping keeps one ID per Key so
                // ToDictionary does not throw on duplicates.
                return (from a in db.Archive_TDs
                        join b in db.Archive_YardDutySessions on a.ID equals b.Archive_TDID
                        where a.TDFID == FileID && b.Key.HasValue
                        select b)
                        .AsEnumerable()
                        .GroupBy(a => a.Key.Value)
                        .Select(c => new { Key = c.Key, Session = c.First().ID })
                        .ToDictionary(a => a.Key, b => b.Session);
            }
        }

        /// <summary>
        /// Gets a lookup of the Yard Duty Area IDs by Key
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, int> GetYardDutyAreaLookup()
        {
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false))
            {
                // This follows the same rules as the session lookup: only keyed rows are used, and
                // one area ID is kept per Key.
                return (from a in db.Archive_TDs
                        join b in db.Archive_YardDutyAreas on a.ID equals b.Archive_TDID
                        where a.TDFID == FileID && b.Key.HasValue
                        select b)
                        .AsEnumerable()
                        .GroupBy(a => a.Key.Value)
                        .Select(c => new { Key = c.Key, Area = c.First().ID })
                        .ToDictionary(a => a.Key, b => b.Area);
            }
        }

        /// <summary>
        /// Gets the file object for a TT_File
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public TT_File Import_GetFile(TDSContext db)
        {
            // This returns null when no file exists yet for this TDF.
            return db.TT_Files.Where(a => a.TDFID == FileID).FirstOrDefault();
        }

        /// <summary>
        /// CReates a DB File record for a TDF
        /// </summary>
        /// <param name="db"></param>
        private void Import_CreateFile(TDSContext db)
        {
            var file = db.TT_Files.Where(a => a.TDFID == FileID).FirstOrDefault();

            // An existing file for this TDF is left unchanged, so a repeated import neither
            // duplicates it nor resets its dates or name.
            if (file == null)
            {
                // The record is only added to the context here and saving is left to the caller.
                // New files get a cycle length of 5 and run from today to the same day one year
                // later.
                db.TT_Files.Add(new TT_File
                {
                    SchoolID = DataContainer.SchoolID,
                    TDFID = FileID,
                    Name = DataContainer.DisplayName,
                    CycleLength = 5,
                    StartDate = DateTime.Today,
                    EndDate = DateTime.Today.AddYears(1),
                    Key = Guid.NewGuid(),
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = UserContext,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = UserContext
                });
            }
        }

        /// <summary>
        /// Cretes DB links between SO Files and TDFs
        /// </summary>
        /// <param name="file"></param>
        /// <param name="links"></param>
        /// <param name="db"></param>
        private async Task Import_LinkFiles(TT_File file, IEnumerable<TDFLinkedFile> links, TDSContext db)
        {
            //Retrieve all published SO files
            var publishedSOFiles = await FileManager.GetSOFList(DataContainer.SchoolID, DataContainer.FolderID, true, UserContext);

            //For every SO file...
            foreach (var soFile in publishedSOFiles)
            {
                //...retrieve the DB SO file object
                var soID = soFile.Import_GetFile(db).ID;

                //For evry file link in the import list
                foreach (var link in links)
                {
                    //If the name of the SO file is the name of the link for this TDF...
                    if (System.IO.Path.GetFileNameWithoutExtension(link.FileName) == System.IO.Path.GetFileNameWithoutExtension(soFile.DataContainer.Name))
                    {
                        //...create the SO link
                        if (db.TT_SOLinks.Where(a => (a.SO_FileID == soID) && (a.TT_FileID == file.ID)).Count() == 0)
                        {
                            // The existence check queries the database, so running the import
                            // again does not add the same pair twice.
                            db.TT_SOLinks.Add(new TT_SOLink
                            {
                                SO_FileID = soID,
                                TT_FileID = file.ID
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the faculty objects for the TDF
        /// </summary>
        /// <param name="file"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        private IEnumerable<TT_Faculty> Import_GetFaculties(TT_File file, TDSContext db)
        {
            // ToArray loads the rows while the caller's context is still open.
            return db.TT_Faculties.Where(a => a.TT_FileID == file.ID).ToArray();
        }
    }
}
