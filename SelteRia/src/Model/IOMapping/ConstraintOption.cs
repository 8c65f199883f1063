/*
 * Pairs a constraint ID with an option ID, both as Guids.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class ConstraintOption
    {
        public Guid ConstraintID { get; set; }
        public Guid OptionID { get; set; }
    }
}
