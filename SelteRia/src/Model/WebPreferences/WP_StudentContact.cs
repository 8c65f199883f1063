/*
 * Serializable contact entry holding a contact ID, a display name and an email address. Outside
 * code can set these only through an object initializer within the assembly or from a subclass, as
 * the full WP_Student constructor does.
 */
using System.Runtime.Serialization;

namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_StudentContact
    {
        #region Properties
        
        [DataMember]
        public int ContactID { get; protected internal set; }
        [DataMember]
        public string Name { get; protected internal set; }
        [DataMember]
        public string EmailAddress { get; protected internal set; }

        #endregion

        public WP_StudentContact()
        {

        }
    }
}
