/*
 * Maps multi roll class groups between the exchange shape and TT_MultiRollClassGroup rows, and
 * builds the links between these groups and roll class groups. Import copies the Guid key, codes
 * and name, ties each row to the given file id, and records the user and the current time as
 * creator and editor. Export copies those fields back and leaves MRCGClassGroups unset. Link
 * export turns the database ids in the join rows into the Guid keys of both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class MultiRollClassGroup
    {
        public Guid MRCGID { get; set; }
        public string Code { get; set; }
        public string DefaultCode { get; set; }
        public string Name { get; set; }
        public IEnumerable<MRCGClassGroup> MRCGClassGroups { get; set; }

        /// <summary>
        /// The exchange Guid MRCGID becomes the row's Key, which is what ExportMRCG and
        /// ExportMRCGLinks read back.
        /// </summary>
        public static TT_MultiRollClassGroup ImportMRCG(MultiRollClassGroup data, int fileId, int userId)
        {
            return new TT_MultiRollClassGroup()
            {
                TT_FileID = fileId,
                Key = data.MRCGID,
                Code = data.Code,
                DefaultCode = data.DefaultCode,
                Name = data.Name,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now
            };
        }

        /// <summary>
        /// Produces one row per input group, in input order.
        /// </summary>
        public static IEnumerable<TT_MultiRollClassGroup> ImportMRCGs(IEnumerable<MultiRollClassGroup> data, int fileId, int userId)
        {
            List<TT_MultiRollClassGroup> result = new List<TT_MultiRollClassGroup>();
            foreach (var cg in data.Select(p => p))
            {
                result.Add(ImportMRCG(cg, fileId, userId));
            }
            return result;
        }

        public static MultiRollClassGroup ExportMRCG(TT_MultiRollClassGroup data)
        {
            return new MultiRollClassGroup()
            {
                MRCGID = data.Key,
                Code = data.Code,
                DefaultCode = data.DefaultCode,
                Name = data.Name,
            };
        }

        public static IEnumerable<MultiRollClassGroup> ExportMRCGs(IEnumerable<TT_MultiRollClassGroup> data)
        {
            List<MultiRollClassGroup> result = new List<MultiRollClassGroup>();
            foreach (var cg in data.Select(p => p))
            {
                result.Add(ExportMRCG(cg));
            }
            return result;
        }

        /// <summary>
        /// Only the two ids are set; every other property keeps its default.
        /// </summary>
        public static MRCGClassGroup ExportMRCGLink(Guid classGroupKey, Guid mrcgKey)
        {
            return new MRCGClassGroup()
            {
                ClassGroupID = classGroupKey,
                MRCGID = mrcgKey
            };
        }

        /// <summary>
        /// Both joins are inner joins, so a join row is dropped when its multi roll class group id
        /// or roll class group id has no match in the given sequences. For example, a row pointing
        /// to group 7 and roll class group 12 yields ClassGroupID set to the Key of roll class
        /// group 12 and MRCGID set to the Key of group 7.
        /// </summary>
        public static IEnumerable<MRCGClassGroup> ExportMRCGLinks(IEnumerable<TT_RollClassGroup> classGroups, IEnumerable<TT_MultiRollClassGroup> mrcgs, IEnumerable<TT_RollClassGroupMultiRollClassGroup> data)
        {
            List<MRCGClassGroup> result = new List<MRCGClassGroup>();
            foreach (var group in data.Join(mrcgs, p => p.TT_MultiRollClassGroupID, q => q.ID, (p, q) => new { p, q})
                   .Join(classGroups, a => a.p.TT_RollClassGroupID, r => r.ID, (a, r) => new { ClassGroupID = r.Key, MRCGID = a.q.Key}))
            {
                result.Add(ExportMRCGLink(group.ClassGroupID, group.MRCGID));
            }
            return result;
        }
    }
}
