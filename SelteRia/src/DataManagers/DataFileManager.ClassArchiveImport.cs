/*
 * Synchronises the stored archive classes for one archive ID with an imported list of school
 * classes, matching them by class GUID. The import is deduplicated first. Then rows whose key
 * already exists are updated, rows for new keys are inserted, and rows that are no longer imported
 * or are duplicates are deleted. One save applies all of it, after which a map from each stored
 * class key to its database ID is returned.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : DataFile where U : DataFileReaderWriter
    {
        public async Task<Dictionary<Guid, int> > ProcessImportClassesArchive(IEnumerable<SchoolClass> importArchiveClasses,
            Dictionary<string, TDS_Subject> subjectIdLookup, int tdArchiveId)
        {
            // When several imported classes share a GUID, the last one wins; two entries with GUID
            // A keep the second.
            var importClasses = importArchiveClasses.GroupBy(a => a.MyGuid).Select(b => b.Last()).ToList();
            var result = new Dictionary<Guid, int> ();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Each command may run for up to 300 seconds.
                db.Database.SetCommandTimeout(300);

                // Maps faculty keys to archive faculty IDs for this archive, skipping faculties
                // that have no key.
                var facultyIdLookup = db.Archive_Faculties.Where(p => p.Archive_TDID.Equals(tdArchiveId) && p.FacultyKey.HasValue).ToDictionary(p => p.FacultyKey.Value, q => q.ID);
                var existing = db.Archive_Classes.Where(p => p.Archive_TDID.Equals(tdArchiveId)).ToList();
                // Left outer join of the import against the first existing row per key, so q is
                // null for new classes. Order is the 1-based position in the deduplicated list, so
                // the third class gets Order 3.
                var diffQuery = importClasses.GroupJoin(
                    existing.GroupBy(r => r.ClassKey).Select(r => r.First()),
                    p => p.MyGuid,
                    q => q.ClassKey,
                    (p, q2) => new { p, q = q2.DefaultIfEmpty() })
                    .SelectMany(a => a.q, (a, q) => new { a.p, q, Order = importClasses.IndexOf(a.p)+1 })
                    .ToArray();

                foreach (var item in diffQuery.Where(p => p.q != null))
                {
                    item.q.Code = item.p.ClassCode;
                    item.q.Name = item.p.ClassName;
                    item.q.BOSCode1 = item.p.BOSClassCode ?? "";
                    item.q.BOSCode2 = item.p.BOSCode2 ?? "";
                    item.q.BOSCode3 = item.p.BOSCode3 ?? "";
                    // Stays null when the archive has no faculties or the imported faculty key has
                    // no match.
                    item.q.FacultyID = (facultyIdLookup.Count == 0 ? null : (facultyIdLookup.ContainsKey(item.p.FacultyID) ? facultyIdLookup[item.p.FacultyID] : null));
                    item.q.SubjectCode = item.p.OptionCode ?? "";
                    item.q.SubjectName = item.p.OptionName ?? "";
                    item.q.Suffix = item.p.ClassSuffix ?? "";
                    item.q.Order = item.Order;
                    item.q.StartDate = item.p.StartDate;
                    item.q.EndDate = item.p.EndDate;
                }

                db.Archive_Classes.AddRange(diffQuery.Where(p => p.q == null).Select(p => new Archive_Class() 
                { Code = p.p.ClassCode, Name = p.p.ClassName,
                    BOSCode1 = p.p.BOSClassCode ?? "", BOSCode2 = p.p.BOSCode2 ?? "", BOSCode3 = p.p.BOSCode3 ?? "",
                    FacultyID = (facultyIdLookup.Count == 0 ? null : (facultyIdLookup.ContainsKey(p.p.FacultyID) ? facultyIdLookup[p.p.FacultyID] : null)),
                    SubjectCode = p.p.OptionCode ?? "", SubjectName = p.p.OptionName ?? "", Suffix = p.p.ClassSuffix, Order=p.Order, ClassKey = p.p.MyGuid,
                    Archive_TDID=tdArchiveId,
                    StartDate = p.p.StartDate, EndDate = p.p.EndDate }));
                // Deletes existing rows whose key is absent from the import, plus extra rows
                // sharing a key that were not the one updated above.
                db.Archive_Classes.RemoveRange(existing.GroupJoin(importClasses, p => p.ClassKey, q => q.MyGuid, (p, q2) => new { p, q = q2.DefaultIfEmpty() })
                    .SelectMany(a=>a.q, (a,q)=>new {a.p,q}).Where(a => a.q == null || !diffQuery.Where(r => r.q != null).Select(r => r.q).Contains(a.p)).Select(a => a.p));

                
                await db.SaveChangesAsync();

                // Reads the rows back after saving so that newly inserted classes carry their
                // generated IDs.
                foreach (var item in db.Archive_Classes.Where(p => p.Archive_TDID.Equals(tdArchiveId)))
                {
                    result.Add(item.ClassKey.Value, item.ID);
                }
            }

            return result;
        }
    }
}
