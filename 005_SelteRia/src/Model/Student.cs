using static SelteRia.Model.NORLAVEX_Number;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Model;

/// <summary>
/// Student record. Members marked JsonIgnore are left out of Newtonsoft.Json output and ignored on
/// input, so clients never send or see them.
/// </summary>
public class Student
{
    public long ID { get; set; }
    public int PersonID { get; set; }
    public string Code { get; set; }
    public string BOSCode { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string PreferredName { get; set; }
    public string Gender { get; set; }
    public string YearLevel { get; set; }
    public string RollClass { get; set; }
    public string HomeGroup { get; set; }
    public string House { get; set; }
    public bool IsUser { get; set; }
    public int? UserID { get; set; }
    /// <summary>
    /// Sort position of the student in lists.
    /// </summary>
    public int Order { get; set; }
    public bool LockLessons { get; set; }
    public int UnitsToAssign { get; set; }
    public int UnitCutoff { get; set; }
    [JsonIgnore]
    public string StudyStream { get; set; }
    [JsonIgnore]
    public int SubmitOrder { get; set; }
    /// <summary>
    /// Key kept on the server only, since it is never serialised.
    /// </summary>
    [JsonIgnore]
    public Guid Key { get; set; }
    public string Email { get; set; }
    public string SpareField1 { get; set; }
    public string SpareField2 { get; set; }
    public string SpareField3 { get; set; }
    /// <summary>
    /// Parent emails are hidden from JSON. The list a client sees is Emails.
    /// </summary>
    [JsonIgnore]
    public string ParentEmail1 { get; set; }
    [JsonIgnore]
    public string ParentEmail2 { get; set; }
    [JsonIgnore]
    public string ParentEmail3 { get; set; }
    [JsonIgnore]
    public string ParentEmail4 { get; set; }
    /// <summary>
    /// Collections may be null when not loaded.
    /// </summary>
    public IEnumerable<EmailAddress> Emails { get; set; }
    public IEnumerable<StreetAddress> Addresses { get; set; }
    public IEnumerable<PhoneNumber> Numbers { get; set; }

    /// <summary>
    /// Query projection of a stored student with the person's names, contact lists and login.
    /// </summary>
    public static System.Linq.Expressions.Expression<Func<DBData.Primary.Model.Student, Student>> Projection => a => new Student()
    {
        ID = a.StudentID,
        PersonID = a.PersonID,
        Code = a.Code,
        BOSCode = a.BOSCode,
        FirstName = a.Person.FirstName,
        MiddleName = a.Person.MiddleName,
        LastName = a.Person.LastName,
        Gender = a.Person.Gender,
        YearLevel = a.YearLevel,
        RollClass = a.RollClass,
        HomeGroup = a.HomeGroup,
        House = a.House,
        IsUser = a.Person.Users.Any(b => !b.RecycledOn.HasValue),
        UserID = a.Person.Users.Where(b => !b.RecycledOn.HasValue).Select(b => (int?)b.UserID).FirstOrDefault(),
        UnitsToAssign = a.UnitsToAssign,
        UnitCutoff = a.UnitCutoff,
        Key = a.Key,
        Email = a.Person.PersonEmailAddresses.OrderByDescending(b => b.EmailAddress.Primary).Select(b => b.EmailAddress.Address).FirstOrDefault(),
        SpareField1 = a.SpareField1,
        SpareField2 = a.SpareField2,
        SpareField3 = a.SpareField3,
        Emails = a.Person.PersonEmailAddresses.Select(b => new EmailAddress() { ID = b.EmailAddress.ID, Primary = b.EmailAddress.Primary, Address = b.EmailAddress.Address }).ToList(),
        Addresses = a.Person.PersonAddresses.Select(b => new StreetAddress() { ID = b.Address.ID, Line1 = b.Address.Line1, Line2 = b.Address.Line2, City = b.Address.City, State = b.Address.State, Country = b.Address.Country, Postcode = b.Address.Postcode }).ToList(),
        Numbers = a.Person.PersonNumbers.Select(b => new PhoneNumber() { ID = b.Number.ID, Type = (NORLAVEX_Number.NumberType)b.Number.Type, Number = b.Number.PhoneNumber }).ToList(),
    };
}
