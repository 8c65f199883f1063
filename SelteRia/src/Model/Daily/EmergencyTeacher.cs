/*
 * Wraps an emergency-teacher record so it can be used as a TDS_Teacher, with its contact details
 * flattened into plain string properties. Instances come from a stored-procedure result, an
 * OrganiserTeacher, a DO_EmergencyTeacher data object, or a DO_TeacherDetail. Going the other way,
 * EmergencyTeacherData builds or reuses one cached DO_EmergencyTeacher and copies the flat values
 * back into it and its nested Teacher/Person graph. The audit properties write to three sets of
 * backing fields at once, so the emergency, teacher and base views always report the same values.
 * RefreshIDs reads the ID and contact details back from the cached data object, so that object
 * must exist before it is called.
 */
using System;
using System.Linq;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using SelteRia.Business;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    using EmailAddress = SelteRia.DBData.Primary.Model.EmailAddress;
    /// <summary>
    /// Only members marked DataMember are serialized by the data contract serializer; the cached
    /// data object and the private audit fields are not.
    /// </summary>
    [DataContract]
    public class EmergencyTeacher : TDS_Teacher
    {
        /// <summary>
        /// Cached data object. It stays null until the DO_EmergencyTeacher constructor supplies one
        /// or EmergencyTeacherData is first read, and HasData reports whether it is set.
        /// </summary>
        private DO_EmergencyTeacher emergencyTeacher;

        #region Fields for EmergencyTeacher

        /// <summary>
        /// These hold the emergency-teacher copies of the audit values; the overridden audit
        /// getters read only these, while the setters also update the teacher (_T) and base copies.
        /// </summary>
        private DateTime _ECreatedOn;
        private int _ECreatedBy;
        private DateTime _EEditedOn;
        private int _EEditedBy;
        private int? _ERecycledBy;
        private DateTime? _ERecycledOn;

        /// <summary>
        /// The object is created once and then reused, but every read copies the current flat
        /// properties into it again. So changes made to this wrapper always reach the data object
        /// on the next get, with no separate save-to-object step.
        /// </summary>
        internal DO_EmergencyTeacher EmergencyTeacherData
        {
            get
            {
                if (emergencyTeacher == null)
                {
                    // The base person data is linked onto the teacher data before that teacher can
                    // be attached below, so a newly attached teacher carries its person.
                    TeacherData.Person = PersonData;
                    emergencyTeacher = new DO_EmergencyTeacher();
                    // A zero TeacherID means no stored teacher yet, so the new teacher graph
                    // travels with the emergency record. With a non-zero ID only the foreign key
                    // is set and Teacher stays unassigned.
                    if (TeacherID == 0)
                    {
                        emergencyTeacher.Teacher = TeacherData;
                    }
                }
                emergencyTeacher.Id = ID;
                emergencyTeacher.SchoolID = SchoolID;
                emergencyTeacher.CalendarID = CalendarID;
                emergencyTeacher.TeacherID = TeacherID;
                emergencyTeacher.Notes = Notes;
                emergencyTeacher.Order = Order;
                emergencyTeacher.CreatedOn = CreatedOn;
                emergencyTeacher.CreatedBy = CreatedBy;
                emergencyTeacher.EditedOn = EditedOn;
                emergencyTeacher.EditedBy = EditedBy;
                emergencyTeacher.RecycledOn = RecycledOn;
                emergencyTeacher.RecycledBy = RecycledBy;

                emergencyTeacher.SpareField1 = EmergencySpareField1;
                emergencyTeacher.SpareField2 = EmergencySpareField2;
                emergencyTeacher.SpareField3 = EmergencySpareField3;

                // The nested contact data is rewritten only for a teacher that has not been stored
                // yet (TeacherID 0). For an existing teacher, only the emergency-level fields
                // above are copied.
                if (emergencyTeacher.TeacherID == 0)
                {
                    emergencyTeacher.Teacher.Priority = Priority;
                    // A fresh Guid is assigned on every read while TeacherID is 0, so two reads
                    // give two different keys.
                    emergencyTeacher.Teacher.Key = Guid.NewGuid();
                    // Only the first address is kept in step. An empty address list gets one new
                    // entry stamped with this record's audit values, so the First() calls below
                    // always find an address.
                    if (emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0)
                    {
                        emergencyTeacher.Teacher.Person.PersonAddresses.Add(new PersonAddress
                        {
                            Address = new Address
                            {
                                CreatedBy = this.CreatedBy,
                                CreatedOn = this.CreatedOn,
                                EditedBy = this.EditedBy,
                                EditedOn = this.EditedOn
                            }
                        });
                    }
                    emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.Line1 = Address;
                    emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.City = Suburb;
                    emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.Postcode = PostCode;
                    // The data object stores state and country as IDs, so the display names held
                    // here are turned into IDs through GeographicData. The
                    // DO_EmergencyTeacher-based constructor and RefreshIDs read only the state
                    // name back from StateNavigation, and nothing reads the country back.
                    emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.State = Business.GeographicData.GetStateID(State);
                    emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.Country = Business.GeographicData.GetCountryID(Country);

                    // Phone, mobile and other numbers are each matched by NumberType. When a type
                    // is missing, one entry of that type is added first. Then the first number of
                    // that type gets the flat value, and any later duplicates of the same type are
                    // left as they are.
                    var temp = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
                    if (temp.Count() == 0)
                    {
                        emergencyTeacher.Teacher.Person.PersonNumbers.Add((new PersonNumber
                        {
                            Number = new Number
                            {
                                Type = (int)NORLAVEX_Number.NumberType.Phone,
                                CreatedBy = this.CreatedBy,
                                CreatedOn = this.CreatedOn,
                                EditedBy = this.EditedBy,
                                EditedOn = this.EditedOn
                            }
                        }));
                    }
                    // The query is rebuilt after a possible Add, so First() sees the phone entry
                    // that was just created.
                    temp = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
                    temp.First().PhoneNumber = Phone;

                    var temp1 = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));
                    if (temp1.Count() == 0)
                    {
                        emergencyTeacher.Teacher.Person.PersonNumbers.Add((new PersonNumber
                        {
                            Number = new Number
                            {
                                Type = (int)NORLAVEX_Number.NumberType.Mobile,
                                CreatedBy = this.CreatedBy,
                                CreatedOn = this.CreatedOn,
                                EditedBy = this.EditedBy,
                                EditedOn = this.EditedOn
                            }
                        }));
                    }
                    // temp1 is a deferred LINQ query, so First() enumerates PersonNumbers again
                    // here and finds the mobile entry added just above.
                    temp1.First().PhoneNumber = Mobile;

                    var temp2 = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));
                    if (temp2.Count() == 0)
                    {
                        emergencyTeacher.Teacher.Person.PersonNumbers.Add((new PersonNumber
                        {
                            Number = new Number
                            {
                                Type = (int)NORLAVEX_Number.NumberType.Other,
                                CreatedBy = this.CreatedBy,
                                CreatedOn = this.CreatedOn,
                                EditedBy = this.EditedBy,
                                EditedOn = this.EditedOn
                            }
                        }));
                    }
                    // As with mobile, the deferred temp2 query re-reads the collection, so a newly
                    // added Other entry is found.
                    temp2.First().PhoneNumber = OtherPhone;

                    // A new email entry is only created when the person has no email at all, and
                    // it is marked Primary. The address is then written to the first entry,
                    // whether or not that one is primary.
                    if (emergencyTeacher.Teacher.Person.PersonEmailAddresses.Count == 0)
                    {
                        emergencyTeacher.Teacher.Person.PersonEmailAddresses.Add(new PersonEmailAddress
                        {
                            EmailAddress = new EmailAddress
                            {
                                CreatedBy = this.CreatedBy,
                                CreatedOn = this.CreatedOn,
                                EditedBy = this.EditedBy,
                                EditedOn = this.EditedOn,
                                Primary = true
                            }
                        });
                    }
                    emergencyTeacher.Teacher.Person.PersonEmailAddresses.First().EmailAddress.Address = Email;
                }

                return emergencyTeacher;
            }
        }

        /// <summary>
        /// True once a data object is cached, either passed to the DO_EmergencyTeacher constructor
        /// or built by a read of EmergencyTeacherData. The other constructors leave it false.
        /// </summary>
        public bool HasData
        {
            get
            {
                return emergencyTeacher != null;
            }
        }

        #region Fields

        [DataMember]
        public override int ID { get; set; }
        [DataMember]
        public int SchoolID { get; set; }
        [DataMember]
        public int CalendarID { get; set; }
        [DataMember]
        public override int TeacherID { get; set; }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string Suburb { get; set; }
        [DataMember]
        public string PostCode { get; set; }
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Country { get; set; }
        [DataMember]
        public string Phone { get; set; }
        [DataMember]
        public string Mobile { get; set; }
        [DataMember]
        public string OtherPhone { get; set; }
        [DataMember]
        public override int Order { get; set; }
        /// <summary>
        /// Each audit setter raises _IsDirty only when the new value differs from the stored
        /// emergency copy. It never clears the flag, so once dirty, a record stays dirty. The value
        /// is mirrored into the _T and base backing fields so every level of the hierarchy agrees.
        /// </summary>
        [DataMember]
        public override DateTime CreatedOn
        {
            get
            {
                return _ECreatedOn;
            }
            set
            {
                _IsDirty = _IsDirty || (value != _ECreatedOn);
                _ECreatedOn = value;
                _TCreatedOn = value;
                _CreatedOn = value;
            }
        }
        [DataMember]
        public override int CreatedBy
        {
            get
            {
                return _ECreatedBy;
            }
            set
            {
                _IsDirty = _IsDirty || (value != _ECreatedBy);
                _ECreatedBy = value;
                _TCreatedBy = value;
                _CreatedBy = value;
            }
        }
        [DataMember]
        public override DateTime EditedOn
        {
            get
            {
                return _EEditedOn;
            }
            set
            {
                _IsDirty = _IsDirty || (value != _EEditedOn);
                _EEditedOn = value;
                _TEditedOn = value;
                _EditedOn = value;
            }
        }
        [DataMember]
        public override int EditedBy
        {
            get
            {
                return _EEditedBy;
            }
            set
            {
                _IsDirty = _IsDirty || (value != _EEditedBy);
                _EEditedBy = value;
                _TEditedBy = value;
                _EditedBy = value;
            }
        }
        /// <summary>
        /// Unlike the created and edited setters, the recycled setters do not touch _IsDirty, so
        /// recycling or restoring a record through these properties does not on its own mark it
        /// dirty.
        /// </summary>
        [DataMember]
        public override int? RecycledBy
        {
            get
            {
                return _ERecycledBy;
            }
            set
            {
                _ERecycledBy = value;
                _TRecycledBy = value;
                _RecycledBy = value;
            }
        }
        [DataMember]
        public override DateTime? RecycledOn
        {
            get
            {
                return _ERecycledOn;
            }
            set
            {
                _ERecycledOn = value;
                _TRecycledOn = value;
                _RecycledOn = value;
            }
        }
        /// <summary>
        /// These spare fields belong to the emergency record and are kept apart from the base
        /// teacher's SpareField1-3; EmergencyTeacherData copies only these three into the data
        /// object.
        /// </summary>
        [DataMember]
        public String EmergencySpareField1 { get; set; }
        [DataMember]
        public String EmergencySpareField2 { get; set; }
        [DataMember]
        public String EmergencySpareField3 { get; set; }

        #endregion

        #endregion
 
        public EmergencyTeacher()
        {
        }

        /// <summary>
        /// Builds a flat instance from a stored-procedure result row. Contact details come straight
        /// from its columns, and OtherNames fills PreferredName. The same three spare columns fill
        /// both the emergency and the base spare fields.
        /// </summary>
        public EmergencyTeacher(DO_GetEmergencyTeacherDetailsResult doTeacherData)
        {
            this.ID = doTeacherData.Id;
            this.SchoolID = doTeacherData.SchoolID;
            this.CalendarID = doTeacherData.CalendarID;
            this.TeacherID = doTeacherData.TeacherID;
            this.PersonID = doTeacherData.PersonID;
            this.Title = doTeacherData.Title;
            this.FirstName = doTeacherData.FirstName;
            this.LastName = doTeacherData.LastName;
            this.PreferredName = doTeacherData.OtherNames;
            this.MiddleName = doTeacherData.MiddleName;
            this.Gender =UtilityMethods.GenderToShort(doTeacherData.Gender);
            this.Code = doTeacherData.Code;
            this.Eligible = doTeacherData.Eligible;
            this.Priority = doTeacherData.Priority;
            this.Uncounted = doTeacherData.Uncounted;
            this.CycleLimit = doTeacherData.CycleLimit;
            this.OverallLimit = doTeacherData.OverallLimit;
            this.ProposedAllotment = doTeacherData.ProposedAllotment;
            this.ProposedLoad = doTeacherData.ProposedLoad;
            this.DaysUnavailable = doTeacherData.DaysUnavailable;
            this.PeriodsUnavailable = doTeacherData.PeriodsUnavailable;
            this.ConsecutivePeriods = doTeacherData.ConsecutivePeriods;
            this.MaxYDLoad = doTeacherData.MaxYDLoad;
            this.ActualLoad = doTeacherData.ActualLoad;
            this.FinalLoad = doTeacherData.FinalLoad;
            this.PeriodsOff = doTeacherData.PeriodsOff;
            this.Number = doTeacherData.Number;
            this.Notes = doTeacherData.Notes;
            this.Order = doTeacherData.Order;
            this.Phone = doTeacherData.PhoneNumber;
            this.Mobile = doTeacherData.MobileNumber;
            this.OtherPhone = doTeacherData.OtherNumber;
            this.Email = doTeacherData.EmailAddress;
            this.Address = doTeacherData.Line1;
            this.Suburb = doTeacherData.City;
            this.PostCode = doTeacherData.Postcode;
            this.State = doTeacherData.State;
            this.EmergencySpareField1 = doTeacherData.SpareField1;
            this.EmergencySpareField2 = doTeacherData.SpareField2;
            this.EmergencySpareField3 = doTeacherData.SpareField3;
            this.SpareField1 = doTeacherData.SpareField1;
            this.SpareField2 = doTeacherData.SpareField2;
            this.SpareField3 = doTeacherData.SpareField3;
            // SpecifyKind only labels the stored value as UTC and does not shift it. Because these
            // go through the audit setters, _IsDirty is raised whenever a loaded value differs
            // from the default already in the field.
            this.CreatedOn = DateTime.SpecifyKind(doTeacherData.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = doTeacherData.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(doTeacherData.EditedOn, DateTimeKind.Utc);
            this.EditedBy = doTeacherData.EditedBy;
            // A null RecycledOn is kept as null, and only a present value is labelled UTC.
            this.RecycledOn = doTeacherData.RecycledOn == null ? null : DateTime.SpecifyKind(doTeacherData.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = doTeacherData.RecycledBy;
            // No data object is cached, so HasData is false and the first read of
            // EmergencyTeacherData builds a new one.
            this.emergencyTeacher = null;
        }

        /// <summary>
        /// Builds a flat instance from an OrganiserTeacher. Only the emergency spare fields are
        /// filled here, not the base ones.
        /// </summary>
        public EmergencyTeacher(OrganiserTeacher doTeacherData)
        {
            this.ID = doTeacherData.ID;
            this.SchoolID = doTeacherData.SchoolID;
            this.CalendarID = doTeacherData.CalendarID;
            this.TeacherID = doTeacherData.TeacherID;
            this.PersonID = doTeacherData.PersonID;
            this.Title = doTeacherData.Title;
            this.FirstName = doTeacherData.FirstName;
            this.LastName = doTeacherData.LastName;
            this.PreferredName = doTeacherData.PreferredName;
            this.MiddleName = doTeacherData.MiddleName;
            // A null or empty gender is stored as "N" without calling GenderToShort; any other
            // value is shortened by GenderToShort.
            this.Gender = (doTeacherData.Gender == null || doTeacherData.Gender == "") ? "N" : UtilityMethods.GenderToShort(doTeacherData.Gender);
            this.Code = doTeacherData.Code;
            this.Eligible = doTeacherData.Eligible;
            this.Priority = doTeacherData.Priority;
            this.Uncounted = doTeacherData.Uncounted;
            this.CycleLimit = doTeacherData.CycleLimit;
            this.OverallLimit = doTeacherData.OverallLimit;
            this.ProposedAllotment = doTeacherData.ProposedAllotment;
            this.ProposedLoad = doTeacherData.ProposedLoad;
            this.DaysUnavailable = doTeacherData.DaysUnavailable;
            this.PeriodsUnavailable = doTeacherData.PeriodsUnavailable;
            this.ConsecutivePeriods = doTeacherData.ConsecutivePeriods;
            this.MaxYDLoad = doTeacherData.MaxYDLoad;
            this.ActualLoad = doTeacherData.ActualLoad;
            this.FinalLoad = doTeacherData.FinalLoad;
            this.PeriodsOff = doTeacherData.PeriodsOff;
            // Number is filled from the organiser's Order, the same value that goes into Order two
            // lines below.
            this.Number = doTeacherData.Order;
            this.Notes = doTeacherData.Notes;
            this.Order = doTeacherData.Order;
            this.Phone = doTeacherData.Phone;
            this.Mobile = doTeacherData.Mobile;
            this.OtherPhone = doTeacherData.OtherPhone;
            this.Email = doTeacherData.Email;
            this.Address = doTeacherData.Address;
            this.Suburb = doTeacherData.Suburb;
            this.PostCode = doTeacherData.PostCode;
            this.State = doTeacherData.State;
            this.EmergencySpareField1 = doTeacherData.SpareField1;
            this.EmergencySpareField2 = doTeacherData.SpareField2;
            this.EmergencySpareField3 = doTeacherData.SpareField3;
            this.CreatedOn = DateTime.SpecifyKind(doTeacherData.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = doTeacherData.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(doTeacherData.EditedOn, DateTimeKind.Utc);
            this.EditedBy = doTeacherData.EditedBy;
            this.RecycledOn = doTeacherData.RecycledOn == null ? null : DateTime.SpecifyKind(doTeacherData.RecycledOn.Value, DateTimeKind.Utc);
            this.RecycledBy = doTeacherData.RecycledBy;
            this.emergencyTeacher = null;
        }

        /// <summary>
        /// The base class gets the teacher's person and teacher objects, or a null person when no
        /// teacher is attached. The contact details are then pulled out of that graph.
        /// </summary>
        public EmergencyTeacher(DO_EmergencyTeacher emergencyTeacher)
            : base(emergencyTeacher.Teacher != null ? emergencyTeacher.Teacher.Person : null, emergencyTeacher.Teacher, false)
        {
            this.ID = emergencyTeacher.Id;
            this.SchoolID = emergencyTeacher.SchoolID;
            this.CalendarID = emergencyTeacher.CalendarID;
            this.TeacherID = emergencyTeacher.TeacherID;
            this.Notes = emergencyTeacher.Notes;
            this.Order = emergencyTeacher.Order;
            this.EmergencySpareField1 = emergencyTeacher.SpareField1;
            this.EmergencySpareField2 = emergencyTeacher.SpareField2;
            this.EmergencySpareField3 = emergencyTeacher.SpareField3;

            // When Teacher is set, its Person is dereferenced without a null check, so a teacher
            // passed here must carry its person.
            if (emergencyTeacher.Teacher != null)
            {
                this.Address = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.Line1;
                this.Suburb = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.City;
                this.PostCode = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.Postcode;
                // State falls back to empty when there is no address or the address has no loaded
                // StateNavigation. Otherwise it is the state's name, not its ID.
                this.State = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 || emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.StateNavigation == null ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.StateNavigation.Name;

                // With no numbers at all, the three phone fields are set to empty. Otherwise each
                // one takes the first number of its type, or empty when that type is absent.
                if (emergencyTeacher.Teacher.Person.PersonNumbers.Count > 0)
                {
                    var temp = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
                    this.Phone = temp.Any() ? temp.First().PhoneNumber : string.Empty;
                    var temp1 = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));
                    this.Mobile = temp1.Any() ? temp1.First().PhoneNumber : string.Empty;
                    var temp2 = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));
                    this.OtherPhone = temp2.Any() ? temp2.First().PhoneNumber : string.Empty;
                }
                else
                {
                    this.Phone = string.Empty;
                    this.Mobile = string.Empty;
                    this.OtherPhone = string.Empty;
                }
                this.Email = emergencyTeacher.Teacher.Person.PersonEmailAddresses.Count > 0 ? emergencyTeacher.Teacher.Person.PersonEmailAddresses.First().EmailAddress.Address : string.Empty;
            }

            // Audit values go straight into the emergency and base teacher's backing fields,
            // bypassing the setters, so the dirty flag is not touched.
            this._ECreatedOn = this._TCreatedOn = DateTime.SpecifyKind(emergencyTeacher.CreatedOn, DateTimeKind.Utc);
            this._ECreatedBy = this._TCreatedBy = emergencyTeacher.CreatedBy;
            this._EEditedOn = this._TEditedOn = DateTime.SpecifyKind(emergencyTeacher.EditedOn, DateTimeKind.Utc);
            this._EEditedBy = this._TEditedBy = emergencyTeacher.EditedBy;
            this._ERecycledOn = this._TRecycledOn = emergencyTeacher.RecycledOn == null ? null : DateTime.SpecifyKind(emergencyTeacher.RecycledOn.Value, DateTimeKind.Utc);
            this._ERecycledBy = this._TRecycledBy = emergencyTeacher.RecycledBy;

            // The passed object is cached as is. Later reads of EmergencyTeacherData then update
            // this same instance and its loaded Teacher graph, and HasData becomes true.
            this.emergencyTeacher = emergencyTeacher;
        }
        /// <summary>
        /// Initializes a new instance of the EmergencyTeacher class using data from a teacher detail.
        /// </summary>
        public EmergencyTeacher(DO_TeacherDetail teacherDetail)
            : base(teacherDetail.Teacher != null ? teacherDetail.Teacher.Person : null, teacherDetail.Teacher, false)
        {
            // ID 0 and empty notes make this a new, unsaved emergency record, built from an
            // existing teacher's school, calendar, order and contact details.
            this.ID = 0;
            this.SchoolID = teacherDetail.SchoolID;
            this.CalendarID = teacherDetail.CalendarID;
            this.Notes = "";
            this.Order = teacherDetail.Order;

            // Unlike the DO_EmergencyTeacher constructor, this one also checks Person for null
            // before reading contact details. When either is missing, the contact properties keep
            // their default values.
            if (teacherDetail.Teacher != null && teacherDetail.Teacher.Person != null)
            {
                this.Address = teacherDetail.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : teacherDetail.Teacher.Person.PersonAddresses.First().Address.Line1;
                this.Suburb = teacherDetail.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : teacherDetail.Teacher.Person.PersonAddresses.First().Address.City;
                this.PostCode = teacherDetail.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : teacherDetail.Teacher.Person.PersonAddresses.First().Address.Postcode;
                this.State = teacherDetail.Teacher.Person.PersonAddresses.Count == 0 || teacherDetail.Teacher.Person.PersonAddresses.First().Address.StateNavigation == null ? String.Empty : teacherDetail.Teacher.Person.PersonAddresses.First().Address.StateNavigation.Name;

                if (teacherDetail.Teacher.Person.PersonNumbers.Count > 0)
                {
                    var temp = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
                    this.Phone = temp.Any() ? temp.First().PhoneNumber : string.Empty;
                    var temp1 = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));
                    this.Mobile = temp1.Any() ? temp1.First().PhoneNumber : string.Empty;
                    var temp2 = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));
                    this.OtherPhone = temp2.Any() ? temp2.First().PhoneNumber : string.Empty;
                }
                else
                {
                    this.Phone = string.Empty;
                    this.Mobile = string.Empty;
                    this.OtherPhone = string.Empty;
                }
                this.Email = teacherDetail.Teacher.Person.PersonEmailAddresses.Count > 0 ? teacherDetail.Teacher.Person.PersonEmailAddresses.First().EmailAddress.Address : string.Empty;
            }

            // New audit values are set through the setters: created and edited become now with
            // user 0, and the record starts not recycled. RecycledBy is set to 0 rather than null.
            this.CreatedOn = DatesAndTimes.Now;
            this.CreatedBy = 0;
            this.EditedOn = DatesAndTimes.Now;
            this.EditedBy = 0;
            this.RecycledOn = null;
            this.RecycledBy = 0;

            // The base person and teacher objects received through the base constructor are
            // dropped, and PersonID is reset to 0. Only the values copied out of them above are
            // kept.
            this.person = null;
            this._Teacher = null;
            this.PersonID = 0;

            this.emergencyTeacher = null;
        }

        /// <summary>
        /// Refreshes the IDs.
        /// </summary>
        internal void RefreshIDs()
        {
            // Copies the ID assigned to the cached data object back into this wrapper, then
            // reloads the contact fields from its person graph. The cached object and its Teacher
            // must be set, because both are dereferenced without a null check. TeacherID is not
            // copied back here.
            this.ID = emergencyTeacher.Id;
            // A teacher without a loaded person leaves the contact properties unchanged, so only
            // ID is refreshed in that case.
            if (emergencyTeacher.Teacher.Person != null)
            {
                this.Address = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.Line1;
                this.Suburb = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.City;
                this.PostCode = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.Postcode;
                this.State = emergencyTeacher.Teacher.Person.PersonAddresses.Count == 0 || emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.StateNavigation == null ? String.Empty : emergencyTeacher.Teacher.Person.PersonAddresses.First().Address.StateNavigation.Name;

                // Uses the same type matching as the constructors: the first number of each type
                // wins, and a missing type, or a person with no numbers at all, gives an empty
                // string.
                if (emergencyTeacher.Teacher.Person.PersonNumbers.Count > 0)
                {
                    var temp = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
                    this.Phone = temp.Any() ? temp.First().PhoneNumber : string.Empty;
                    var temp1 = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));
                    this.Mobile = temp1.Any() ? temp1.First().PhoneNumber : string.Empty;
                    var temp2 = emergencyTeacher.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));
                    this.OtherPhone = temp2.Any() ? temp2.First().PhoneNumber : string.Empty;
                }
                else
                {
                    this.Phone = string.Empty;
                    this.Mobile = string.Empty;
                    this.OtherPhone = string.Empty;
                }
                this.Email = emergencyTeacher.Teacher.Person.PersonEmailAddresses.Count > 0 ? emergencyTeacher.Teacher.Person.PersonEmailAddresses.First().EmailAddress.Address : string.Empty;
            }
        }

    }
}
