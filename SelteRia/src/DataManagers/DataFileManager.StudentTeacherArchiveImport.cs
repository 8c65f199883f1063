/*
 * Brings the archived student rows stored for one archive ID in line with an imported student
 * list, and returns a map from each student key to its database row ID. Import entries are cut to
 * one per key, then matched against the existing rows by key. Matched rows are updated, unmatched
 * imports are inserted, and existing rows left unmatched are deleted, all in one save. Teacher
 * imports are handed whole to TDArchiveData.AddArchiveTeachers, which also returns a key-to-ID
 * map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelteRia;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.FileIO;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.DataManagers;
using Newtonsoft.Json.Linq;
using SelteRia.Authentication;
using System.Security.Claims;
using static SelteRia.Business.ImportExport;

namespace SelteRia.DataManagers
{
    // U is the type of reader.
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : DataFile
        where U : DataFileReaderWriter
    {
        #region Get and Parse
        protected async Task<Dictionary<Guid, int>> ProcessImportStudentsArchive(IEnumerable<NORLAVEX_Student> importStudents, int tdArchiveId)
        {
            // Copying into a list gives the later IndexOf calls and the repeated query runs a
            // fixed sequence, and reads the source only once.
            var importList = new List<NORLAVEX_Student>(importStudents);

            #region Remove import duplicates

            // GroupBy keeps the order in which keys first appear, so the earliest entry per key
            // wins; keys A, B, A become A (the first one), B.
            importList = importList
                .GroupBy(a => a.StudentKey)
                .Select(b => b.First()).ToList();

            #endregion Remove import duplicates

            #region Calculate student records to ADD and EDIT

            Dictionary<Guid, int> studentIdLookup = new Dictionary<Guid, int>();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                var existing = db.Archive_Students.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();

                // This is a left join of the deduplicated import list to the first existing row
                // per key, with Existing null when no row matches. Order is the 1-based position
                // returned by IndexOf, so the third deduplicated entry gets 3. The query is
                // deferred and runs again each time it is enumerated below.
                var diffQuery = from p in importList
                                join q in
                                    (from r in existing
                                     group r by r.StudentKey into r
                                     select r.First()) on p.StudentKey equals q.StudentKey into q2
                                from q in q2.DefaultIfEmpty()
                                select new { Import = p, Existing = q, Order = importList.IndexOf(p) + 1 };

                foreach (var item in diffQuery.Where(p => p.Existing != null))
                {
                    // These assignments change rows the context already tracks, so
                    // SaveChangesAsync writes them. StudentID, StudentKey and WCSet keep their
                    // stored values, and null import fields become empty strings.
                    item.Existing.Code = item.Import.Code ?? "";
                    item.Existing.BOSCode = item.Import.BOSCode ?? "";
                    item.Existing.Email = item.Import.Email ?? "";
                    item.Existing.FamilyName = item.Import.LastName ?? "";
                    item.Existing.FirstName = item.Import.FirstName ?? "";
                    item.Existing.Gender = item.Import.Gender != null ? item.Import.Gender.ToString() : "";
                    item.Existing.HomeGroup = item.Import.HomeGroup ?? "";
                    item.Existing.House = item.Import.House ?? "";
                    item.Existing.MiddleName = item.Import.MiddleName ?? "";
                    item.Existing.PreferredName = item.Import.PreferredName ?? "";
                    item.Existing.RollClass = item.Import.RollClass ?? "";
                    item.Existing.Sparefield1 = item.Import.SpareField1 ?? "";
                    item.Existing.Sparefield2 = item.Import.SpareField2 ?? "";
                    item.Existing.Sparefield3 = item.Import.SpareField3 ?? "";
                    item.Existing.YearLevel = item.Import.YearLevel ?? "";
                    item.Existing.Order = item.Order;
                }

                db.Archive_Students.AddRange(diffQuery.Where(p => p.Existing == null).Select(p => new DBData.Primary.Model.Archive_Student()
                {
                    Code = p.Import.Code ?? "",
                    BOSCode = p.Import.BOSCode ?? "",
                    Email = p.Import.Email ?? "",
                    FamilyName = p.Import.LastName ?? "",
                    FirstName = p.Import.FirstName ?? "",
                    Gender = p.Import.Gender != null ? p.Import.Gender.ToString() : "",
                    HomeGroup = p.Import.HomeGroup ?? "",
                    House = p.Import.House ?? "",
                    MiddleName = p.Import.MiddleName ?? "",
                    PreferredName = p.Import.PreferredName ?? "",
                    RollClass = p.Import.RollClass ?? "",
                    Sparefield1 = p.Import.SpareField1 ?? "",
                    Sparefield2 = p.Import.SpareField2 ?? "",
                    Sparefield3 = p.Import.SpareField3 ?? "",
                    YearLevel = p.Import.YearLevel ?? "",
                    WCSet = "",
                    Order = p.Order,
                    StudentID = p.Import.StudentID.ToString(),
                    StudentKey = p.Import.StudentKey,
                    Archive_TDID = tdArchiveId
                }));

                // A row is deleted if no import has its key, or if it is a later duplicate for its
                // key. Rows with the same key that were not picked by First in the join are not
                // among the matched rows.
                db.Archive_Students.RemoveRange(
                    (from p in existing
                     join q in importList
                     on p.StudentKey equals q.StudentKey into q2
                     from q in q2.DefaultIfEmpty()
                     where q == null || !diffQuery.Where(r => r.Existing != null).Select(r => r.Existing).Contains(p)
                     select p)
                );

                // New rows get their IDs only once this save has run, which is why the lookup is
                // built afterwards.
                await db.SaveChangesAsync();

                #endregion Calculate student records to ADD and EDIT

                // After the save, at most one row is left per key, so Add does not meet a
                // duplicate key.
                foreach (var item in db.Archive_Students.Where(p => p.Archive_TDID.Equals(tdArchiveId)))
                {
                    studentIdLookup.Add(item.StudentKey.Value, item.ID);
                }
            }

            return studentIdLookup;
        }

        /// <summary>
        /// All mapping and saving for teachers happens inside AddArchiveTeachers. This method only
        /// passes on the school ID from DataContainer, the user context and the archive ID.
        /// </summary>
        protected async Task<Dictionary<Guid, int>> ProcessImportTeachersArchive(IEnumerable<TDS_Teacher> importTeachers, int tdArchiveId)
        {
            return await TDArchiveData.AddArchiveTeachers(
                importTeachers,
                base.DataContainer.SchoolID,
                null,
                null,
                false,
                this.UserContext,
                tdArchiveId);
        }
        #endregion
    }

}
