/*
 * A data-contract record that flattens a class code and name and the matching roll class code and
 * name into one row keyed by ID.
 */
using System.Runtime.Serialization;
using Model = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class ClassesArchive_Detail
    {
        #region Public Properties

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string ClassCode { get; set; }
        [DataMember]
        public string ClassName { get; set; }
        [DataMember]
        public string RollClassCode { get; set; }
        [DataMember]
        public string RollClassName { get; set; }


        #endregion Public Properties
    }
}
