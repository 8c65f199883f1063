/*
 * Flat record of a subgrid's minimum and maximum, with a Projection expression that builds it from
 * a database SO_SubgridConstraint row and maps SO_FileID to FileID.
 */
using System;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_SubgridConstraint
    {
        public long ID { get; set; }

        public int FileID { get; set; }

        public int Subgrid { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        /// <summary>
        /// Because this is an expression tree, a LINQ provider can translate it into the query
        /// itself rather than running it in memory.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<SelteRia.DBData.Primary.Model.SO_SubgridConstraint, SO_SubgridConstraint>> Projection { get { return constraint => new SO_SubgridConstraint { ID = constraint.ID, FileID = constraint.SO_FileID, Subgrid = constraint.Subgrid, Minimum = constraint.Minimum, Maximum = constraint.Maximum }; } }
    }
}
