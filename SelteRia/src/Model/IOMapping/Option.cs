/*
 * Describes an option for a subject: its id, code and name, subgrid, numbers of lessons, lines and
 * teachers, an auto-create flag, a prerequisite type, and notes on line and subgrid constraints.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Option
    {
        public Guid OptionID { get; set; }
        public Guid SubjectID { get; set; }
        public string OptionCode { get; set; }
        public string OptionName { get; set; }
        public int SubgridNo { get; set; }
        public int NoLessons { get; set; }
        public int NoLines { get; set; }
        public int NoTeachers { get; set; }
        public bool AutoCreate { get; set; }
        public int PrerequisiteType { get; set; }
        public string LineConstraintNote { get; set; }
        public string SubgridConstraintsNote { get; set; }
    }
}
