/*
 * Flat read model of a teacher with person names, load figures, user link and contact lists. Its
 * Projection is an expression tree, not a compiled delegate, so it can be passed to an IQueryable
 * Select and translated by the query provider instead of mapping loaded entities in memory. Each
 * access to Projection builds a new tree.
 */
using System.Linq;

namespace SelteRia.Model
{
    /// <summary>
    /// The entity of the same name lives in DBData.Primary.Model and is referred to there by its
    /// full name in Projection.
    /// </summary>
    public class Teacher
    {
        public int ID { get; set; }
        public int PersonID { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// A string here; Projection trims the stored value and keeps null as null.
        /// </summary>
        public string Gender { get; set; }

        public decimal ProposedLoad { get; set; }
        public decimal ActualLoad { get; set; }
        public decimal? CycleLimit { get; set; }
        public decimal? OverallLimit { get; set; }

        /// <summary>
        /// IsUser and UserID look only at IsDeleted, so unlike the TDS_Teacher Person constructor,
        /// a recycled user still counts.
        /// </summary>
        public bool IsUser { get; set; }
        public int? UserID { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// The three contact sequences come from nested Selects in Projection, so a teacher can
        /// carry zero or more of each.
        /// </summary>
        public System.Collections.Generic.IEnumerable<EmailAddress> Emails { get; set; }
        public System.Collections.Generic.IEnumerable<StreetAddress> Addresses { get; set; }
        /// <summary>
        /// Each number's Type is cast from the stored value to NORLAVEX_Number.NumberType.
        /// </summary>
        public System.Collections.Generic.IEnumerable<PhoneNumber> Numbers { get; set; }

        /// <summary>
        /// Maps a stored teacher with its person's names, e-mail addresses, street addresses,
        /// numbers and users; IsUser and UserID count only users not marked deleted.
        /// </summary>
        public static System.Linq.Expressions.Expression<System.Func<DBData.Primary.Model.Teacher, Teacher>> Projection =>
            teacher => new Teacher
            {
                ID = teacher.TeacherID,
                PersonID = teacher.PersonID,
                Code = teacher.Code,
                Title = teacher.Person.Title,
                FirstName = teacher.Person.FirstName,
                MiddleName = teacher.Person.MiddleName,
                LastName = teacher.Person.LastName,
                Gender = teacher.Person.Gender == null ? null : teacher.Person.Gender.Trim(),
                ProposedLoad = teacher.ProposedLoad,
                ActualLoad = teacher.ActualLoad,
                CycleLimit = teacher.CycleLimit,
                OverallLimit = teacher.OverallLimit,
                IsUser = teacher.Person.Users.Any(b => !b.IsDeleted),
                UserID = teacher.Person.Users.FirstOrDefault(b => !b.IsDeleted).UserID,
                Order = teacher.Order,
                Emails = teacher.Person.PersonEmailAddresses.Select(a => new EmailAddress
                {
                    ID = a.EmailAddressID,
                    Primary = a.EmailAddress.Primary,
                    Address = a.EmailAddress.Address
                }),
                Addresses = teacher.Person.PersonAddresses.Select(a => new StreetAddress
                {
                    ID = a.AddressID,
                    Line1 = a.Address.Line1,
                    Line2 = a.Address.Line2,
                    City = a.Address.City,
                    State = a.Address.State,
                    Country = a.Address.Country,
                    Postcode = a.Address.Postcode
                }),
                Numbers = teacher.Person.PersonNumbers.Select(a => new PhoneNumber
                {
                    ID = a.NumberID,
                    Type = (NORLAVEX_Number.NumberType)a.Number.Type,
                    Number = a.Number.PhoneNumber
                })
            };
    }
}
