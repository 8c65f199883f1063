/*
 * Holds one line's optional id, number, tag number, code, name, optional tag id and subgrid
 * number, with no behaviour.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Line
    {
        public Guid? LineID { get; set; }
        public int LineNo { get; set; }
        public int LineTagNo { get; set; }
        public string LineCode { get; set; }
        public string LineName { get; set; }
        public Guid? LineTagID { get; set; }
        public int SubgridNo {get;set;}
    }
}
