/*
 * Plain record linking an option to up to three remote option references held as strings, with
 * option code, name and file name.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public  class Prerequisite
    {
        public Guid PrerequisiteID { get; set; }
        public Guid OptionID { get; set; }
        public int TypeOf { get; set; }
        public string RemoteOptionID1 { get; set; }
        public string RemoteOptionID2 { get; set; }
        public string RemoteOptionID3 { get; set; }
        public string OptionCode { get; set; }
        public string OptionName { get; set; }
        public string FileName { get; set; }
    }
}
