using System.Linq;
namespace SelteRia.Model
{
    /// <summary>
    /// Plain transfer shape for a teacher, flattened with person name fields and contact lists. It
    /// carries no serialisation attributes and no change tracking.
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
        public string Gender { get; set; }

        public decimal ProposedLoad { get; set; }
        public decimal ActualLoad { get; set; }
        public decimal? CycleLimit { get; set; }
        public decimal? OverallLimit { get; set; }

        /// <summary>
        /// IsUser and UserID are separate fields, and nothing shown here keeps them consistent.
        /// </summary>
        public bool IsUser { get; set; }
        public int? UserID { get; set; }
        public int Order { get; set; }

        public System.Collections.Generic.IEnumerable<EmailAddress> Emails { get; set; }
        public System.Collections.Generic.IEnumerable<StreetAddress> Addresses { get; set; }
        public System.Collections.Generic.IEnumerable<PhoneNumber> Numbers { get; set; }

        /// <summary>
        /// Query projection of a stored teacher with the person's names, contact lists and login.
        /// </summary>
        public static System.Linq.Expressions.Expression<System.Func<DBData.Primary.Model.Teacher, Teacher>> Projection => a => new Teacher()
        {
            ID = a.TeacherID,
            PersonID = a.PersonID,
            Code = a.Code,
            Title = a.Person.Title,
            FirstName = a.Person.FirstName,
            MiddleName = a.Person.MiddleName,
            LastName = a.Person.LastName,
            Gender = a.Person.Gender,
            ProposedLoad = a.ProposedLoad,
            ActualLoad = a.ActualLoad,
            CycleLimit = a.CycleLimit,
            OverallLimit = a.OverallLimit,
            IsUser = a.Person.Users.Any(b => !b.RecycledOn.HasValue),
            UserID = a.Person.Users.Where(b => !b.RecycledOn.HasValue).Select(b => (int?)b.UserID).FirstOrDefault(),
            Order = a.Order,
            Emails = a.Person.PersonEmailAddresses.Select(b => new EmailAddress() { ID = b.EmailAddress.ID, Primary = b.EmailAddress.Primary, Address = b.EmailAddress.Address }).ToList(),
            Addresses = a.Person.PersonAddresses.Select(b => new StreetAddress() { ID = b.Address.ID, Line1 = b.Address.Line1, Line2 = b.Address.Line2, City = b.Address.City, State = b.Address.State, Country = b.Address.Country, Postcode = b.Address.Postcode }).ToList(),
            Numbers = a.Person.PersonNumbers.Select(b => new PhoneNumber() { ID = b.Number.ID, Type = (NORLAVEX_Number.NumberType)b.Number.Type, Number = b.Number.PhoneNumber }).ToList(),
        };
    }
}
