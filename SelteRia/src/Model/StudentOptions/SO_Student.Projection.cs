/*
 * Extends the shared Student model with a student's place in a student-options file. Projection
 * builds it in one expression from the database SO_Student row: identity and contact data come
 * from the linked Student and Person, while year level, roll class, home group, house, units,
 * lesson lock and order come from the file's own row. Preferences and do-not-assign entries are
 * nested as model objects, each with its own ID and FileID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SelteRia.Model.StudentOptions
{
    /// <summary>
    /// ID, PersonID, names, contact collections, IsUser, UserID and the spare fields are inherited
    /// from Student. This class adds only the file-specific fields.
    /// </summary>
    public class SO_Student : Student
    {
        public int FileID { get; set; } = 0;
        /// <summary>
        /// StudentID is the linked Student's ID, while the inherited ID holds this row's own ID
        /// narrowed to int.
        /// </summary>
        public long StudentID { get; set; } = 0;
        public int Order { get; set; } = 0;
        public IEnumerable<SO_Preference> Preferences { get; set; } = null;
        public IEnumerable<SO_DoNotAssign> DoNotAssigns { get; set; } = null;
        /// <summary>
        /// Declared static new, so it hides Student.Projection, and calls made through this type
        /// get this mapping. PreferredName is read from Person.OtherNames. Gender is trimmed only
        /// when it is not null. IsUser is true when any non-deleted user exists, and UserID comes
        /// from the first non-deleted user with no ordering applied, so the chosen user is not
        /// fixed when there are several. The phone Type is cast to NORLAVEX_Number.NumberType.
        /// </summary>
        public static new Expression<Func<DBData.Primary.Model.SO_Student, SO_Student>> Projection =>
            student => new SO_Student
            {
                ID = (int)student.ID,
                FileID = student.SO_FileID,
                StudentID = student.StudentID,
                PersonID = student.Student.PersonID,
                Code = student.Student.Code,
                BOSCode = student.Student.BOSCode,
                FirstName = student.Student.Person.FirstName,
                MiddleName = student.Student.Person.MiddleName,
                LastName = student.Student.Person.LastName,
                PreferredName = student.Student.Person.OtherNames,
                Gender = student.Student.Person.Gender == null ? null : student.Student.Person.Gender.Trim(),
                YearLevel = student.YearLevel,
                RollClass = student.RollClass,
                HomeGroup = student.HomeGroup,
                House = student.House,
                UnitsToAssign = student.UnitsToAssign,
                LockLessons = student.LockLessons,
                Order = student.Number,
                IsUser = student.Student.Person.Users.Any(b => !b.IsDeleted),
                UserID = student.Student.Person.Users.FirstOrDefault(b => !b.IsDeleted).UserID,
                SpareField1 = student.Student.SpareField1,
                SpareField2 = student.Student.SpareField2,
                SpareField3 = student.Student.SpareField3,
                Emails = student.Student.Person.PersonEmailAddresses.Select(a => new EmailAddress
                {
                    ID = a.EmailAddressID,
                    Primary = a.EmailAddress.Primary,
                    Address = a.EmailAddress.Address
                }),
                Addresses = student.Student.Person.PersonAddresses.Select(a => new StreetAddress
                {
                    ID = a.AddressID,
                    Line1 = a.Address.Line1,
                    Line2 = a.Address.Line2,
                    City = a.Address.City,
                    State = a.Address.State,
                    Country = a.Address.Country,
                    Postcode = a.Address.Postcode
                }),
                Numbers = student.Student.Person.PersonNumbers.Select(a => new PhoneNumber
                {
                    ID = a.NumberID,
                    Type = (NORLAVEX_Number.NumberType)a.Number.Type,
                    Number = a.Number.PhoneNumber
                }),
                Preferences = student.Preferences.Select(a => new SO_Preference
                {
                    ID = a.ID,
                    FileID = a.SO_FileID,
                    OptionID = a.SO_OptionID,
                    ClassID = a.SO_ClassID,
                    PreferenceNo = a.PreferenceNo
                }),
                DoNotAssigns = student.DoNotAssigns.Select(a => new SO_DoNotAssign
                {
                    ID = a.ID,
                    FileID = a.SO_FileID,
                    OptionID = a.SO_OptionID,
                    ClassID = a.SO_ClassID
                }),
            };
    }
}
