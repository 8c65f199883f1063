using System.Collections.Generic;

namespace SelteRia.Model
{
    /// <summary>
    /// A contact owned by another record, with its emails, addresses and numbers. Order gives the
    /// display position among contacts of the same owner.
    /// </summary>
    public class Contact
    {
        public int ID { set; get; }

        public int OwnerID { set; get; }

        public string FirstName { set; get; }

        public string MiddleName { set; get; }

        public string LastName { set; get; }

        public string Gender { set; get; }

        public int Order { set; get; }

        public IEnumerable<EmailAddress> Emails { set; get; }

        public IEnumerable<StreetAddress> Addresses { set; get; }

        public IEnumerable<PhoneNumber> Numbers { set; get; }

        public Contact()
        {
            
        }
    }
}
