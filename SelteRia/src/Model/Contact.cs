/*
 * Describes a person in another person's contact list and builds it from stored rows through an
 * expression, so a LINQ provider can turn the mapping into a query. The names, gender, e-mail
 * addresses, street addresses and numbers are all read through the linked person record.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Model
{
    public class Contact
    {
        public int ID { set; get; }

        public int OwnerID { set; get; }

        public string FirstName { set; get; }

        public string MiddleName { set; get; }

        public string LastName { set; get; }

        /// <summary>
        /// Projection trims it and keeps null as null, so a stored "M  " arrives as "M".
        /// </summary>
        public string Gender { set; get; }

        /// <summary>
        /// Projection does not set this, so contacts read through it have Order 0.
        /// </summary>
        public int Order { set; get; }

        /// <summary>
        /// From Projection there is one entry per linked row of the person, and each entry's ID is
        /// the linked row's ID.
        /// </summary>
        public IEnumerable<EmailAddress> Emails { set; get; }

        public IEnumerable<StreetAddress> Addresses { set; get; }

        public IEnumerable<PhoneNumber> Numbers { set; get; }

        public Contact()
        {
            
        }

        /// <summary>
        /// Maps a stored contact link to the listed person's names, e-mail addresses, street
        /// addresses and numbers, with the person holding the list as OwnerID.
        /// </summary>
        public static System.Linq.Expressions.Expression<System.Func<DBData.Primary.Model.Contact, Contact>> Projection =>
            contact => new Contact
            {
                ID = contact.ContactID,
                OwnerID = contact.OwnerID,
                FirstName = contact.Person.FirstName,
                MiddleName = contact.Person.MiddleName,
                LastName = contact.Person.LastName,
                Gender = contact.Person.Gender == null ? null : contact.Person.Gender.Trim(),
                Emails = contact.Person.PersonEmailAddresses.Select(a => new EmailAddress
                {
                    ID = a.EmailAddressID,
                    Primary = a.EmailAddress.Primary,
                    Address = a.EmailAddress.Address
                }),
                Addresses = contact.Person.PersonAddresses.Select(a => new StreetAddress
                {
                    ID = a.AddressID,
                    Line1 = a.Address.Line1,
                    Line2 = a.Address.Line2,
                    City = a.Address.City,
                    State = a.Address.State,
                    Country = a.Address.Country,
                    Postcode = a.Address.Postcode
                }),
                Numbers = contact.Person.PersonNumbers.Select(a => new PhoneNumber
                {
                    ID = a.NumberID,
                    Type = (NORLAVEX_Number.NumberType)a.Number.Type,
                    Number = a.Number.PhoneNumber
                })
            };
    }
}
