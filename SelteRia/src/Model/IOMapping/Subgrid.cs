/*
 * Holds a subgrid number with a line name, line number and Guid, and has no behaviour.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Subgrid
    {
        public int SubGridNo { get; set; }
        public string LineName { get; set; }
        public int LineNo { get; set; }
        public Guid MyGuid { get; set; }
    }
}
