/*
 * Converts roll-class groups both ways between a transfer shape with an integer load and database
 * records with a decimal load. Import pairs each transfer group with the roll class whose Key
 * equals its RollClassID, and points the new record at that class's ID. Export pairs each record
 * with the class whose ID equals its TT_RollClassID, and writes back that class's Key. Load
 * travels as hundredths, and neither direction fills ClassGroupCourses or TimetableEdits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class RollClassGroup
    {
        #region Properties

        public Guid ClassGroupID { get; set; }
        public Guid RollClassID { get; set; }
        public string RollClassBlock { get; set; }
        /// <summary>
        /// Hundredths of the record's decimal load, so 150 here stands for 1.5.
        /// </summary>
        public int Load { get; set; }
        public int Periods { get; set; }
        public int Doubles { get; set; }
        public int Triples { get; set; }
        public int Quadruples { get; set; }
        public int ColourCode { get; set; }
        public IEnumerable<Course> ClassGroupCourses { get; set; }
        public IEnumerable<TimetableEdit> TimetableEdits { get; set; }

        #endregion

        #region Mapping

        /// <summary>
        /// Copies the group's counts as given, scales the exported load back down by 100, and stamps
        /// both created and edited with the same user
        /// and the current time. The school id is accepted but not stored on the record.
        /// </summary>
        public static TT_RollClassGroup ImportClassGroup(TT_RollClass rollClass, RollClassGroup data, int schoolId, int userId)
        {
            // The decimal divisor keeps fractions: 150 gives 1.5 where an integer divide would
            // give 1.
            return new TT_RollClassGroup()
            {
                Key = data.ClassGroupID,
                TT_RollClassID = rollClass.ID,
                Block = data.RollClassBlock,
                Load = data.Load / 100m,
                Periods = data.Periods,
                Doubles = data.Doubles,
                Triples = data.Triples,
                Quadruples = data.Quadruples,
                ColourCode = data.ColourCode,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now
            };
        }

        /// <summary>
        /// The inner join drops any group whose RollClassID matches no class Key. A group matching
        /// several classes with the same Key yields one record per match, in data order.
        /// </summary>
        public static IEnumerable<TT_RollClassGroup> ImportClassGroups(IEnumerable<TT_RollClass> rollClasses, IEnumerable<RollClassGroup> data, int schoolId, int userId)
        {
            List<TT_RollClassGroup> classGroups = new List<TT_RollClassGroup>();

            foreach (var rollClassGroup in from p in data
                                           join q in rollClasses on p.RollClassID equals q.Key
                                           select new
                                           {
                                               RollClass = q,
                                               ClassGroup = p
                                           })
            {
                classGroups.Add(ImportClassGroup(rollClassGroup.RollClass, rollClassGroup.ClassGroup, schoolId, userId));
            }

            return classGroups;
        }

        /// <summary>
        /// Load is multiplied by 100 and floored, so 1.234 gives 123 and -1.234 gives -124.
        /// Convert.ToInt32 throws OverflowException when the product falls outside the int range.
        /// </summary>
        public static RollClassGroup ExportClassGroup(TT_RollClass rollClass, TT_RollClassGroup data)
        {
            return new RollClassGroup()
            {
                ClassGroupID = data.Key,
                RollClassID = rollClass.Key,
                RollClassBlock = data.Block,
                Load = Convert.ToInt32(Math.Floor(data.Load * 100m)),
                Periods = data.Periods,
                Doubles = data.Doubles,
                Triples = data.Triples,
                Quadruples = data.Quadruples,
                ColourCode = data.ColourCode
            };
        }

        /// <summary>
        /// Unlike import, this joins on the database ID rather than the Key, so records with no
        /// class of that ID are left out.
        /// </summary>
        public static IEnumerable<RollClassGroup> ExportClassGroups(IEnumerable<TT_RollClass> rollClasses, IEnumerable<TT_RollClassGroup> data)
        {
            List<RollClassGroup> classGroups = new List<RollClassGroup>();

            foreach (var rollClassGroup in from p in data
                                           join q in rollClasses on p.TT_RollClassID equals q.ID
                                           select new
                                           {
                                               RollClass = q,
                                               ClassGroup = p
                                           })
            {
                classGroups.Add(ExportClassGroup(rollClassGroup.RollClass, rollClassGroup.ClassGroup));
            }

            return classGroups;
        }

        #endregion
    }
}
