using System.Linq;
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

        /// <summary>
        /// Query projection of a stored contact link: the contact person's names and contact lists.
        /// </summary>
        public static System.Linq.Expressions.Expression<System.Func<DBData.Primary.Model.Contact, Contact>> Projection => a => new Contact()
        {
            ID = a.ContactID,
            OwnerID = a.OwnerID,
            FirstName = a.Person.FirstName,
            MiddleName = a.Person.MiddleName,
            LastName = a.Person.LastName,
            Gender = a.Person.Gender,
            Emails = a.Person.PersonEmailAddresses.Select(b => new EmailAddress() { ID = b.EmailAddress.ID, Primary = b.EmailAddress.Primary, Address = b.EmailAddress.Address }).ToList(),
            Addresses = a.Person.PersonAddresses.Select(b => new StreetAddress() { ID = b.Address.ID, Line1 = b.Address.Line1, Line2 = b.Address.Line2, City = b.Address.City, State = b.Address.State, Country = b.Address.Country, Postcode = b.Address.Postcode }).ToList(),
            Numbers = a.Person.PersonNumbers.Select(b => new PhoneNumber() { ID = b.Number.ID, Type = (NORLAVEX_Number.NumberType)b.Number.Type, Number = b.Number.PhoneNumber }).ToList(),
        };
    }
}
