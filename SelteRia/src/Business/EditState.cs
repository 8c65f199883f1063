/*
 * Data-contract struct pairing a last-edit timestamp with a record count for serialization.
 */
using System.Runtime.Serialization;

namespace SelteRia.Business
{
    [DataContract]
    public struct EditState
    {
        [DataMember]
        public System.DateTime LastEdit;
        [DataMember]
        public int NumberOfRecords;
    }
}
