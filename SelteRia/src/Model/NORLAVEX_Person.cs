/*
 * Wraps a person database record as a serialisable entity with change tracking, and serves as the
 * shared base for concrete person types. Constructors copy values from a database Person, from one
 * of several log row types, or from a teacher details stored-procedure result, then clear the
 * dirty flag. Property setters mark the entity dirty when a value changes, while UpdateDetails
 * copies name and gender fields without touching that flag. PersonData pushes the current values
 * back into the wrapped record, creating one if none is held, and RefreshIds reloads the mapped
 * fields from that same record.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using UtilityMethod = ZenvaFen.UtilityMethods;
using System.Text.Json.Serialization;

namespace SelteRia.Model
{
    /// <summary>
    /// Only members marked DataMember are serialised by the data contract serializer, so the
    /// backing fields, IsDirty, PersonData and HasPerson are left out.
    /// </summary>
    [DataContract]
    public abstract class NORLAVEX_Person
    {
        /// <summary>
        /// Set by every tracked property setter once an assigned value differs from the stored one,
        /// and never cleared by those setters; it is set back to false only by constructors and
        /// RefreshIds.
        /// </summary>
        protected bool _IsDirty;

        internal bool IsDirty => _IsDirty;

        /// <summary>
        /// Forces the flag on without changing any value; nothing public clears it again.
        /// </summary>
        public void SetDirty()
        {
            this._IsDirty = true;
        }

        /// <summary>
        /// Private Data accessed by constructor, deserialiser, and IDs from SPs
        /// </summary>
        protected SelteRia.DBData.Primary.Model.Person person;
        /// <summary>
        /// Backing fields for the tracked properties; constructors and RefreshIds write them
        /// directly, so those assignments bypass the dirty check.
        /// </summary>
        protected int _ID;
        protected string _Title;
        protected string _FirstName;
        protected string _LastName;
        protected string _PreferredName;
        protected string _MiddleName;

        protected string _Gender;
        protected byte[] _ProfilePictureFile;
        protected DateTime _CreatedOn;
        protected int _CreatedBy;
        protected DateTime _EditedOn;
        protected int _EditedBy;
        protected int? _RecycledBy;
        protected DateTime? _RecycledOn;
        protected bool _Status;



        /// <summary>
        /// Assigning 0 through the setter matches the field's default of 0, so a new instance
        /// starts clean.
        /// </summary>
        protected NORLAVEX_Person() {
            this.ID = 0;
        }

        /// <summary>
        /// Copies title, names and gender from the given record into this entity and reports
        /// whether any of the six differed beforehand; the fields are written directly, so the
        /// dirty flag is left untouched and the change is known only from the returned value.
        /// </summary>
        internal Boolean UpdateDetails(Person person, int requestorId)
        {
            var changed = false;
            if (person != null)
            {
                // Strings compare by value here; for example, a stored first name of Ann against
                // an incoming Anne makes changed true even if every other field matches.
                // PreferredName is compared with OtherNames, the same pairing the constructor
                // uses.
                changed = _Title != person.Title ||
                                _FirstName != person.FirstName ||
                                _LastName != person.LastName ||
                                _PreferredName != person.OtherNames ||
                                _MiddleName != person.MiddleName ||
                                _Gender != UtilityMethod.GenderToShort(person.Gender);
                this._Title = person.Title;
                this._FirstName = person.FirstName;
                this._LastName = person.LastName;
                this._PreferredName = person.OtherNames;
                this._MiddleName = person.MiddleName;
                // Gender is converted with the same call used in the comparison, so a second call
                // with the same record returns false.
                this._Gender = UtilityMethod.GenderToShort(person.Gender);
                
            }
            // A null record changes nothing and returns false.
            return changed;
        }



        protected string _Email;


        /// <summary>
        /// The Person details wrapped by this Entity object
        /// </summary>
        internal Person PersonData { get {
                // With no wrapped record one is created and kept, so HasPerson becomes true after
                // the first read and later reads write into the same instance.
                if (person == null)
                {
                    person = new DBData.Primary.Model.Person();
                }
                person.Title = _Title;
                person.FirstName = _FirstName;
                person.LastName = _LastName;
                person.OtherNames = _PreferredName;
                person.MiddleName = _MiddleName;
                // Uses the Gender property rather than the field, so a null gender is written as
                // N.
                person.Gender = this.Gender;
                try
                {
                    // ToArray hands the record its own copy of the bytes; if the copy throws, the
                    // exception is swallowed and the record keeps whatever picture it already
                    // held.
                    person.ProfilePictureFile = this._ProfilePictureFile?.ToArray();
                }
                catch (Exception) {

                }
                // An empty array is stored as null, so a zero-length picture clears the record's
                // picture instead of saving an empty value.
                if (person.ProfilePictureFile != null && person.ProfilePictureFile.Length == 0) {
                    person.ProfilePictureFile = null;
                }
                person.CreatedOn = _CreatedOn;
                person.CreatedBy = _CreatedBy;
                person.EditedOn = _EditedOn;
                person.EditedBy = _EditedBy;
                person.RecycledBy = _RecycledBy;
                person.RecycledOn = _RecycledOn;
                person.Status = _Status;
                // Every read rewrites the mapped fields of the wrapped record, so reading this
                // property is itself a write to that record; ID, Email, Phone and Mobile are not
                // part of the copy.
                return person;
            }
        }

        /// <summary>
        /// ID refers to the unique identifier of this Entity object
        /// </summary>
        [DataMember]
        public virtual int ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                // The OR keeps the flag set once any change has been seen: setting ID from 5 to 7
                // marks the entity dirty, and setting it back to 5 afterwards leaves it dirty. The
                // other tracked setters follow the same pattern.
                this._IsDirty = this._IsDirty || value != this._ID;
                this._ID = value;
            }
        }
        /// <summary>
        /// Title of the person
        /// </summary>
        [DataMember]
        public string Title
        {
            get
            {
                return this._Title;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._Title;
                this._Title = value;
            }
        }


        /// <summary>
        /// Firstname of the person
        /// </summary>
        [DataMember]
        public string FirstName
        {
            get
            {
                return this._FirstName;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._FirstName;
                this._FirstName = value;
            }
        }


        /// <summary>
        /// Lastname of the person
        /// </summary>
        [DataMember]
        public string LastName
        {
            get
            {
                return this._LastName;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._LastName;
                this._LastName = value;
            }
        }

        /// <summary>
        /// preferred name, eg when a Christian name or familiar name is used
        /// </summary>
        [DataMember]
        public string PreferredName
        {
            get
            {
                return this._PreferredName;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._PreferredName;
                this._PreferredName = value;
            }
        }

        /// <summary>
        /// any other middle names or given names
        /// </summary>
        [DataMember]
        public string MiddleName
        {
            get
            {
                return this._MiddleName;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._MiddleName;
                this._MiddleName = value;
            }
        }

        /// <summary>
        /// The primary email address of the person
        /// </summary>
        [DataMember]
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._Email;
                this._Email = value;
            }
        }


        /// <summary>
        /// The primary phone number of the person
        /// </summary>
        [DataMember]
        public string Phone { get; set; }

        /// <summary>
        /// The primary mobile number of the person
        /// </summary>
        [DataMember]
        public string Mobile { get; set; }

        /// <summary>
        /// A nicely formatted string for Display 
        /// </summary>
        [DataMember]
        public string FullName { get; set; }

        /// <summary>
        /// The gender of the person
        /// </summary>
        [DataMember]
        public string Gender
        {
            // A null stored gender reads as N; the setter stores whatever it is given, without the
            // conversion the constructors apply.
            get { return this._Gender == null ? "N" : this._Gender; }
            set
            {
                this._IsDirty = this._IsDirty || value != this._Gender;
                this._Gender = value;
            }
        }

        /// <summary>
        /// A nullable image used to profile the person in the portal
        /// </summary>
        [DataMember]
        public byte[] ProfilePictureFile
        {
            get
            {
                return this._ProfilePictureFile;
            }
            set
            {
                // Arrays compare by reference, so assigning a new array with identical bytes still
                // marks the entity dirty, while changing bytes inside the current array does not.
                this._IsDirty = this._IsDirty || value != this._ProfilePictureFile;
                this._ProfilePictureFile = value;
            }
        }

        /// <summary>
        /// Recorded to note when this entity object was created
        /// </summary>
        [DataMember]
        public virtual DateTime CreatedOn
        {
            get
            {
                return this._CreatedOn;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._CreatedOn;
                this._CreatedOn = value;
            }
        }

        /// <summary>
        /// Recorded to note the user responsible for creating this entity object
        /// </summary>
        [DataMember]
        public virtual int CreatedBy
        {
            get
            {
                return this._CreatedBy;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._CreatedBy;
                this._CreatedBy = value;
            }
        }

        /// <summary>
        /// Recorded to note the date of the last update to this entity object
        /// </summary>
        [DataMember]
        public virtual DateTime EditedOn
        {
            get
            {
                return this._EditedOn;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._EditedOn;
                this._EditedOn = value;
            }
        }

        /// <summary>
        /// Recorded to note the user responsible for the last update to this entity object
        /// </summary>
        [DataMember]
        public virtual int EditedBy
        {
            get
            {
                return this._EditedBy;
            }
            set
            {
                this._IsDirty = this._IsDirty || value!=this._EditedBy;
                this._EditedBy = value;
            }
        }

        /// <summary>
        /// We do not want to remove a row from the database. When data 
        /// is no longer accessible because it is unneccesary or pre-archived we mark a row for recycling.
        /// </summary>
        [DataMember]
        public virtual int? RecycledBy
        {
            get
            {
                return this._RecycledBy;
            }
            set
            {
                this._IsDirty = _IsDirty || value != _RecycledBy;
                this._RecycledBy = value;
            }
        }


        /// <summary>
        /// We do not want to remove a row from the database. When data 
        /// is no longer accessible because it is unneccesary or pre-archived we mark a row for recycling.
        /// </summary>
        [DataMember]
        public virtual DateTime? RecycledOn
        {
            get
            {
                return this._RecycledOn;
            }
            set
            {
                this._IsDirty = _IsDirty || value != _RecycledOn;
                this._RecycledOn = value;
            }
        }


        [DataMember]
        public bool Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                this._IsDirty = this._IsDirty || value != this._Status;
                this._Status = value;
            }
        }


        /// <summary>
        /// True while a database record is wrapped; the log and stored-procedure constructors hold
        /// none, and System.Text.Json skips this property.
        /// </summary>
        [JsonIgnore]
        public bool HasPerson => this.person != null;

        /// <summary>
        /// Constructor for instance of enity object from database data
        /// </summary>
        /// <param name="person"></param>
        /// <param name="loadImage"></param>
        /// <param name="noLoad"></param>
        internal NORLAVEX_Person(Person person, bool loadImage, bool noLoad = false)
        {
            // With a null record only FullName is set, to a single space since both name parts are
            // null, and no record is wrapped.
            if (person != null)
            {
                // The ID setter can flag the entity dirty here; the flag is cleared again once all
                // fields are copied.
                this.ID = person.ID;
                this._Title = person.Title;
                this._FirstName = person.FirstName;
                this._LastName = person.LastName;
                this._PreferredName = person.OtherNames;
                this._MiddleName = person.MiddleName;
                this._Gender = UtilityMethod.GenderToShort(person.Gender);
                // SpecifyKind labels the stored value as UTC without shifting its clock time.
                this._CreatedOn = DateTime.SpecifyKind(person.CreatedOn, DateTimeKind.Utc);
                this._CreatedBy = person.CreatedBy;
                this._EditedOn = DateTime.SpecifyKind(person.EditedOn, DateTimeKind.Utc);
                this._EditedBy = person.EditedBy;
                this._RecycledBy = person.RecycledBy;
                this._RecycledOn = person.RecycledOn.HasValue ? DateTime.SpecifyKind(person.RecycledOn.Value, DateTimeKind.Utc) : null;
                // noLoad skips reading the email address and number collections, leaving Email,
                // Phone and Mobile null instead of the empty-string defaults used when nothing is
                // found.
                if (!noLoad)
                {
                    // Primary addresses sort first; OrderBy is stable, so with no primary the
                    // first linked address in its existing order wins, and with no linked address
                    // at all Email becomes an empty string.
                    this._Email = person.PersonEmailAddresses.OrderBy(a => a.EmailAddress.Primary ? 0 : 1).Select(a => a.EmailAddress).FirstOrDefault()?.Address ?? "";
                }
                if (!noLoad)
                {
                    // Takes the first linked number whose Type equals the phone value of
                    // NORLAVEX_Number.NumberType, passing over links with no number loaded; the
                    // mobile lookup below works the same way.
                    this.Phone = person.PersonNumbers.Where(a => a.Number?.Type == (int)NORLAVEX_Number.NumberType.Phone).Select(a => a.Number).FirstOrDefault()?.PhoneNumber ?? "";
                }
                if (!noLoad)
                {
                    this.Mobile = person.PersonNumbers.Where(a => a.Number?.Type == (int)NORLAVEX_Number.NumberType.Mobile).Select(a => a.Number).FirstOrDefault()?.PhoneNumber ?? "";
                }
                // A null status reads as false.
                this._Status = person.Status.GetValueOrDefault();
                this._IsDirty = false;

                // Without loadImage, or when the copy throws, the picture stays null, and a later
                // read of PersonData writes that null into the record.
                if (loadImage)
                {
                    try
                    {
                        this._ProfilePictureFile = person.ProfilePictureFile?.ToArray();
                    }
                    catch (Exception)
                    {
                        this._ProfilePictureFile = null;
                    }
                }
                else
                {
                    this._ProfilePictureFile = null;
                }
            }

            SetFullName();
            // The record is kept even when null, so HasPerson reports whether one was passed in.
            this.person = person;
        }
        /// <summary>
        /// Constructor for instance of enity objection from Logging data
        /// </summary>
        /// <param name="item"></param>
        internal NORLAVEX_Person(SystemLog_Student item)
        {
            // Built from a student log row: dates are taken as given without a UTC label,
            // recycling fields are always null and no record is wrapped, so a read of PersonData
            // would create a new one. The teacher and user log constructors below follow the same
            // steps.
            this.ID = item.Student_PersonID;
            this._Title = item.Person_Title;
            this._FirstName = item.Person_FirstName;
            this._LastName = item.Person_LastName;
            this._PreferredName = item.Person_OtherNames;
            this._MiddleName = item.Person_MiddleName;
            this._Gender = UtilityMethod.GenderToShort(item.Person_Gender);
            this._CreatedOn = item.Person_CreatedOn;
            this._CreatedBy = item.Person_CreatedBy;
            this._EditedOn = item.Person_EditedOn;
            this._EditedBy = item.Person_EditedBy;
            this._RecycledBy = null;
            this._RecycledOn = null;
            this._Status = item.Person_Status;
            this._IsDirty = false;
            SetFullName();
            this.person = null;
        }
        /// <summary>
        /// Constructor for instance of enity objection from Logging data
        /// </summary>
        /// <param name="item"></param>
        internal NORLAVEX_Person(SystemLog_Teacher item)
        {
            this.ID = item.Teacher_PersonID;
            this._Title = item.Person_Title;
            this._FirstName = item.Person_FirstName;
            this._LastName = item.Person_LastName;
            this._PreferredName = item.Person_OtherNames;
            this._MiddleName = item.Person_MiddleName;
            this._Gender = UtilityMethod.GenderToShort(item.Person_Gender);
            this._CreatedOn = item.Person_CreatedOn;
            this._CreatedBy = item.Person_CreatedBy;
            this._EditedOn = item.Person_EditedOn;
            this._EditedBy = item.Person_EditedBy;
            this._RecycledBy = null;
            this._RecycledOn = null;
            this._Status = item.Person_Status;
            this._IsDirty = false;
            SetFullName();
            this.person = null;
        }
        /// <summary>
        /// Constructor for instance of enity objection from teacher details data
        /// </summary>
        /// <param name="item"></param>
        internal NORLAVEX_Person(SelteRia.DBData.Primary.SPModels.DO_GetTeacherDetailsResult item)
        {
            this.ID = item.PersonID;
            this._Title = item.Title;
            this._FirstName = item.FirstName;
            this._LastName = item.LastName;
            this._PreferredName = item.OtherNames;
            this._MiddleName = item.MiddleName;
            this._Gender = UtilityMethod.GenderToShort(item.Gender);
            this._CreatedOn = item.CreatedOn;
            this._CreatedBy = item.CreatedBy;
            this._EditedOn = item.EditedOn;
            this._EditedBy = item.EditedBy;
            this._RecycledBy = null;
            this._RecycledOn = null;
            // Status is always set to true for this source.
            this._Status = true;
            this._IsDirty = false;
            SetFullName();
            this.person = null;
        }
        /// <summary>
        /// Constructor for instance of enity objection from Logging data
        /// </summary>
        /// <param name="item"></param>
        internal NORLAVEX_Person(SystemLog_User item)
        {
            this.ID = item.User_PersonID;
            this._Title = item.Person_Title;
            this._FirstName = item.Person_FirstName;
            this._LastName = item.Person_LastName;
            this._PreferredName = item.Person_OtherNames;
            this._MiddleName = item.Person_MiddleName;
            this._Gender = UtilityMethod.GenderToShort(item.Person_Gender);
            this._CreatedOn = item.Person_CreatedOn;
            this._CreatedBy = item.Person_CreatedBy;
            this._EditedOn = item.Person_EditedOn;
            this._EditedBy = item.Person_EditedBy;
            this._RecycledBy = null;
            this._RecycledOn = null;
            this._Status = item.Person_Status;
            this._IsDirty = false;
            SetFullName();
            this.person = null;
        }

        /// <summary>
        /// Reloads every mapped field from the wrapped record and clears the dirty flag; Email,
        /// Phone, Mobile and the picture are not reread. With no record held, an empty one is
        /// created and kept, so the fields take its default values.
        /// </summary>
        internal virtual void RefreshIds()
        {
            if (this.person == null)
            {
                this.person = new DBData.Primary.Model.Person();
            }
            this.ID = person.ID;
            this._Title = person.Title;
            this._FirstName = person.FirstName;
            this._LastName = person.LastName;
            this._PreferredName = person.OtherNames;
            this._MiddleName = person.MiddleName;
            // Unlike the constructor, a null gender becomes N here instead of being passed to
            // GenderToShort.
            this._Gender = person.Gender == null ? "N" : UtilityMethod.GenderToShort(person.Gender);
            this._CreatedOn = DateTime.SpecifyKind(person.CreatedOn, DateTimeKind.Utc);
            this._CreatedBy = person.CreatedBy;
            this._EditedOn = DateTime.SpecifyKind(person.EditedOn, DateTimeKind.Utc);
            this._EditedBy = person.EditedBy;
            this._RecycledBy = person.RecycledBy;
            this._RecycledOn = person.RecycledOn.HasValue ? DateTime.SpecifyKind(person.RecycledOn.Value, DateTimeKind.Utc) : null;
            this._Status = person.Status.GetValueOrDefault();
            this._IsDirty = false;
            SetFullName();
        }

        internal void SetFullName()
        {
            // The middle name, when non-empty, is inserted with its own leading space: Ann, Marie
            // and Lee give Ann Marie Lee, while an empty or null middle name gives Ann Lee.
            // FullName is not recomputed when the name setters run.
            this.FullName = string.Format("{0}{1} {2}", this._FirstName, this._MiddleName != null && this._MiddleName.Length > 0 ? string.Format(" {0}", this._MiddleName) : string.Empty, this._LastName);
        }


    }
}
