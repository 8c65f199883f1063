/*
 * Holds one archived MRCG-to-class-group link as a serializable pair of IDs: the internal
 * constructor copies both IDs from an Archive_MRCGClassGroup and keeps it, and MRCGClassGroupsData
 * writes them back onto that kept entity, or onto a new one when the parameterless constructor was
 * used.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_MRCGClassGroupsArchive
    {
        Archive_MRCGClassGroup mRCGClassGroups;

        [DataMember]
        public int MRCGID { get; set; }
        [DataMember]
        public int ClassGroupID { get; set; }
        public TDS_MRCGClassGroupsArchive() { }

        internal TDS_MRCGClassGroupsArchive(Archive_MRCGClassGroup mRCGClassGroups)
        {
            this.MRCGID = mRCGClassGroups.MRCGID;
            this.ClassGroupID = mRCGClassGroups.ClassGroupID;
            this.mRCGClassGroups = mRCGClassGroups;
        }

        /// <summary>
        /// Each read overwrites both IDs on the entity, so changing MRCGID or ClassGroupID here
        /// points the link at another row on the next read.
        /// </summary>
        internal Archive_MRCGClassGroup MRCGClassGroupsData
        {
            get
            {
                if (this.mRCGClassGroups == null)
                {
                    this.mRCGClassGroups = new Archive_MRCGClassGroup();
                }
                this.mRCGClassGroups.MRCGID = this.MRCGID;
                this.mRCGClassGroups.ClassGroupID = this.ClassGroupID;
                return this.mRCGClassGroups;
            }
        }
    }
}
