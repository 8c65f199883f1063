/*
 * Describes a student with names, school placement, unit settings and contact details. The static
 * Projection expression builds one from a stored student and its Person: e-mail, street and phone
 * links become nested collections. Several members are never set by Projection: Email,
 * LockLessons, StudyStream, SubmitOrder and the four parent e-mails. Those keep their defaults
 * unless other code sets them.
 */
using static SelteRia.Model.NORLAVEX_Number;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Model;

public class Student
{
    /// <summary>
    /// Projection fills ID from the stored StudentID.
    /// </summary>
    public long ID { get; set; }
    public int PersonID { get; set; }
    public string Code { get; set; }
    public string BOSCode { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string PreferredName { get; set; }
    /// <summary>
    /// Projection trims Gender, so a stored "F " becomes "F"; null stays null. The null check is
    /// written as a conditional because an expression tree does not accept the ?. operator.
    /// </summary>
    public string Gender { get; set; }
    public string YearLevel { get; set; }
    public string RollClass { get; set; }
    public string HomeGroup { get; set; }
    public string House { get; set; }
    public bool IsUser { get; set; }
    public int? UserID { get; set; }
    /// <summary>
    /// Projection fills Order from the stored student's Number.
    /// </summary>
    public int Order { get; set; }
    public bool LockLessons { get; set; }
    public int UnitsToAssign { get; set; }
    public int UnitCutoff { get; set; }
    /// <summary>
    /// These JsonIgnore members are Newtonsoft's, so they are left out of Newtonsoft.Json output.
    /// </summary>
    [JsonIgnore]
    public string StudyStream { get; set; }
    [JsonIgnore]
    public int SubmitOrder { get; set; }
    [JsonIgnore]
    public Guid Key { get; set; }
    public string Email { get; set; }
    public string SpareField1 { get; set; }
    public string SpareField2 { get; set; }
    public string SpareField3 { get; set; }
    [JsonIgnore]
    public string ParentEmail1 { get; set; }
    [JsonIgnore]
    public string ParentEmail2 { get; set; }
    [JsonIgnore]
    public string ParentEmail3 { get; set; }
    [JsonIgnore]
    public string ParentEmail4 { get; set; }
    /// <summary>
    /// In Projection, each entry pairs the link's ID with the Primary flag and address of the
    /// linked e-mail record.
    /// </summary>
    public IEnumerable<EmailAddress> Emails { get; set; }
    public IEnumerable<StreetAddress> Addresses { get; set; }
    /// <summary>
    /// In Projection, the stored number type is cast straight to NumberType, with no check on the
    /// stored value.
    /// </summary>
    public IEnumerable<PhoneNumber> Numbers { get; set; }

    /// <summary>
    /// Maps a stored student with its person's names, e-mail addresses, street addresses, numbers
    /// and users. PreferredName comes from OtherNames; IsUser and UserID count only users not
    /// marked deleted.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.Student, Student>> Projection =>
        student => new Student
        {
            ID = student.StudentID,
            PersonID = student.PersonID,
            Code = student.Code,
            BOSCode = student.BOSCode,
            FirstName = student.Person.FirstName,
            MiddleName = student.Person.MiddleName,
            LastName = student.Person.LastName,
            PreferredName = student.Person.OtherNames,
            Gender = student.Person.Gender == null ? null : student.Person.Gender.Trim(),
            YearLevel = student.YearLevel,
            RollClass = student.RollClass,
            HomeGroup = student.HomeGroup,
            House = student.House,
            UnitsToAssign = student.UnitsToAssign,
            UnitCutoff = student.UnitCutoff,
            Order = student.Number,
            Key = student.Key,
            IsUser = student.Person.Users.Any(b => !b.IsDeleted),
            UserID = student.Person.Users.FirstOrDefault(b => !b.IsDeleted).UserID,
            SpareField1 = student.SpareField1,
            SpareField2 = student.SpareField2,
            SpareField3 = student.SpareField3,
            Emails = student.Person.PersonEmailAddresses.Select(a => new EmailAddress
            {
                ID = a.EmailAddressID,
                Primary = a.EmailAddress.Primary,
                Address = a.EmailAddress.Address
            }),
            Addresses = student.Person.PersonAddresses.Select(a => new StreetAddress
            {
                ID = a.AddressID,
                Line1 = a.Address.Line1,
                Line2 = a.Address.Line2,
                City = a.Address.City,
                State = a.Address.State,
                Country = a.Address.Country,
                Postcode = a.Address.Postcode
            }),
            Numbers = student.Person.PersonNumbers.Select(a => new PhoneNumber
            {
                ID = a.NumberID,
                Type = (NORLAVEX_Number.NumberType)a.Number.Type,
                Number = a.Number.PhoneNumber
            })
        };
}
