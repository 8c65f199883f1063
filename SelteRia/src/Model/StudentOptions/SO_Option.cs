/*
 * Defines the option record of a student options file: its subject, codes, subgrid, counts,
 * prerequisite mode and constraint notes. It also carries collections for line joins, line
 * restrictions, prerequisites, classes and subgrid constraints. Unlike the sibling records in this
 * folder, it has no projection.
 */
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Option
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public long SubjectID { get; set; }
        public string Code { get; set; }
        public string BOSCode { get; set; }
        public string Name { get; set; }
        public int Subgrid { get; set; }
        public int ClassCount { get; set; }
        public int LineCount { get; set; }
        public int TeacherCount { get; set; }
        public bool AutoCreate { get; set; }
        public SO_PrerequisiteMode PrerequisiteMode { get; set; }
        public string LineConstraintNote { get; set; }
        public string SubgridConstraintsNote { get; set; }

        /// <summary>
        /// LineJoins and LineRestrictions hold plain long IDs, not nested records.
        /// </summary>
        public virtual IEnumerable<long> LineJoins { get; set; }
        public virtual IEnumerable<long> LineRestrictions { get; set; }
        public virtual IEnumerable<SO_Prerequisite> Prerequisites { get; set; }
        public virtual IEnumerable<SO_Class> Classes { get; set; }
        public virtual IEnumerable<SO_SubgridConstraint> SubgridConstraints { get; set; }
    }
}
