/*
 * Links an option to a line and carries a constraint note for that pair.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class LineJoin
    {
        public Guid OptionID { get; set; }
        public Guid LineID { get; set; }
        public string LineConstraintNote { get; set; }
    }
}
