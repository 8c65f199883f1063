/*
 * Model for one option's subgrid limit, plus an expression that copies it from the database row
 * with SO_FileID renamed to FileID.
 */
using System;
using System.Linq.Expressions;

namespace SelteRia.Model.StudentOptions
{
    public class SO_SubgridConstraint
    {
        public long ID { get; set; } = 0;
        public int FileID { get; set; } = 0;
        public int Subgrid { get; set; } = 0;
        /// <summary>
        /// Minimum and Maximum are copied as stored. Nothing here checks that Minimum is no greater
        /// than Maximum.
        /// </summary>
        public int Minimum { get; set; } = 0;
        public int Maximum { get; set; } = 0;
        public static Expression<Func<DBData.Primary.Model.SO_SubgridConstraint, SO_SubgridConstraint>> Projection =>
            constraint => new SO_SubgridConstraint
            {
                ID = constraint.ID,
                FileID = constraint.SO_FileID,
                Subgrid = constraint.Subgrid,
                Minimum = constraint.Minimum,
                Maximum = constraint.Maximum
            };
    }
}
