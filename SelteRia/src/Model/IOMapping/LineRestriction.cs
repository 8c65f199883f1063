/*
 * Pairs an option id with a line id and carries no other data.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class LineRestriction
    {
        public Guid OptionID { get; set; }
        public Guid LineID { get; set; }
    }
}
