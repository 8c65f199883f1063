/*
 * Wraps a stored Subject record as a serializable data-contract object and records whether any of
 * its exposed values has changed. The two internal constructors fill the backing fields directly
 * from either a Subject entity or a SystemLog_Subject row, then clear the dirty flag. After that,
 * each property setter raises the flag when it is given a different value. SubjectData copies the
 * fields back into the held Subject, creating one if none is held. RefreshIds reads the ID back
 * from that held entity, so it depends on an instance built from a Subject.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_Subject
    {
        /// <summary>
        /// Holds the entity given to the Subject constructor, so SubjectData and RefreshIds work on
        /// that same instance. It stays null after the default or log-row constructor until
        /// SubjectData creates one.
        /// </summary>
        private Subject subject = null;

        /// <summary>
        /// The constructors assign these backing fields directly, so loading a record does not pass
        /// through the setters' change check.
        /// </summary>
        protected Guid _SubjectKey;
        protected int _ID;
        protected int _SchoolID;
        protected string _Code;
        protected string _BOSCode;
        protected string _Name;
        protected string _Description;
        protected int? _NoOfSubgrids;
        protected int? _UnitValue;
        protected string _SubjectValue;
        protected string _Gender;
        protected int _OrderNo;
        protected int? _GroupOrderNo;
        protected bool _Status;
        protected int _Subgrid;
        protected int _MaxClassSize;
        protected bool _AllowGenderBreaches;
        protected bool _AllowPrerequisiteBreaches;
        /// <summary>
        /// May be null when loaded from a Subject; SubjectData turns null into an empty string.
        /// </summary>
        protected string _yearLevel;
        protected decimal _load;
        protected DateTime _CreatedOn;
        protected int _CreatedBy;
        protected DateTime _EditedOn;
        protected int _EditedBy;
        protected int? _RecycledBy;
        protected DateTime? _RecycledOn;

        /// <summary>
        /// Once true, only a constructor sets this back to false; neither the setters nor
        /// SubjectData clear it.
        /// </summary>
        protected bool _IsDirty;

        #region Properties
        /// <summary>
        /// Every read overwrites the mapped fields on the same cached Subject, so changes made
        /// directly to the returned entity are replaced on the next read. ID, Status, GroupOrderNo,
        /// Subgrid and the spare fields are not copied across.
        /// </summary>
        internal Subject SubjectData
        {
            get
            {
                if (subject == null)
                {
                    subject = new Subject();
                }

                subject.Key = _SubjectKey;
                subject.SchoolID = _SchoolID;
                subject.Name = _Name;
                subject.Description = _Description;
                subject.Code = _Code;
                subject.BOSCode = _BOSCode;
                subject.NoOfSubgrids = _NoOfSubgrids;
                subject.UnitValue = _UnitValue;
                subject.SubjectValue = _SubjectValue;
                subject.Gender = _Gender;
                subject.AllowGenderBreaches = _AllowGenderBreaches;
                subject.AllowPrerequisiteBreaches = _AllowPrerequisiteBreaches;
                // A null year level is written as an empty string. A record built from a log row
                // already holds "0" here.
                subject.YearLevel = _yearLevel ?? "";
                subject.Load = _load;
                subject.OrderNo = _OrderNo;
                subject.MaxClassSize = _MaxClassSize;
                subject.CreatedOn = _CreatedOn;
                subject.CreatedBy = _CreatedBy;
                subject.EditedOn = _EditedOn;
                subject.EditedBy = _EditedBy;
                subject.RecycledBy = _RecycledBy;
                subject.RecycledOn = _RecycledOn;

                return subject;
            }
        }

        [DataMember]
        public Guid SubjectKey
        {
            get { return _SubjectKey; }
            set
            {
                // The OR keeps the flag raised once any change has happened, and assigning an
                // equal value leaves it alone. For example, setting Name "Maths" to "Maths" keeps
                // the flag false; setting it to "Art" makes it true; setting it back to "Maths"
                // leaves it true.
                _IsDirty = _IsDirty || value != _SubjectKey;
                _SubjectKey = value;
            }
        }
        [DataMember]
        public int ID
        {
            get { return _ID; }
            // Only assembly code can change the ID, as the constructors and RefreshIds do.
            internal set
            {
                _IsDirty = _IsDirty || value != _ID;
                _ID = value;
            }
        }
        [DataMember]
        public int SchoolID
        {
            get { return _SchoolID; }
            set
            {
                _IsDirty = _IsDirty || value != _SchoolID;
                _SchoolID = value;
            }
        }
        [DataMember]
        public string Code
        {
            get { return _Code; }
            set
            {
                // For strings, != compares text, so an equal but separate string instance does not
                // count as a change.
                _IsDirty = _IsDirty || value != _Code;
                _Code = value;
            }
        }
        [DataMember]
        public string BOSCode
        {
            get { return _BOSCode; }
            set
            {
                _IsDirty = _IsDirty || value != _BOSCode;
                _BOSCode = value;
            }
        }
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                _IsDirty = _IsDirty || value != _Name;
                _Name = value;
            }
        }
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set
            {
                _IsDirty = _IsDirty || value != _Description;
                _Description = value;
            }
        }
        [DataMember]
        public int? NoOfSubgrids
        {
            get { return _NoOfSubgrids; }
            set
            {
                // Lifted comparison on int?: null against 3 counts as a change, while null against
                // null does not.
                _IsDirty = _IsDirty || value != _NoOfSubgrids;
                _NoOfSubgrids = value;
            }
        }
        [DataMember]
        public int? UnitValue
        {
            get { return _UnitValue; }
            set
            {
                _IsDirty = _IsDirty || value != _UnitValue;
                _UnitValue = value;
            }
        }
        [DataMember]
        public string SubjectValue
        {
            get { return _SubjectValue; }
            set
            {
                _IsDirty = _IsDirty || value != _SubjectValue;
                _SubjectValue = value;
            }
        }

        [DataMember]
        public int MaxClassSize
        {
            get { return _MaxClassSize; }
            set
            {
                _IsDirty = _IsDirty || value != _MaxClassSize;
                _MaxClassSize = value;
            }
        }
        [DataMember]
        public string Gender
        {
            get { return _Gender; }
            set
            {
                _IsDirty = _IsDirty || value != _Gender;
                _Gender = value;
            }
        }
        [DataMember]
        public int OrderNo
        {
            get { return _OrderNo; }
            set
            {
                _IsDirty = _IsDirty || value != _OrderNo;
                _OrderNo = value;
            }
        }
        [DataMember]
        public int? GroupOrderNo
        {
            get { return _GroupOrderNo; }
            set
            {
                _IsDirty = _IsDirty || value != _GroupOrderNo;
                _GroupOrderNo = value;
            }
        }
        [DataMember]
        public bool Status
        {
            get { return _Status; }
            set
            {
                _IsDirty = _IsDirty || value != _Status;
                _Status = value;
            }
        }
        [DataMember]
        public int Subgrid
        {
            get { return _Subgrid; }
            set
            {
                _IsDirty = _IsDirty || value != _Subgrid;
                _Subgrid = value;
            }
        }
        [DataMember]
        public bool AllowGenderBreaches
        {
            get { return _AllowGenderBreaches; }
            set
            {
                _IsDirty = _IsDirty || value != _AllowGenderBreaches;
                _AllowGenderBreaches = value;
            }
        }
        [DataMember]
        public bool AllowPrerequisiteBreaches
        {
            get { return _AllowPrerequisiteBreaches; }
            set
            {
                _IsDirty = _IsDirty || value != _AllowPrerequisiteBreaches;
                _AllowPrerequisiteBreaches = value;
            }
        }
        [DataMember]
        public string YearLevel
        {
            get { return _yearLevel; }
            set
            {
                _IsDirty = _IsDirty || value != _yearLevel;
                _yearLevel = value;
            }
        }
        [DataMember]
        public decimal Load
        {
            get { return _load; }
            set
            {
                _IsDirty = _IsDirty || value != _load;
                _load = value;
            }
        }
        /// <summary>
        /// Without DataMember these two are left out by the DataContract serializer. They also
        /// bypass dirty tracking and SubjectData.
        /// </summary>
        public string? SpareField1 { get; set; }
        public string? SpareField2 { get; set; }
        [DataMember]
        public DateTime CreatedOn
        {
            get { return _CreatedOn; }
            // The audit fields can only be set from this assembly or subclasses, but those writes
            // are still tracked for changes.
            protected internal set
            {
                _IsDirty = _IsDirty || value != _CreatedOn;
                _CreatedOn = value;
            }
        }
        [DataMember]
        public int CreatedBy
        {
            get { return _CreatedBy; }
            protected internal set
            {
                _IsDirty = _IsDirty || value != _CreatedBy;
                _CreatedBy = value;
            }
        }
        [DataMember]
        public DateTime EditedOn
        {
            get { return _EditedOn; }
            protected internal set
            {
                _IsDirty = _IsDirty || value != _EditedOn;
                _EditedOn = value;
            }
        }
        [DataMember]
        public int EditedBy
        {
            get { return _EditedBy; }
            protected internal set
            {
                _IsDirty = _IsDirty || value != _EditedBy;
                _EditedBy = value;
            }
        }
        [DataMember]
        public int? RecycledBy
        {
            get { return _RecycledBy; }
            internal set
            {
                _IsDirty = _IsDirty || value != _RecycledBy;
                _RecycledBy = value;
            }
        }
        [DataMember]
        public DateTime? RecycledOn
        {
            get { return _RecycledOn; }
            internal set
            {
                _IsDirty = _IsDirty || value != _RecycledOn;
                _RecycledOn = value;
            }
        }

        /// <summary>
        /// Read-only outside this class; only the setters and SetDirty raise it.
        /// </summary>
        internal bool IsDirty
        {
            get { return _IsDirty; }
        }
        #endregion Properties
		#region Constructor
        public TDS_Subject()
        {
        }
        /// <summary>
        /// Loads every mapped value from the entity and keeps the entity for later write-back.
        /// </summary>
        internal TDS_Subject(Subject subject)
            : this()
		{
            // This goes through the ID setter, which raises the dirty flag for any nonzero ID. The
            // reset at the end of this constructor undoes that, so the reset must stay after this
            // line.
            this.ID = subject.ID;
			_SubjectKey = subject.Key;
			_SchoolID = subject.SchoolID;
			_Code = subject.Code;
			_BOSCode = subject.BOSCode;
			_Name = subject.Name;
			_Description = subject.Description;
			_NoOfSubgrids = subject.NoOfSubgrids;
			_UnitValue = subject.UnitValue;
			_SubjectValue = subject.SubjectValue;
			_Gender = subject.Gender;
			_OrderNo = subject.OrderNo;
			_MaxClassSize = subject.MaxClassSize;
			_AllowGenderBreaches = subject.AllowGenderBreaches;
			_AllowPrerequisiteBreaches = subject.AllowPrerequisiteBreaches;
			_yearLevel = subject.YearLevel;
			_load = subject.Load;
			// SpecifyKind only labels the stored time as UTC; it does not shift the clock value.
			// The same applies to EditedOn and RecycledOn below.
			_CreatedOn = DateTime.SpecifyKind(subject.CreatedOn, DateTimeKind.Utc);
			_CreatedBy = subject.CreatedBy;
			_EditedOn = DateTime.SpecifyKind(subject.EditedOn, DateTimeKind.Utc);
			_EditedBy = subject.EditedBy;
            _RecycledBy = subject.RecycledBy;
            // Keeps a null RecycledOn as null and labels only a present value as UTC.
            _RecycledOn = subject.RecycledOn.HasValue ? DateTime.SpecifyKind(subject.RecycledOn.Value, DateTimeKind.Utc) : null;
			// Subgrid is fixed to 1 rather than read from the entity. Status and GroupOrderNo are
			// not read either, so they keep their defaults of false and null.
			_Subgrid = 1; 
            // Clears the flag that the ID assignment may have raised, so a freshly loaded record
            // starts clean.
            _IsDirty = false;

            // Later SubjectData reads update this same entity instead of a new one.
            this.subject = subject;
		}

        /// <summary>
        /// Builds a view from a log row whose fields carry a Subject_ prefix. Unlike the Subject
        /// constructor, this one reads Status. It does not set the key, which stays empty, and it
        /// copies the times without marking them as UTC.
        /// </summary>
        internal TDS_Subject(SystemLog_Subject subject)
            : this()
        {
            ID = subject.Subject_ID;
            _SchoolID = subject.Subject_SchoolID;
            _Code = subject.Subject_Code;
            _BOSCode = subject.Subject_BOSCode;
            _Name = subject.Subject_Name;
            _Description = subject.Subject_Description;
            _NoOfSubgrids = subject.Subject_NoOfSubgrids;
            _UnitValue = subject.Subject_UnitValue;
            _SubjectValue = subject.Subject_SubjectValue;
            _Gender = subject.Subject_Gender;
            _OrderNo = subject.Subject_OrderNo;
            _MaxClassSize = subject.Subject_MaxClassSize;
            _Status = subject.Subject_Status;
            _AllowGenderBreaches = subject.Subject_AllowGenderBreaches;
            _AllowPrerequisiteBreaches = subject.Subject_AllowPrerequisiteBreaches;
            // Year level and load are not taken from the log row; they are set to "0" and 0.
            _yearLevel = "0";
            _load = 0;
            _CreatedOn = subject.Subject_CreatedOn;
            _CreatedBy = subject.Subject_CreatedBy;
            _EditedOn = subject.Subject_EditedOn;
            _EditedBy = subject.Subject_EditedBy;
            _RecycledBy = subject.Subject_RecycledBy;
            _RecycledOn = subject.Subject_RecycledOn;
            _Subgrid = 1;
            // Undoes the dirty flag raised by the ID setter above.
            _IsDirty = false;

            // No entity is held, so SubjectData will create a fresh Subject. RefreshIds needs a
            // held entity and must not be called on an instance built here.
            this.subject = null;
        }
        #endregion Constructor

        /// <summary>
        /// Sets the business object entity model as modified
        /// </summary>
        public void SetDirty()
        {
            // Raises the flag even when no value has changed, so the record counts as modified.
            _IsDirty = true;
        }
        /// <summary>
        /// Copies the held entity's ID through the setter, so a different ID raises the dirty flag.
        /// It needs a held Subject, from the Subject constructor or an earlier SubjectData read.
        /// </summary>
        internal void RefreshIds()
        {
            ID = subject.ID;
        }
    }
}
