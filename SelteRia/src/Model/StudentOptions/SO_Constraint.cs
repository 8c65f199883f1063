/*
 * Defines the constraint record and projects the database constraint entity onto it, turning the
 * entity's option join rows into a flat sequence of option IDs.
 */
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Constraint
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public string Note { get; set; }
        public SO_ConstraintType Type { get; set; }
        public int Limit { get; set; }

        public virtual IEnumerable<long> Options { get; set; }

        /// <summary>
        /// Options keeps only the SO_OptionID of each join row; the join rows themselves are not
        /// carried over.
        /// </summary>
        public static System.Linq.Expressions.Expression<System.Func<SelteRia.DBData.Primary.Model.SO_Constraint, SO_Constraint>> Projection =>
            constraint => new SO_Constraint
            {
                ID = constraint.ID,
                FileID = constraint.SO_FileID,
                Note = constraint.Note,
                Type = constraint.Type,
                Limit = constraint.Limit,
                Options = constraint.Options.Select(a => a.SO_OptionID)
            };
    }
}
