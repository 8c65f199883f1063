/*
 * Maps teacher archive data between stored teacher records and a flat Daily_TeacherArchive object.
 * Going in, each Archive_Teacher row is paired with a TDS_Teacher from a lookup, and the flat
 * object is filled from that teacher. Going out, one flat object expands into an Archive_Teacher
 * holding a new Teacher. That Teacher carries a Person with email and phone entries, a school link
 * on both person and teacher, and a new User with a generated salt and pending password. The list
 * overloads keep input order and build new lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping;

using Teacher = SelteRia.DBData.Primary.Model.Teacher;
using EmailAddress = SelteRia.DBData.Primary.Model.EmailAddress;
using User = SelteRia.DBData.Primary.Model.User;

/// <summary>
/// Code, Eligible, Priority, Uncounted, CycleLimit, OverallLimit, Phone, Mobile and OtherPhone are
/// not declared here and come from TeacherDetail or its bases. The three spare fields are plain
/// strings copied through unchanged in both directions.
/// </summary>
public class Daily_TeacherArchive : TeacherDetail
{
    public Guid TeacherID { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string Salutation { get; set; }
    public string Email { get; set; }
    public int DaysUnavailable { get; set; }
    public int PeriodsUnavailable { get; set; }
    public int ProposedAllotment { get; set; }
    public int ProposedLoad { get; set; }
    public bool ConsecutivePeriods { get; set; }
    public int ActualLoad { get; set; }
    public int FinalLoad { get; set; }
    public int MaxYardDutyLoad { get; set; }
    public bool PeriodsOff { get; set; }
    public string SpareField1 { get; set; }
    public string SpareField2 { get; set; }
    public string SpareField3 { get; set; }

    /// <summary>
    /// The data argument is not read; every value comes from teacher, so a null teacher throws.
    /// A null CycleLimit or OverallLimit maps to 0. Mobile and OtherPhone
    /// always come out null.
    /// </summary>
    public static Daily_TeacherArchive Map(Archive_Teacher data, TDS_Teacher teacher)
    {
        // Salutation is filled from Title, and the reverse map writes it back to Person.Title, so
        // the two names carry one value.
        return new()
        {
            TeacherID = teacher.TeacherKey,
            Code = teacher.Code,
            ProposedLoad = (int) teacher.ProposedLoad,
            ProposedAllotment = teacher.ProposedAllotment,
            DaysUnavailable = teacher.DaysUnavailable,
            PeriodsUnavailable = teacher.PeriodsUnavailable,
            MaxYardDutyLoad = (int) teacher.MaxYDLoad,
            ActualLoad = (int) teacher.ActualLoad,
            FinalLoad = (int) teacher.FinalLoad,
            PeriodsOff = teacher.PeriodsOff,
            ConsecutivePeriods = teacher.ConsecutivePeriods,
            Eligible = teacher.Eligible,
            Priority = teacher.Priority,
            Uncounted = (int) teacher.Uncounted,
            CycleLimit = (int) teacher.CycleLimit.GetValueOrDefault(),
            OverallLimit = (int) teacher.OverallLimit.GetValueOrDefault(),
            FirstName = teacher.FirstName,
            MiddleName = teacher.MiddleName,
            LastName = teacher.LastName,
            Salutation = teacher.Title,
            Email = teacher.Email,
            Mobile = null,
            OtherPhone = null,
            SpareField1 = teacher.SpareField1,
            SpareField2 = teacher.SpareField2,
            SpareField3 = teacher.SpareField3
        };
    }

    /// <summary>
    /// Matches each archive row to the first teacher with the same TeacherID. A row with no match is
    /// skipped, so the other rows are still mapped.
    /// </summary>
    public static IEnumerable<Daily_TeacherArchive> Map(IEnumerable<Archive_Teacher> data, IEnumerable<TDS_Teacher> teachersLookup)
    {
        var result = new List<Daily_TeacherArchive>();
        foreach (var item in data)
        {
            // The match is on TDS_Teacher.TeacherID, but the mapped TeacherID is taken from
            // TeacherKey. Each row scans the whole lookup, so n rows against m teachers cost up to
            // n×m comparisons.
            var teacher = teachersLookup.Where(p => p.TeacherID == item.TeacherID).FirstOrDefault();
            if (teacher is null) continue;
            result.Add(Map(item, teacher));
        }
        
        return result;
    }

    /// <summary>
    /// Builds a new object graph rather than updating an existing one: Teacher, Person, contact
    /// entries, User and both school links are all new. Each is stamped with userId and
    /// DatesAndTimes.Now. Code, loads, limits and spare fields are copied straight across.
    /// </summary>
    public static Archive_Teacher Map(Daily_TeacherArchive data, int schoolId, int dofId, int userId)
    {
        // TeacherKey takes TeacherID as given, while Teacher.Key gets a fresh Guid when TeacherID
        // is Guid.Empty, so in that case the two keys differ. The person's Gender is always set to
        // the fixed value N.
        var result = new Archive_Teacher()
        {
            TeacherKey = data.TeacherID,
            Teacher = new Teacher()
            {
                Code = data.Code,
                ProposedLoad = data.ProposedLoad,
                ProposedAllotment = data.ProposedAllotment,
                DaysUnavailable = data.DaysUnavailable,
                PeriodsUnavailable = data.PeriodsUnavailable,
                MaxYDLoad = data.MaxYardDutyLoad,
                ActualLoad = data.ActualLoad,
                FinalLoad = data.FinalLoad,
                PeriodsOff = data.PeriodsOff,
                ConsecutivePeriods = data.ConsecutivePeriods,
                Eligible = data.Eligible,
                Priority = data.Priority,
                Uncounted = data.Uncounted,
                CycleLimit = data.CycleLimit,
                OverallLimit = data.OverallLimit,
                SpareField1 = data.SpareField1,
                SpareField2 = data.SpareField2,
                SpareField3 = data.SpareField3,
                Person = new Person()
                {
                    FirstName = data.FirstName,
                    MiddleName = data.MiddleName,
                    LastName = data.LastName,
                    Title = data.Salutation,
                    Gender = "N",
                    CreatedOn = DatesAndTimes.Now,
                    CreatedBy = userId,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = userId
                },
                Key = data.TeacherID == Guid.Empty ? Guid.NewGuid() : data.TeacherID,
               
                
                
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = userId,
                EditedOn = DatesAndTimes.Now,
                EditedBy = userId
            },
            
        };

        // An email is added only when non-null and non-empty, and the single address is flagged
        // Primary. Whitespace-only text still counts as present, since only Length is checked.
        if (data.Email != null && data.Email.Length > 0)
        {
            result.Teacher.Person.PersonEmailAddresses.Add
            (
                new PersonEmailAddress()
                {
                    EmailAddress = new EmailAddress()
                    {
                        Address = data.Email,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId,
                        Primary = true
                    }
                }
            );
        }

        // Phone, Mobile and OtherPhone each become a separate PersonNumber, added in that order
        // when non-empty. Nothing set on the Number records which of the three fields it came
        // from, so a teacher with all three gets three entries.
        if (data.Phone != null && data.Phone.Length > 0)
        {
            result.Teacher.Person.PersonNumbers.Add
            (
                new PersonNumber()
                {
                    Number = new Number()
                    {
                        PhoneNumber = data.Phone,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId
                    }
                }
            );
        }

        if (data.Mobile != null && data.Mobile.Length > 0)
        {
            result.Teacher.Person.PersonNumbers.Add
            (
                new PersonNumber()
                {
                    Number = new Number()
                    {
                        PhoneNumber = data.Mobile,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId
                    }
                }
            );
        }

        if (data.OtherPhone != null && data.OtherPhone.Length > 0)
        {
            result.Teacher.Person.PersonNumbers.Add
            (
                new PersonNumber()
                {
                    Number = new Number()
                    {
                        PhoneNumber = data.OtherPhone,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId
                    }
                }
            );
        }

        // Links the person to the school given by schoolId; the teacher gets the same school
        // through SchoolTeachers below.
        result.Teacher.Person.SchoolPeople.Add
        (
            new()
            {
                SchoolID = schoolId
            }
        );

        // The username joins schoolId and TeacherID: school 12 gives "12-T" followed by the Guid
        // in its 36-character hyphenated form. Password starts empty. The salt uses BCrypt
        // revision 2b with work factor 11, which is 2^11 rounds.
        var user = new User()
        {
            Username = $"{schoolId}-T{data.TeacherID}",
            Password = string.Empty,
            PasswordSalt = BCrypt.Net.BCrypt.GenerateSalt(11, 'b'),
            CreatedOn = DatesAndTimes.Now,
            CreatedBy = userId,
            EditedOn = DatesAndTimes.Now,
            EditedBy = userId
        };

        // The pending password is 12 bytes from the cryptographic random generator.
        // Convert.ToHexString writes them as 24 uppercase hex characters. It is held apart from
        // Password, which stays empty here.
        user.PendingUserPassword = new()
        {
            Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(12))
        };

        result.Teacher.Person.Users.Add(user);

        // Links the teacher itself to the same school, alongside the person's SchoolPeople entry.
        result.Teacher.SchoolTeachers.Add
        (
            new()
            {
                SchoolID = schoolId
            }
        );

        return result;
    }

    /// <summary>
    /// Every item is mapped, including ones whose TeacherID is empty, and each gets its own User
    /// with its own salt and pending password.
    /// </summary>
    public static IEnumerable<Archive_Teacher> Map(IEnumerable<Daily_TeacherArchive> data, int schoolId, int dofId, int userId)
    {
        var result = new List<Archive_Teacher>();

        foreach (var item in data)
        {
            result.Add(Map(item, schoolId, dofId, userId));
        }

        return result;
    }
}
