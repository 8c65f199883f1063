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

        public override Dictionary<string, NORLAVEX_Student> GetStudentLookup()
        {
            // Student lookups by code are not used for this file type.
            throw new Exception("Unsupported method");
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
    }
}
