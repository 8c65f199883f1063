/*
 * Holds one archived student row as a serializable contract and copies it in both directions. The
 * internal constructor copies the entity's columns, keeps the entity, and derives LastName and
 * FullName from the names it copied. StudentsData writes the stored columns back onto that kept
 * entity, or a new one, and returns it; RefreshIds then copies the stored ID back. ToStudent
 * builds a separate object from the current property values and leaves the kept entity alone.
 * TDS_StudentsArchiveOrder carries just an ID and an Order value.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Model.TDArchive
{
    /// <summary>
    /// Data-contract copy of an archived student. ToStudent turns it into a live NORLAVEX_Student.
    /// </summary>
    [DataContract]
    public class TDS_StudentsArchive
    {
        Archive_Student students;
        /// <summary>
        /// Key has no DataMember, so it is not serialized, and nothing here sets it.
        /// </summary>
        public System.Guid Key { get; set; }

        [DataMember, JsonProperty("Id")]
        public int ID { get; set; }
        [DataMember]
        public int TDArchiveID { get; set; }
        [DataMember]
        public string FamilyName { get; set; }
        /// <summary>
        /// LastName and FullName are filled only by the constructor and never written back;
        /// StudentsData stores FamilyName alone.
        /// </summary>
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string FullName { get; set; }
        [DataMember]
        public string PreferredName { get; set; }
        [DataMember]
        public string MiddleName { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string BOSCode { get; set; }
        [DataMember]
        public string Gender { get; set; }
        [DataMember]
        public string RollClass { get; set; }
        [DataMember]
        public string YearLevel { get; set; }
        [DataMember]
        public string House { get; set; }
        [DataMember]
        public string HomeGroup { get; set; }
        [DataMember]
        public string WCSet { get; set; }
        [DataMember]
        public string Email { get; set; }
        /// <summary>
        /// StudentID is text copied to and from the entity's StudentID; ToStudent does not use it.
        /// </summary>
        [DataMember]
        public string StudentID { get; set; }
        [DataMember]
        public string Sparefield1 { get; set; }
        [DataMember]
        public string Sparefield2 { get; set; }
        [DataMember]
        public string Sparefield3 { get; set; }
        [DataMember]
        public int Order { get; set; }
        public TDS_StudentsArchive() { }

        internal TDS_StudentsArchive(Archive_Student students)
        {
            this.ID = students.ID;
            this.TDArchiveID = students.Archive_TDID;
            this.FamilyName = students.FamilyName;
            // LastName is taken from FamilyName.
            this.LastName = students.FamilyName;
            this.FirstName = students.FirstName;
            this.PreferredName = students.PreferredName;
            this.MiddleName = students.MiddleName;
            // Built from the values just copied: FirstName "Jo" and FamilyName "Smith" give "Jo
            // Smith"; a null part concatenates as empty, so a null FirstName gives " Smith".
            this.FullName = this.FirstName + " " + this.FamilyName;
            this.Code = students.Code;
            this.BOSCode = students.BOSCode;
            this.Gender = students.Gender;
            this.RollClass = students.RollClass;
            this.YearLevel = students.YearLevel;
            this.House = students.House;
            this.HomeGroup = students.HomeGroup;
            this.WCSet = students.WCSet;
            this.Email = students.Email;
            this.StudentID = students.StudentID;
            this.Sparefield1 = students.Sparefield1;
            this.Sparefield2 = students.Sparefield2;
            this.Sparefield3 = students.Sparefield3;
            this.Order = students.Order;
            this.students = students;
        }

        /// <summary>
        /// ID, LastName and FullName are not written; a new entity keeps ID 0 until it is stored.
        /// </summary>
        internal Archive_Student StudentsData
        {
            get
            {
                if (this.students == null)
                {
                    this.students = new Archive_Student();
                }
                this.students.Archive_TDID = this.TDArchiveID;
                this.students.FamilyName = this.FamilyName;
                this.students.FirstName = this.FirstName;
                this.students.PreferredName = this.PreferredName;
                this.students.MiddleName = this.MiddleName;
                this.students.Code = this.Code;
                this.students.BOSCode = this.BOSCode;
                this.students.Gender = this.Gender;
                this.students.RollClass = this.RollClass;
                this.students.YearLevel = this.YearLevel;
                this.students.House = this.House;
                this.students.HomeGroup = this.HomeGroup;
                this.students.WCSet = this.WCSet;
                students.Email = Email;
                this.students.StudentID = this.StudentID;
                this.students.Sparefield1 = this.Sparefield1;
                this.students.Sparefield2 = this.Sparefield2;
                this.students.Sparefield3 = this.Sparefield3;
                this.students.Order = this.Order;
                return this.students;
            }
        }
        /// <summary>
        /// Throws NullReferenceException if students was never set by the entity constructor or a
        /// StudentsData read.
        /// </summary>
        internal void RefreshIds()
        {
            this.ID = this.students.ID;
        }
        /// <summary>
        /// Returns a new NORLAVEX_Student on every call, built only from this object's properties;
        /// the kept entity is neither read nor changed.
        /// </summary>
        public NORLAVEX_Student ToStudent()
        {
            NORLAVEX_Student student = new NORLAVEX_Student();

            student.LastName = FamilyName;
            student.FirstName = FirstName;
            student.PreferredName = PreferredName;
            student.MiddleName = MiddleName;
            // Recomputes FullName from FirstName and FamilyName in the same way as the
            // constructor, so values edited after construction are reflected.
            student.FullName = this.FirstName + " " + this.FamilyName;
            student.Code = Code;
            student.BOSCode = BOSCode;
            // Gender goes through ZenvaFen.UtilityMethods.GenderToShort instead of being copied
            // directly.
            student.Gender = ZenvaFen.UtilityMethods.GenderToShort(this.Gender);
            student.RollClass = RollClass;
            student.YearLevel = YearLevel;
            student.House = House;
            student.HomeGroup = HomeGroup;
            student.Email = this.Email;
            // The live student's StudentID is set from this row's integer ID, not from the
            // StudentID text property.
            student.StudentID = this.ID;

            return student;
        }
    }
    /// <summary>
    /// A student row's ID paired with an Order value; it keeps no entity and writes nothing back.
    /// </summary>
    [DataContract]
    public class TDS_StudentsArchiveOrder
    {
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int Order { get; set; }
        public TDS_StudentsArchiveOrder() { }
        internal TDS_StudentsArchiveOrder(int id, int order)
        {
            this.ID = id;
            this.Order = order;
        }
    }
}
