/*
 * Serializable bundle of a user's profile, with title, other name and gender, the linked User
 * entity, and lists of phone numbers, addresses and e-mail addresses, and no logic of its own.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Email;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_UserProfile
    {
        public TDS_UserProfile()
        {

        }

        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string OtherName { get; set; }
        [DataMember]
        public char? Gender { get; set; }
        [DataMember]
        public int PersonId { get; set; }
        [DataMember]
        public User User { get; set; }
        [DataMember]
        public List<NORLAVEX_Number> Numbers { get; set; }
        [DataMember]
        public List<TDS_Address> Address { get; set; }
        [DataMember]
        public List<TDS_EmailAddress> EmailAddress { get; set; }
    }
}
