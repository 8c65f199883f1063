/*
 * Holds a teacher's load and scheduling settings on top of the inherited person data and moves
 * them to and from a teacher entity. The Person constructor copies a row and keeps it, while the
 * detail-row and log-row constructors hold no entity. TeacherData pushes the current properties
 * onto the held entity on every read, UpdateDetails pulls edited values in from another entity,
 * and RefreshIds reads the held entity's values back. The audit setters share the inherited
 * _IsDirty flag and mirror each value into a base-class field.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model.IOMapping;
using DbTeacher = SelteRia.DBData.Primary.Model.Teacher;

namespace SelteRia.Model
{
    /// <summary>
    /// Business view of a teacher row layered on NORLAVEX_Person. It keeps the database entity it was
    /// built from, so writes update that same tracked instance instead of a new one.
    /// </summary>
    [DataContract]
    public class TDS_Teacher : NORLAVEX_Person
    {
        /// <summary>
        /// Null after the detail-row and log-row constructors, or when a null teacher is passed;
        /// TeacherData and RefreshIds create one when none is held.
        /// </summary>
        protected DbTeacher _Teacher;
        protected string _Code;

        /// <summary>
        /// Every read copies the current property values onto the cached entity, or onto a new one
        /// if none is held. Callers get the same instance each time, and it reflects edits made
        /// since the last read. TeacherID is not copied back, so the entity keeps its
        /// own value for that.
        /// </summary>
        internal DbTeacher TeacherData
        {
            get
            {
                // Once created here the entity is kept, so later reads return the same instance
                // and HasTeacher becomes true.
                if (_Teacher == null)
                {
                    _Teacher = new DbTeacher();
                }

                _Teacher.PersonID = PersonID;

                _Teacher.Key = TeacherKey;
                _Teacher.Code = Code;
                _Teacher.ProposedLoad = ProposedLoad;
                _Teacher.ProposedAllotment = ProposedAllotment;
                _Teacher.DaysUnavailable = DaysUnavailable;
                _Teacher.PeriodsUnavailable = PeriodsUnavailable;
                _Teacher.ConsecutivePeriods = ConsecutivePeriods;
                _Teacher.MaxYDLoad = MaxYDLoad;
                _Teacher.ActualLoad = ActualLoad;
                _Teacher.FinalLoad = FinalLoad;
                _Teacher.PeriodsOff = PeriodsOff;
                _Teacher.Number = Number;
                _Teacher.Uncounted = Uncounted;
                _Teacher.CycleLimit = CycleLimit;
                _Teacher.OverallLimit = OverallLimit;

                _Teacher.Order = Order;
                _Teacher.Priority = Priority;
                _Teacher.SpareField1 = SpareField1;
                _Teacher.SpareField2 = SpareField2;
                _Teacher.SpareField3 = SpareField3;
                _Teacher.Eligible = Eligible;

                // These read the overridden getters, so the entity receives the _T audit values.
                _Teacher.CreatedBy = CreatedBy;
                _Teacher.CreatedOn = CreatedOn;
                _Teacher.EditedBy = EditedBy;
                _Teacher.EditedOn = EditedOn;
                _Teacher.RecycledBy = RecycledBy;
                _Teacher.RecycledOn = RecycledOn;

                return _Teacher;
            }
        }

        /// <summary>
        /// No DataMember attribute, so DataContract serialization skips TeacherKey; Number below is
        /// skipped the same way.
        /// </summary>
        public Guid TeacherKey { get; set; }

        [DataMember]
        public virtual int TeacherID { get; set; }
        [DataMember]
        public virtual int PersonID { get; set; }
        [DataMember]
        public virtual string Code
        {
            get
            {
                return _Code;
            }
            set
            {
                _Code = value;
            }
        }
        [DataMember]
        public decimal ProposedLoad { get; set; }
        [DataMember]
        public int ProposedAllotment { get; set; }
        [DataMember]
        public int DaysUnavailable { get; set; }
        [DataMember]
        public int PeriodsUnavailable { get; set; }
        [DataMember]
        public decimal MaxYDLoad { get; set; }
        [DataMember]
        public decimal ActualLoad { get; set; }
        [DataMember]
        public decimal FinalLoad { get; set; }
        [DataMember]
        public bool PeriodsOff { get; set; }
        [DataMember]
        public virtual int Priority { get; set; }
        [DataMember]
        public bool ConsecutivePeriods { get; set; }
        public int Number { get; set; }
        [DataMember]
        public decimal Uncounted { get; set; }
        [DataMember]
        public decimal? CycleLimit { get; set; }
        [DataMember]
        public decimal? OverallLimit { get; set; }
        [DataMember]
        public virtual int Order { get; set; }
        [DataMember]
        public string SpareField1 { get; set; }
        [DataMember]
        public string SpareField2 { get; set; }
        [DataMember]
        public string SpareField3 { get; set; }
        [DataMember]
        public bool Eligible { get; set; }

        /// <summary>
        /// Not part of the entity, so TeacherData never writes it; of the constructors, only the
        /// Person one sets it.
        /// </summary>
        [DataMember]
        public int? UserID { get; set; }

        [DataMember]
        public override DateTime CreatedOn
        {
            get
            {
                return _TCreatedOn;
            }
            set
            {
                // The flag only moves from false to true: setting the held value again leaves it
                // as is, and a change stays dirty even if the value is set back. DateTime !=
                // compares ticks and ignores Kind, so the same instant with a different Kind is
                // not a change.
                _IsDirty = _IsDirty || value != _TCreatedOn;

                _TCreatedOn = value;
                // Mirrors the value into the inherited field so it matches what the getter
                // returns.
                _CreatedOn = value;
            }
        }
        [DataMember]
        public override int CreatedBy
        {
            get
            {
                return _TCreatedBy;
            }
            set
            {
                _IsDirty = _IsDirty || value != _TCreatedBy;

                _TCreatedBy = value;
                _CreatedBy = value;
            }
        }
        [DataMember]
        public override DateTime EditedOn
        {
            get
            {
                return _TEditedOn;
            }
            set
            {
                _IsDirty = _IsDirty || value != _TEditedOn;

                _TEditedOn = value;
                _EditedOn = value;
            }
        }
        [DataMember]
        public override int EditedBy
        {
            get
            {
                return _TEditedBy;
            }
            set
            {
                _IsDirty = _IsDirty || value != _TEditedBy;

                _TEditedBy = value;
                _EditedBy = value;
            }
        }
        [DataMember]
        public override int? RecycledBy
        {
            get
            {
                return _TRecycledBy;
            }
            // Unlike the other four audit setters, RecycledBy and RecycledOn leave _IsDirty
            // untouched.
            set
            {
                _TRecycledBy = value;
                _RecycledBy = value;
            }
        }

        [DataMember]
        public override DateTime? RecycledOn
        {
            get
            {
                return _TRecycledOn;
            }
            set
            {
                _TRecycledOn = value;
                _RecycledOn = value;
            }
        }

        /// <summary>
        /// JsonIgnore keeps these collections out of Newtonsoft JSON output; no constructor here
        /// fills them, so they are null until assigned.
        /// </summary>
        [JsonIgnore]
        internal IEnumerable<TeacherUnavailable> TeacherPeriodsUnavailable { get; set; }
        [JsonIgnore]
        internal IEnumerable<TeacherYardDutyUnavailable> TeacherYardDutySessionsUnavailable { get; set; }
        [JsonIgnore]
        internal IEnumerable<YardDutyAreaUnavailable> TeacherYardDutyAreasUnavailable { get; set; }

        /// <summary>
        /// The constructors and RefreshIds write these fields directly, bypassing the setters, so
        /// loading values does not touch _IsDirty or the inherited audit fields.
        /// </summary>
        protected int _TCreatedBy;
        protected DateTime _TCreatedOn;
        protected int _TEditedBy;
        protected DateTime _TEditedOn;
        protected int? _TRecycledBy;
        protected DateTime? _TRecycledOn;

        public bool HasTeacher
        {
            get
            {
                return _Teacher != null;
            }
        }

        public TDS_Teacher()
        {
        }

        /// <summary>
        /// With a null teacher only the person part is filled and no entity is held; noLoad skips
        /// the user lookup, which leaves UserID null.
        /// </summary>
        internal TDS_Teacher(Person person, DbTeacher teacher, bool noLoad = false) : base(person, false, noLoad)
        {
            if (teacher != null)
            {
                TeacherID = teacher.TeacherID;
                TeacherKey = teacher.Key;
                PersonID = teacher.PersonID;
                Code = teacher.Code;
                ProposedLoad = teacher.ProposedLoad;
                ProposedAllotment = teacher.ProposedAllotment;
                DaysUnavailable = teacher.DaysUnavailable;
                PeriodsUnavailable = teacher.PeriodsUnavailable;
                ConsecutivePeriods = teacher.ConsecutivePeriods;
                MaxYDLoad = teacher.MaxYDLoad;
                ActualLoad = teacher.ActualLoad;
                FinalLoad = teacher.FinalLoad;
                PeriodsOff = teacher.PeriodsOff;
                Number = teacher.Number;
                Uncounted = teacher.Uncounted;
                CycleLimit = teacher.CycleLimit;
                OverallLimit = teacher.OverallLimit;

                Order = teacher.Order;
                Priority = teacher.Priority;
                SpareField1 = teacher.SpareField1;
                SpareField2 = teacher.SpareField2;
                SpareField3 = teacher.SpareField3;
                Eligible = teacher.Eligible;

                if (!noLoad)
                {
                    // Picks the first linked user that is neither recycled nor deleted, or null if
                    // there is none; person.Users must not be null here.
                    UserID = person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID;
                }

                _TCreatedBy = teacher.CreatedBy;
                // SpecifyKind labels the time as UTC without shifting it: 09:00 Unspecified
                // becomes 09:00 Utc.
                _TCreatedOn = DateTime.SpecifyKind(teacher.CreatedOn, DateTimeKind.Utc);
                _TEditedBy = teacher.EditedBy;
                _TEditedOn = DateTime.SpecifyKind(teacher.EditedOn, DateTimeKind.Utc);
                _TRecycledBy = teacher.RecycledBy;
                _TRecycledOn = teacher.RecycledOn == null ? null : DateTime.SpecifyKind(teacher.RecycledOn.Value, DateTimeKind.Utc);
                TeacherKey = teacher.Key;
            }

            // Kept even when null, so HasTeacher tells whether a row was supplied and TeacherData
            // updates that same instance.
            _Teacher = teacher;
        }

        /// <summary>
        /// ConsecutivePeriods, Uncounted, CycleLimit, OverallLimit, Order, Priority, Eligible and
        /// TeacherKey are not set here and keep their type defaults, and the audit times keep
        /// whatever Kind the row carries.
        /// </summary>
        internal TDS_Teacher(DO_GetTeacherDetailsResult teacher) : base(teacher)
        {
            TeacherID = teacher.TeacherID;
            PersonID = teacher.PersonID;
            Code = teacher.Code;
            ProposedLoad = teacher.ProposedLoad;
            ProposedAllotment = teacher.ProposedAllotment;
            DaysUnavailable = teacher.DaysUnavailable;
            PeriodsUnavailable = teacher.PeriodsUnavailable;
            MaxYDLoad = teacher.MaxYDLoad;
            ActualLoad = teacher.ActualLoad;
            FinalLoad = teacher.FinalLoad;
            PeriodsOff = teacher.PeriodsOff;
            Number = teacher.Number;
            SpareField1 = teacher.SpareField1;
            SpareField2 = teacher.SpareField2;
            SpareField3 = teacher.SpareField3;

            _TCreatedBy = teacher.CreatedBy;
            _TCreatedOn = teacher.CreatedOn;
            _TEditedBy = teacher.EditedBy;
            _TEditedOn = teacher.EditedOn;
            _TRecycledBy = teacher.RecycledBy;
            _TRecycledOn = teacher.RecycledOn;

            Email = teacher.EmailAddress;

            _Teacher = null;
        }

        internal TDS_Teacher(SystemLog_Teacher teacher) : base(teacher)
        {
            TeacherID = teacher.Teacher_TeacherID;
            PersonID = teacher.Teacher_PersonID;
            Code = teacher.Teacher_Code;
            ProposedLoad = teacher.Teacher_ProposedLoad;
            ProposedAllotment = teacher.Teacher_ProposedAllotment;
            DaysUnavailable = teacher.Teacher_DaysUnavailable;
            PeriodsUnavailable = teacher.Teacher_PeriodsUnavailable;
            MaxYDLoad = teacher.Teacher_MaxYDLoad;
            ActualLoad = teacher.Teacher_ActualLoad;
            FinalLoad = teacher.Teacher_FinalLoad;
            PeriodsOff = teacher.Teacher_PeriodsOff;
            Number = teacher.Teacher_Number;

            // The spare fields and Email are set to empty strings rather than read from the log
            // row; the fields the detail-row constructor skips stay at their defaults here too.
            SpareField1 = string.Empty;
            SpareField2 = string.Empty;
            SpareField3 = string.Empty;

            _TCreatedBy = teacher.Teacher_CreatedBy;
            _TCreatedOn = teacher.Teacher_CreatedOn;
            _TEditedBy = teacher.Teacher_EditedBy;
            _TEditedOn = teacher.Teacher_EditedOn;
            _TRecycledBy = teacher.Teacher_RecycledBy;
            _TRecycledOn = teacher.Teacher_RecycledOn;

            Email = string.Empty;

            _Teacher = null;
        }

        /// <summary>
        /// The two-argument UpdateDetails handles the person and requestorId first, and then only
        /// the editable teacher fields are copied. IDs, TeacherKey, Uncounted, CycleLimit,
        /// OverallLimit and the audit values keep their current values, and the held entity sees
        /// the changes only at the next TeacherData read.
        /// </summary>
        public void UpdateDetails(DbTeacher teacher, Person person, int requestorId)
        {
            UpdateDetails(person, requestorId);

            Code = teacher.Code;
            ProposedLoad = teacher.ProposedLoad;
            ProposedAllotment = teacher.ProposedAllotment;
            DaysUnavailable = teacher.DaysUnavailable;
            PeriodsUnavailable = teacher.PeriodsUnavailable;
            ConsecutivePeriods = teacher.ConsecutivePeriods;
            MaxYDLoad = teacher.MaxYDLoad;
            ActualLoad = teacher.ActualLoad;
            FinalLoad = teacher.FinalLoad;
            PeriodsOff = teacher.PeriodsOff;
            Number = teacher.Number;

            Order = teacher.Order;
            Priority = teacher.Priority;
            SpareField1 = teacher.SpareField1;
            SpareField2 = teacher.SpareField2;
            SpareField3 = teacher.SpareField3;
            Eligible = teacher.Eligible;
        }

        /// <summary>
        /// Reads the held entity back after the base class refreshes its own values. Order,
        /// Priority, Number, ConsecutivePeriods, Uncounted, the limits, the spare fields and the
        /// created and edited audit values are not reloaded.
        /// </summary>
        internal override void RefreshIds()
        {
            base.RefreshIds();

            // Creating an entity here gives the reads below a source; from this point HasTeacher
            // is true.
            if (_Teacher == null)
            {
                _Teacher = new DbTeacher();
            }

            TeacherID = _Teacher.TeacherID;
            PersonID = _Teacher.PersonID;
            Code = _Teacher.Code;
            ProposedLoad = _Teacher.ProposedLoad;
            ProposedAllotment = _Teacher.ProposedAllotment;
            DaysUnavailable = _Teacher.DaysUnavailable;
            PeriodsUnavailable = _Teacher.PeriodsUnavailable;
            MaxYDLoad = _Teacher.MaxYDLoad;
            ActualLoad = _Teacher.ActualLoad;
            FinalLoad = _Teacher.FinalLoad;
            PeriodsOff = _Teacher.PeriodsOff;
            Eligible = _Teacher.Eligible;

            _TRecycledBy = _Teacher.RecycledBy;
            // A null RecycledOn stays null; otherwise it is labelled UTC as in the Person
            // constructor.
            _TRecycledOn = _Teacher.RecycledOn == null ? null : DateTime.SpecifyKind(_Teacher.RecycledOn.Value, DateTimeKind.Utc);
        }
    }
}
