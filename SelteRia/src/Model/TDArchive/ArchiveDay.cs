/*
 * A data-contract record for one day row tied to an archive through Archive_TDID, carrying its own
 * ID, a Code, a Name and an Order position.
 */
using System.Runtime.Serialization;
using Model = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class ArchiveDay
    {
        #region Public Properties

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int Archive_TDID { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Order { get; set; }

        #endregion Public Properties
    }
}
