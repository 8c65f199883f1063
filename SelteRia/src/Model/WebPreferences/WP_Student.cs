/*
 * Combines a WP_Student record with its student, person, receipt, preference and contact data into
 * one Student-derived model. The full constructor pulls names, phone numbers, email and user ID
 * from the person. For home group, house, roll class, year level, unit cutoff, status and
 * prerequisite breaches, it prefers the WP_Student column and falls back to the student or person
 * value. The student and person records are kept for RefreshIDs and ToStudent. ToData builds a new
 * WP_Student record from the current values and stamps the requestor and the current UTC time as
 * both creator and editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Email;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using static SelteRia.Model.NORLAVEX_Number;
using WP_Student_Data = SelteRia.DBData.Primary.Model.WP_Student;
using Student_Data = SelteRia.DBData.Primary.Model.Student;
using Person_Data = SelteRia.DBData.Primary.Model.Person;
using WP_Receipt_Data = SelteRia.DBData.Primary.Model.WP_Receipt;
using WP_Preference_Data = SelteRia.DBData.Primary.Model.WP_Preference;

namespace SelteRia.Model.WebPreferences
{
    public class WP_Student : Student
    {
        #region Fields

        /// <summary>
        /// Left null by the full constructor, together with a false loaded flag.
        /// </summary>
        protected TDS_EmailAddress _primaryEmailAddress;
        /// <summary>
        /// Being readonly, this flag can be set only in a constructor; the parameterless
        /// constructor leaves it false.
        /// </summary>
        protected readonly bool _primaryEmailAddressLoaded;
        /// <summary>
        /// The student and person records that RefreshIDs and ToStudent read from; they are null
        /// after the parameterless constructor.
        /// </summary>
        protected Student_Data student;
        protected Person_Data person;

        #endregion

        public int FileID { get; set; }
        public int? UserID { get; set; }
        public bool? ConfirmationRequired { get; set; }
        public List<WP_Receipt> Receipts { get; set; }
        public List<WP_StudentContact> StudentContacts { get; protected internal set; }
        public int? CheckedOutBy { get; set; }
        public DateTime? CheckedOutOn { get; set; }

        /// <summary>
        /// Only Receipts is initialised, so StudentContacts and the kept student and person records
        /// stay null.
        /// </summary>
        public WP_Student()
        {
            this.Receipts = new List<WP_Receipt>();
        }

        /// <summary>
        /// All of person, student and data must be non-null, and person's email, number and user
        /// collections must be loaded, because each one is read without a null check. contacts must
        /// also be non-null, since it is passed to ToList. preferences must be non-null whenever
        /// receipts is.
        /// </summary>
        public WP_Student(
            WP_Student_Data data,
            Student_Data student,
            Person_Data person,
            IEnumerable<WP_Receipt_Data> receipts,
            IEnumerable<WP_Preference_Data> preferences,
            IEnumerable<WP_StudentContact> contacts)
        {
            this.Title = person.Title;
            this.FirstName = person.FirstName;
            this.LastName = person.LastName;
            this.PreferredName = person.OtherNames;
            this.MiddleName = person.MiddleName;
            this.Gender = person.Gender.GenderToShort();
            // Puts primary addresses first and takes the first one's address, or an empty string
            // when there is none. The default-email block below sets Email again using only
            // addresses that are not recycled.
            this.Email = person.PersonEmailAddresses
                .OrderBy(a => a.EmailAddress.Primary ? 0 : 1)
                .Select(a => a.EmailAddress)
                .FirstOrDefault()?.Address ?? "";
            // Takes the first linked number of type Phone, in the order the collection holds them,
            // and gives an empty string when no such number exists. Mobile is picked the same way
            // using the Mobile type.
            this.Phone = person.PersonNumbers
                .Where(a => a.Number?.Type == (int)NumberType.Phone)
                .Select(a => a.Number)
                .FirstOrDefault()?.PhoneNumber ?? "";
            this.Mobile = person.PersonNumbers
                .Where(a => a.Number?.Type == (int)NumberType.Mobile)
                .Select(a => a.Number)      
                .FirstOrDefault()?.PhoneNumber ?? "";
            // Falls through each null: the WP_Student value, then the person's value, then false.
            this.Status = data.Status ?? person.Status ?? false;
            this.IsDirty = false;
            // The middle name is inserted only when it is non-empty, so Ann, Marie, Lee gives "Ann
            // Marie Lee", while a null or empty middle name gives "Ann Lee".
            FullName = $"{FirstName}{(MiddleName != null && MiddleName.Length > 0 ? $" {MiddleName}" : string.Empty)} {LastName}";
            Key = student.Key;
            StudentID = student.StudentID;
            PersonID = student.PersonID;
            Code = student.Code;
            this.BOSCode = student.BOSCode;
            // With ??, only a null WP_Student value falls back to the student, so an empty string
            // here is kept.
            this.HomeGroup = data.HomeGroup ?? student.HomeGroup;
            this.House = data.House ?? student.House;
            this.RollClass = data.RollClass ?? student.RollClass;
            // Unlike the fields above, an empty year level also falls back: "" on the WP_Student
            // record with "10" on the student gives "10".
            this.YearLevel = string.IsNullOrEmpty(data.YearLevel) ? student.YearLevel : data.YearLevel;
            this.UnitCutoff = data.UnitCutoff ?? student.UnitCutoff;
            this.UnitsToAssign = student.UnitsToAssign;
            Number = student.Number;
            // This is the only breach flag the WP_Student record can override; the gender, unit
            // and minimum-preference flags always come from the student.
            AllowPrerequisiteBreaches = data.AllowPrerequisiteBreaches ?? student.AllowPrerequisiteBreaches;
            AllowGenderBreaches = student.AllowGenderBreaches;
            AllowUnitBreaches = student.AllowUnitBreaches;
            AllowMinPreferenceBreaches = student.AllowMinPreferenceBreaches;
            Key = student.Key;
            SpareField1 = student.SpareField1;
            SpareField2 = student.SpareField2;
            SpareField3 = student.SpareField3;
            // Uses the first linked user that is neither recycled nor deleted, and stays null when
            // there is none.
            UserID = person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID;

            // Get default email
            if (person.PersonEmailAddresses.Where(p => p.RecycledOn == null).Any())
            {
                // Sorting by Primary in descending order puts true first, so a primary address
                // wins over others. Single cannot throw here because Take(1) runs on a set the Any
                // check has already found non-empty.
                var defaultMail = person.PersonEmailAddresses
                    .Where(p => p.RecycledOn == null)
                    .OrderByDescending(p => p.EmailAddress.Primary)
                    .Select(p => p.EmailAddress)
                    .Take(1)
                    .Single();
                DefaultEmailID = defaultMail.ID;
                this.Email = defaultMail.Address;
            }
            else
            {
                // With no address that is not recycled, the ID falls back to 0 and the address to
                // an empty string.
                DefaultEmailID = 0;
                this.Email = string.Empty;
            }

            _primaryEmailAddress = null;
            _primaryEmailAddressLoaded = false;

            this.student = student;
            this.person = person;
            // Receipts is created fresh because this constructor does not chain to the
            // parameterless one.
            this.Receipts = new List<WP_Receipt>();
            this.ID = data.ID;
            this.FileID = data.WP_FileID;
            this.ConfirmationRequired = data.ConfirmationRequired;
            // The contacts are copied into a list, so later changes to the source sequence do not
            // reach the list.
            this.StudentContacts = contacts.ToList();
            this.CheckedOutOn = data.CheckedOutOn;
            this.CheckedOutBy = data.CheckedOutBy;

            // A null receipts argument leaves Receipts empty. Each receipt gets only the
            // preferences whose WP_ReceiptID equals its ID, along with its parent confirmations.
            if (receipts != null)
                foreach (var item in receipts)
                {
                    this.Receipts.Add(new WP_Receipt(item, preferences.Where(a => a.WP_ReceiptID == item.ID).ToArray(), item.WP_ParentConfirmations));
                }
        }

        /// <summary>
        /// Relies on Student, Person and the receipts with their preferences being loaded. Contacts
        /// come from the person's contacts as loaded, but for a recycled, deleted or archived
        /// contact person (as the contact lists read them), each with its default email as the
        /// student's.
        /// </summary>
        public WP_Student(WP_Student_Data data)
            : this(data, data.Student, data.Student.Person, data.WP_Receipts, data.WP_Receipts.SelectMany(a => a.WP_Preferences),
                  data.Student.Person.Contacts.Where(c => !c.Person.RecycledOn.HasValue && !c.Person.IsDeleted && !c.Person.IsArchived).Select(c => new WP_StudentContact { ContactID = c.ContactID, Name = $"{c.Person.FirstName} {c.Person.LastName}",
                      EmailAddress = c.Person.PersonEmailAddresses.Where(p => p.RecycledOn == null).OrderByDescending(p => p.EmailAddress.Primary).Select(p => p.EmailAddress.Address).FirstOrDefault() ?? "" }))
        {
        }

        #region Properties

        public string Title { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public bool Status { get; set; }
        public bool IsDirty { get; set; }
        public string FullName { get; }
        public long StudentID { get; set; }
        public int Number { get; set; }
        public bool AllowPrerequisiteBreaches { get; set; }
        public bool AllowGenderBreaches { get; set; }
        public bool AllowUnitBreaches { get; set; }
        public bool AllowMinPreferenceBreaches { get; set; }
        public int DefaultEmailID { get; set; }

        #endregion

        /// <summary>
        /// Reads the person ID from the kept person record, so a person ID assigned to that record
        /// after construction shows up here. It needs the full constructor to have run.
        /// </summary>
        public void RefreshIDs()
        {
            PersonID = person.ID;
        }

        /// <summary>
        /// The cast returns this same object and does not copy it. Setting ID to the student's
        /// StudentID therefore also replaces this object's WP_Student ID, which the constructor had
        /// set from data.ID.
        /// </summary>
        public Student ToStudent()
        {
            var s = (Student)this;
            s.ID = student.StudentID;
            s.PersonID = person.ID;

            return s;
        }

        /// <summary>
        /// Builds a new record on every call. StudentID is narrowed to int, and both the created
        /// and edited stamps get requestorId and the current UTC time.
        /// </summary>
        public WP_Student_Data ToData(int requestorId)
        {
            return new WP_Student_Data
            {
                ID = this.ID,
                StudentID = (int)StudentID,
                WP_FileID = FileID,
                ConfirmationRequired = ConfirmationRequired,
                HomeGroup = HomeGroup,
                House = House,
                RollClass = RollClass,
                YearLevel = YearLevel,
                UnitCutoff = UnitCutoff,
                Status = Status,
                AllowPrerequisiteBreaches = AllowPrerequisiteBreaches,
                CheckedOutOn = CheckedOutOn,
                CheckedOutBy = CheckedOutBy,
                CreatedBy = requestorId,
                CreatedOn = DateTime.UtcNow,
                EditedBy = requestorId,
                EditedOn = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Query projection through the record constructor; the student, person and receipts come
        /// from the query's includes.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<WP_Student_Data, WP_Student>> LoadModel => a => new WP_Student(a);
    }
}
