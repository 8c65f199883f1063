using System.Runtime.Serialization;

namespace ZenvaFen.Dependency
{
    /// <summary>
    /// The result of a spreadsheet import with its insert and update counts
    /// </summary>
    [DataContract]
    public class ISpreadsheetImportResult
    {
        /// <summary>
        /// Data-contract members, so DataContractJsonSerializer includes them.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int InsertCount { get; set; }

        [DataMember]
        public int UpdateCount { get; set; }
    }
}
