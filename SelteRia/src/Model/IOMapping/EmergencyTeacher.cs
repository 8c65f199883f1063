/*
 * Converts emergency-teacher records between the stored data objects and a flat import/export
 * shape. On export, the code loads the person's first address and phone numbers through
 * Business.PersonData and copies them, together with the teacher and record fields, into one
 * object. The list version pairs each record with its teacher by TeacherID. On import, the code
 * checks field lengths and throws InvalidInputException when one is too long. It then builds a new
 * DO_EmergencyTeacher with a freshly created Teacher and Person, plus optional email, address and
 * phone rows stamped with userId. The import list version renumbers Order by position before
 * mapping each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using SelteRia.Model.Users;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// This is the emergency teacher io class
    /// </summary>
    public class EmergencyTeacher
    {
        /// <summary>
        /// This is the emergency teacher ID value
        /// </summary>
        public Guid EmergencyTeacherID { get; set; }
        /// <summary>
        /// This is the code value
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// The firstname value
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// The middlename value
        /// </summary>
        public string MiddleName { get; set; }
        /// <summary>
        /// The lastname value
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// The salutation value
        /// </summary>
        public string Salutation { get; set; }
        /// <summary>
        /// The email value
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// The address value
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// The suburb value
        /// </summary>
        public string Suburb { get; set; }
        /// <summary>
        /// The state value
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// The postcode value
        /// </summary>
        public string Postcode { get; set; }
        /// <summary>
        /// The number version of the postcode value
        /// </summary>
        public int PostcodeNo { get; set; }
        /// <summary>
        /// The phone value
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// The mobile number value
        /// </summary>
        public string Mobile { get; set; }
        /// <summary>
        /// The other phone value
        /// </summary>
        public string OtherPhone { get; set; }
        /// <summary>
        /// The priority order for the teacher
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// The notes value
        /// </summary>
        public string? Notes { get; set; }
        /// <summary>
        /// The sparefield1 value
        /// </summary>
        public string? SpareField1 { get; set; }
        /// <summary>
        /// The sparefield2 value
        /// </summary>
        public string? SpareField2 { get; set; }
        /// <summary>
        /// The sparefield3 value
        /// </summary>
        public string? SpareField3 { get; set; }
        /// <summary>
        /// This is the order value
        /// </summary>
        public int? Order { get; set; }
        /// <summary>
        /// This will map the data to an IO model
        /// </summary>
        /// <param name="data">The data object to map</param>
        /// <param name="userId">The user id</param>
        /// <returns>The task containing the IO model</returns>
        public static async Task<EmergencyTeacher> Map(DO_EmergencyTeacher data, TDS_Teacher teacher, int userId)
        {
            // Only the first address returned for the teacher's person is exported; when the
            // person has none, teacherAddress is null and the address fields below fall back
            // through the null-conditional operators.
            TDS_Address teacherAddress = (await Business.PersonData.GetPersonAddressList(teacher.PersonID, true, userId)).FirstOrDefault();
            // All of the person's numbers are fetched once here; Phone, Mobile and OtherPhone
            // below each take the first number of their type, so extra numbers of the same type
            // are not exported.
            IEnumerable<NORLAVEX_Number> teacherNumbers = await Business.PersonData.GetPersonNumberList(teacher.PersonID, true, userId);
            int postCodeNo = 0;
            // TryParse writes 0 to postCodeNo on failure, so a non-numeric postcode such as "ABC"
            // gives 0, "3000" gives 3000, and a missing address parses the fallback "0" to 0,
            // while Postcode itself stays null in that last case.
            int.TryParse(teacherAddress?.Postcode ?? "0", out postCodeNo);
            // Address is exported from the street line of the first address, or empty without one.
            return new EmergencyTeacher()
            {
                EmergencyTeacherID = data.EmergencyTeacherKey ?? Guid.Empty,
                Code = teacher.Code,
                FirstName = teacher.FirstName,
                MiddleName = teacher.MiddleName,
                LastName = teacher.LastName,
                Salutation = teacher.Title,
                Email = teacher.Email,
                Address = teacherAddress?.Line1 ?? "",
                Suburb = teacherAddress?.City,
                State = teacherAddress?.StateName,
                Postcode = teacherAddress?.Postcode,
                PostcodeNo = postCodeNo,
                Phone = teacherNumbers.Where(p => p.Type.Equals(NORLAVEX_Number.NumberType.Phone)).Select(p => p.PhoneNumber).FirstOrDefault(),
                Mobile = teacherNumbers.Where(p => p.Type.Equals(NORLAVEX_Number.NumberType.Mobile)).Select(p => p.PhoneNumber).FirstOrDefault(),
                OtherPhone = teacherNumbers.Where(p => p.Type.Equals(NORLAVEX_Number.NumberType.Other)).Select(p => p.PhoneNumber).FirstOrDefault(),
                Priority = teacher.Priority,
                Notes = data.Notes,
                SpareField1 = data.SpareField1,
                SpareField2 = data.SpareField2,
                SpareField3 = data.SpareField3,
                Order = data.Order,
            };
        }
        /// <summary>
        /// This will map the data list to an IO model
        /// </summary>
        /// <param name="data">The data object to map</param>
        /// <param name="userId">The user id</param>
        /// <returns>The task containing the IO model</returns>
        public static async Task<IEnumerable<EmergencyTeacher>> Map(IEnumerable<DO_EmergencyTeacher> data, IEnumerable<TDS_Teacher> teachersLookup, int userId)
        {
            List<EmergencyTeacher> result = new List<EmergencyTeacher>();
            // Records are mapped one at a time, each awaited before the next, so the result keeps
            // the input order.
            foreach (DO_EmergencyTeacher item in data)
            {
                // The teacher is found by matching TeacherID in the lookup, and the first match is
                // used if several share the ID.
                result.Add(await Map(item, teachersLookup.Where(p => p.TeacherID == item.TeacherID).FirstOrDefault(), userId));
            }
            return result;
        }
        /// <summary>
        /// This will map the io model to a data model
        /// </summary>
        /// <param name="data">The io model</param>
        /// <param name="schoolId">The school ID</param>
        /// <param name="calendarId">The calendar ID</param>
        /// <param name="userId">The user ID</param>
        /// <returns>The data model</returns>
        public static DO_EmergencyTeacher Map(EmergencyTeacher data, int schoolId, int calendarId, int userId)
        {
            // Salutation and Code are checked before the data object is built, against limits of
            // 15 and 20 characters; both are read without a null check.
            if (data.Salutation.Length > 15)
            {
                throw new InvalidInputException($"The salutation value \"{data.Salutation}\" is greater than 15 characters and cannot be imported");
            }
            if (data.Code.Length > 20)
            {
                throw new InvalidInputException($"The code value \"{data.Code}\" is greater than 20 characters and cannot be imported");
            }
            // A new Teacher with a fresh Guid key and a new Person are always created here rather
            // than linked to an existing teacher, while EmergencyTeacherKey carries the incoming
            // EmergencyTeacherID. A null Order becomes 0.
            DO_EmergencyTeacher result = new DO_EmergencyTeacher()
            {
                CalendarID = calendarId,
                SchoolID = schoolId,
                Teacher = new DBData.Primary.Model.Teacher()
                {
                    Key = Guid.NewGuid(),
                    Priority = data.Priority,
                    Code = data.Code,
                    Person = new DBData.Primary.Model.Person()
                    {
                        FirstName = data.FirstName,
                        MiddleName = data.MiddleName,
                        LastName = data.LastName,
                        Title = data.Salutation,
                        Gender = "N",
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId,
                        SchoolPeople = new SchoolPerson[] {
                            new SchoolPerson(){
                                // Links the new person to the school being imported into, via a
                                // single SchoolPerson row.
                                SchoolID = schoolId
                            }
                        }
                    },
                    CreatedOn =  DatesAndTimes.Now,
                    CreatedBy = userId,
                    EditedOn = DatesAndTimes.Now,
                    EditedBy = userId
                },
                Notes = data.Notes,
                Order = data.Order.HasValue ? data.Order.Value : 0,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now,
                EmergencyTeacherKey = data.EmergencyTeacherID,
                SpareField1 = data.SpareField1,
                SpareField2 = data.SpareField2,
                SpareField3 = data.SpareField3,

            };
            // These limits are checked after the object is built, but before any child rows are
            // added. A failure throws and the partly built result is discarded. A null Notes or
            // spare field gives a null comparison, which is false, so null values pass.
            if (data.Notes?.Length > 2000)
            {
                throw new InvalidInputException($"The notes value \"{data.Notes}\" is greater than 2000 characters and cannot be imported");
            }
            if (data.SpareField1?.Length > 250)
            {
                throw new InvalidInputException($"The SpareField1 value \"{data.SpareField1}\" is greater than 250 characters and cannot be imported");
            }
            if (data.SpareField2?.Length > 250)
            {
                throw new InvalidInputException($"The SpareField2 value \"{data.SpareField2}\" is greater than 250 characters and cannot be imported");
            }
            if (data.SpareField3?.Length > 250)
            {
                throw new InvalidInputException($"The SpareField3 value \"{data.SpareField3}\" is greater than 250 characters and cannot be imported");
            }

            // A null email counts as length 0 and passes the 255-character limit.
            if ((data.Email?.Length ?? 0) > 255)
            {
                throw new InvalidInputException($"The email value \"{data.Email}\" is greater than 255 characters and cannot be imported");
            }
            // The email row is added only for a non-empty value and is marked as the primary
            // address.
            if (data.Email != null && data.Email.Length > 0)
            {
                result.Teacher.Person.PersonEmailAddresses.Add(new DBData.Primary.Model.PersonEmailAddress()
                {
                    EmailAddress = new DBData.Primary.Model.EmailAddress()
                    {
                        Address = data.Email,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId,
                        Primary = true
                    }
                });
            }
            // Address, Suburb and Postcode are all checked before the address row is built, with
            // limits of 100, 40 and 10 characters; State has no length check here.
            if ((data.Address?.Length ?? 0) > 100)
            {
                throw new InvalidInputException($"The address value \"{data.Address}\" is greater than 100 characters and cannot be imported");
            }
            if ((data.Suburb?.Length ?? 0) > 40)
            {
                throw new InvalidInputException($"The city value \"{data.Suburb}\" is greater than 40 characters and cannot be imported");
            }
            if ((data.Postcode?.Length ?? 0) > 10)
            {
                throw new InvalidInputException($"The post code value \"{data.Postcode}\" is greater than 10 characters and cannot be imported");
            }
            // An address row is added whenever Address is non-null, including an empty string.
            if (data.Address != null && data.Address.Length >= 0)
            {
                // Null Suburb or Postcode become empty strings. The state ID is looked up from the
                // State text, and the country is always resolved from "Australia".
                result.Teacher.Person.PersonAddresses.Add(new DBData.Primary.Model.PersonAddress()
                {
                    Address = new DBData.Primary.Model.Address()
                    {
                        Line1 = data.Address ?? "",
                        City = data.Suburb ?? "",
                        State = Business.GeographicData.GetStateID(data.State),
                        Postcode = data.Postcode ?? "",
                        Country = Business.GeographicData.GetCountryID("Australia"),
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId
                    }
                });
            }
            // Each of the three number kinds is checked against 255 characters and then added only
            // when non-empty, so a person gets at most one number row per type.
            if ((data.Phone?.Length ?? 0) > 255)
            {
                throw new InvalidInputException($"The phone number value \"{data.Phone}\" is greater than 255 characters and cannot be imported");
            }
            if (data.Phone != null && data.Phone.Length > 0)
            {
                // The type is stored as the integer value of NumberType.Phone, the same enum value
                // the export mapping filters on when it reads numbers back.
                result.Teacher.Person.PersonNumbers.Add(new PersonNumber()
                {
                    Number = new Number()
                    {
                        Type = (int)NORLAVEX_Number.NumberType.Phone,
                        PhoneNumber = data.Phone,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId
                    }
                });
            }
            if ((data.Mobile?.Length ?? 0) > 255)
            {
                throw new InvalidInputException($"The mobile number value \"{data.Mobile}\" is greater than 255 characters and cannot be imported");
            }
            if (data.Mobile != null && data.Mobile.Length > 0)
            {
                // Stored with the Mobile type, which the export mapping reads back into the Mobile
                // field.
                result.Teacher.Person.PersonNumbers.Add(new PersonNumber()
                {
                    Number = new Number()
                    {
                        Type = (int)NORLAVEX_Number.NumberType.Mobile,
                        PhoneNumber = data.Mobile,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId
                    }
                });
            }
            if ((data.OtherPhone?.Length ?? 0) > 255)
            {
                throw new InvalidInputException($"The other phone number value \"{data.OtherPhone}\" is greater than 255 characters and cannot be imported");
            }
            if (data.OtherPhone != null && data.OtherPhone.Length > 0)
            {
                // Stored with the Other type, which the export mapping reads back into OtherPhone.
                result.Teacher.Person.PersonNumbers.Add(new PersonNumber()
                {
                    Number = new Number()
                    {
                        Type = (int)NORLAVEX_Number.NumberType.Other,
                        PhoneNumber = data.OtherPhone,
                        CreatedOn = DatesAndTimes.Now,
                        CreatedBy = userId,
                        EditedOn = DatesAndTimes.Now,
                        EditedBy = userId
                    }
                });
            }
            // The returned object holds the whole new teacher, person, school link and contact
            // rows in one graph.
            return result;
        }
        /// <summary>
        /// This will map the io model list to a list of the data model
        /// </summary>
        /// <param name="data">The io models</param>
        /// <param name="schoolId">The school ID</param>
        /// <param name="calendarId">The calendar ID</param>
        /// <param name="userId">The user ID</param>
        /// <returns>The list of data models</returns>
        public static IEnumerable<DO_EmergencyTeacher> Map(IEnumerable<EmergencyTeacher> data, int schoolId, int calendarId, int userId)
        {
            // The counter starts at 1, so positions are 1-based.
            int order = 1;
            List<DO_EmergencyTeacher> result = new List<DO_EmergencyTeacher>();
            foreach (EmergencyTeacher item in data)
            {
                // Order is overwritten on the input item itself, and any incoming Order is
                // replaced; three items become 1, 2 and 3 in enumeration order.
                item.Order = order++;
                // Any item that fails validation throws here and stops the whole list, so no
                // partial result is returned.
                result.Add(Map(item, schoolId, calendarId, userId));
            }
            return result;
        }
    }
}
