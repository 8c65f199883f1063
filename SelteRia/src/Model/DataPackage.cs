/*
 * Pairs a name with a byte payload as a two-member serializable contract.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model
{
    [DataContract]
    public class DataPackage
    {
        [DataMember]
        public string Name { set; get; }

        [DataMember]
        public byte[] Data { set; get; }
        public DataPackage()
        {
            
        }
    }
}
