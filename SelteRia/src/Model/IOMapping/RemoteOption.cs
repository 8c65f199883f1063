/*
 * Plain record giving an option's identifiers, code and name together with a file path.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class RemoteOption
    {
        public Guid RemoteOptionID { get; set; }
        public Guid OptionID { get; set; }
        public string OptionCode { get; set; }
        public string OptionName { get; set; }
        public string FilePath { get; set; }
    }
}
