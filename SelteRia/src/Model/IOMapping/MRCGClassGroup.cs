/*
 * Describes the link between one multi roll class group and one class group, with the group and
 * roll class codes, numbers, name and block.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class MRCGClassGroup
    {
        public Guid Key { get; set; }
        public Guid MRCGID { get; set; }
        public Guid ClassGroupID { get; set; }
        public int MRCGNo { get; set; }
        public int RollClassNo { get; set; }
        public string MRCGCode { get; set; }
        public string MRCGName { get; set; }
        public string RollClassCode { get; set; }
        public string RollClassBlock { get; set; }
    }
}
