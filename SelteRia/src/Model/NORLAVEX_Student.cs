/*
 * A student record layered on NORLAVEX_Person that keeps the student table's columns in protected
 * fields and exposes them through DataContract properties. Most of those setters raise the shared
 * _IsDirty flag when a value changes. Values enter the fields from a Person and Student entity
 * pair, from a SystemLog_Student row, or through RefreshIds, which re-reads them from the held
 * entity. StudentData goes the other way and copies the fields back onto that entity. The audit
 * properties keep a student-level copy and the base Person copy in step, and
 * GetPrimaryEmailAddress fetches addresses through Business.StudentData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Newtonsoft.Json;

using SelteRia.Model.Email;
using SelteRia.Model.IOMapping;


namespace SelteRia.Model
{
  [DataContract]
  public class NORLAVEX_Student: NORLAVEX_Person
  {
    //DON'T FORGET TO UPDATE REFRESHIDS WHEN CHANGING VALUES FROM THE DB
    protected DBData.Primary.Model.Student student;

    #region Caching
    
    /// <summary>
    /// Holds the address GetPrimaryEmailAddress returns; both constructors start it as null.
    /// </summary>
    protected TDS_EmailAddress _primaryEmailAddress;
    protected readonly bool _primaryEmailAddressLoaded;

    #endregion


    #region Properties

    #region Linked Table Data
    /// <summary>
    /// Each read pushes the current field values onto the held entity and returns that same
    /// instance, so edits made through the properties reach the entity only when this getter runs.
    /// If no entity is held, one is created and kept, so HasStudent is true from then on.
    /// </summary>
    internal DBData.Primary.Model.Student StudentData
    {
      get
      {
        if (student == null)
        {
          // A log-built or deserialised instance has no entity, so it gets an empty one here
          // before the fields are written into it.
          student = new DBData.Primary.Model.Student();
        }

        // The copy runs on every access, so any value set directly on the returned entity is
        // overwritten by the field values the next time this getter is read.
        student.Key = _StudentKey;
        student.PersonID = _PersonID;
        student.Code = _Code;
        student.BOSCode = _BOSCode;
        student.HomeGroup = _HomeGroup;
        student.House = _House;
        student.RollClass = _RollClass;
        student.YearLevel = _YearLevel;
        student.UnitCutoff = _UnitCutoff;
        student.UnitsToAssign = _UnitsToAssign;
        student.Number = _Number;
        student.AllowPrerequisiteBreaches = _AllowPrerequisiteBreaches;
        student.AllowGenderBreaches = _AllowGenderBreaches;
        student.AllowUnitBreaches = _AllowUnitBreaches;
        student.AllowMinPreferenceBreaches = _AllowMinPreferenceBreaches;
        student.SpareField1 = SpareField1;
        student.SpareField2 = SpareField2;
        student.SpareField3 = SpareField3;
        student.CreatedOn = _SCreatedOn;
        student.CreatedBy = _SCreatedBy;
        student.EditedOn = _SEditedOn;
        student.EditedBy = _SEditedBy;
        student.RecycledBy = _SRecycledBy;
        student.RecycledOn = _SRecycledOn;

        return student;
      }
    }
    #endregion

    #region Static Linked Data
    /// <summary>
    /// Backing fields for the student columns; the properties below read and write these rather
    /// than the entity.
    /// </summary>
    protected Guid _StudentKey;
    protected int _StudentID;
    protected int _PersonID;
    protected string _Code;
    protected string _BOSCode;
    protected string _HomeGroup;
    protected string _House;
    protected string _RollClass;
    protected string _YearLevel; //should change to int
    protected string _Set;
    protected int _UnitCutoff;
    protected int _UnitsToAssign;
    protected int _Number;
    protected bool _AllowPrerequisiteBreaches;
    protected bool _AllowGenderBreaches;
    protected bool _AllowUnitBreaches;
    protected bool _AllowMinPreferenceBreaches;
    protected bool _LockLessons;
    protected int _DefaultEmailID;

    protected string _spareField1;
    protected string _spareField2;
    protected string _spareField3;

    /// <summary>
    /// Student-level audit copies, kept apart from the base Person audit fields that the overridden
    /// properties also update.
    /// </summary>
    protected DateTime _SCreatedOn;
    protected int _SCreatedBy;
    protected DateTime _SEditedOn;
    protected int _SEditedBy;
    protected int? _SRecycledBy;
    protected DateTime? _SRecycledOn;
    #endregion

    #region Dynamic Linked Data

    [DataMember()]
    public Guid StudentKey
    {
      get { return _StudentKey; }
      set
      {
        // The flag is sticky: it only ever goes from false to true here. Example: Code "A" set to
        // "A" leaves it unchanged, set to "B" turns it on, and setting it back to "A" leaves it
        // on.
        _IsDirty = _IsDirty || value != _StudentKey;
        _StudentKey = value;
      }
    }
    [DataMember()]
    public int StudentID
    {
      get { return _StudentID; }
      set
      {
        _IsDirty = _IsDirty || value != _StudentID;
        _StudentID = value;
      }
    }
    [DataMember()]
    public int PersonID
    {
      get { return _PersonID; }
      set
      {
        _IsDirty = _IsDirty || value != _PersonID;
        _PersonID = value;
      }
    }
    [DataMember()]
    public string Code
    {
      get { return _Code; }
      set
      {
        _IsDirty = _IsDirty || value != _Code;
        _Code = value;
      }
    }
    [DataMember()]
    public string BOSCode
    {
      get { return _BOSCode; }
      set
      {
        _IsDirty = _IsDirty || value != _BOSCode;
        _BOSCode = value;
      }
    }
    [DataMember()]
    public string HomeGroup
    {
      get { return _HomeGroup; }
      set
      {
        _IsDirty = _IsDirty || value != _HomeGroup;
        _HomeGroup = value;
      }
    }
    [DataMember()]
    public string House
    {
      get { return _House; }
      set
      {
        _IsDirty = _IsDirty || value != _House;
        _House = value;
      }
    }
    [DataMember()]
    public string RollClass
    {
      get { return _RollClass; }
      set
      {
        _IsDirty = _IsDirty || value != _RollClass;
        _RollClass = value;
      }
    }
    [DataMember()]
    public string YearLevel
    {
      get { return _YearLevel; }
      set
      {
        _IsDirty = _IsDirty || value != _YearLevel;
        _YearLevel = value;
      }
    }
    [DataMember()]
    public string Email
    {
      get { return _Email; }
      set
      {
        _IsDirty = _IsDirty || value != _Email;
        _Email = value;
      }
    }
    [DataMember()]
    public string Set
    {
      get { return _Set; }
      set
      {
        _IsDirty = _IsDirty || value != _Set;
        _Set = value;
      }
    }
    [DataMember()]
    public int UnitCutoff
    {
      get { return _UnitCutoff; }
      set
      {
        _IsDirty = _IsDirty || value != _UnitCutoff;
        _UnitCutoff = value;
      }
    }
    [DataMember()]
    public int UnitsToAssign
    {
      get { return _UnitsToAssign; }
      set
      {
        _IsDirty = _IsDirty || value != _UnitsToAssign;
        _UnitsToAssign = value;
      }
    }
    [DataMember()]
    public int Number
    {
      get { return _Number; }
      set
      {
        _IsDirty = _IsDirty || value != _Number;
        _Number = value;
      }
    }
    [DataMember()]
    public bool AllowPrerequisiteBreaches
    {
      get { return _AllowPrerequisiteBreaches; }
      set
      {
        _IsDirty = _IsDirty || value != _AllowPrerequisiteBreaches;
        _AllowPrerequisiteBreaches = value;
      }
    }
    [DataMember()]
    public bool AllowGenderBreaches
    {
      get { return _AllowGenderBreaches; }
      set
      {
        _IsDirty = _IsDirty || value != _AllowGenderBreaches;
        _AllowGenderBreaches = value;
      }
    }
    [DataMember()]
    public bool AllowUnitBreaches
    {
      get { return _AllowUnitBreaches; }
      set
      {
        _IsDirty = _IsDirty || value != _AllowUnitBreaches;
        _AllowUnitBreaches = value;
      }
    }
    [DataMember()]
    public bool AllowMinPreferenceBreaches
    {
      get { return _AllowMinPreferenceBreaches; }
      set
      {
        _IsDirty = _IsDirty || value != _AllowMinPreferenceBreaches;
        _AllowMinPreferenceBreaches = value;
      }
    }
    [DataMember()]
    public bool LockLessons
    {
      get { return _LockLessons; }
      set
      {
        _IsDirty = _IsDirty || value != _LockLessons;
        _LockLessons = value;
      }
    }
    /// <summary>
    /// Plain auto-properties with no dirty tracking and no DataMember, so they are not part of the
    /// data contract.
    /// </summary>
    public Int32 SubmitOrder { get; set; }
    public String StudyStream { get; set; }
    #region SpareFields
    [DataMember()]
    public string SpareField1
    {
      get { return _spareField1; }
      set
      {
        _IsDirty = _IsDirty || value != _spareField1;
        _spareField1 = value;
      }
    }
    [DataMember()]
    public string SpareField2
    {
      get { return _spareField2; }
      set
      {
        _IsDirty = _IsDirty || value != _spareField2;
        _spareField2 = value;
      }
    }
    [DataMember()]
    public string SpareField3
    {
      get { return _spareField3; }
      set
      {
        _IsDirty = _IsDirty || value != _spareField3;
        _spareField3 = value;
      }
    }
    #endregion
    [DataMember()]
    public int DefaultEmailID
    {
      get { return _DefaultEmailID; }
      set
      {
        _IsDirty = _IsDirty || value != _DefaultEmailID;
        _DefaultEmailID = value;
      }
    }

    /// <summary>
    /// Filled only by the entity constructor when noLoad is false; it does not touch _IsDirty.
    /// </summary>
    [DataMember()] public int? UserID { get; set; }
    #endregion

    #region NavigationProperties
    public IEnumerable<StudentLesson> StudentLessons { get; set; }
    #endregion

    #region Static WithGetProperties
    /// <summary>
    /// The getter returns the student copy, while the setter writes both the student and base
    /// fields so either view reports the new value.
    /// </summary>
    [DataMember()]
    public override DateTime CreatedOn
    {
      get { return _SCreatedOn; }
      set
      {
        _IsDirty = _IsDirty || value != _SCreatedOn;
        _SCreatedOn = value;
        _CreatedOn = value;
      }
    }
    [DataMember()]
    public override int CreatedBy
    {
      get { return _SCreatedBy; }
      set
      {
        _IsDirty = _IsDirty || value != _SCreatedBy;
        _SCreatedBy = value;
        _CreatedBy = value;
      }
    }
    [DataMember()]
    public override DateTime EditedOn
    {
      get { return _SEditedOn; }
      set
      {
        _IsDirty = _IsDirty || value != _SEditedOn;
        _SEditedOn = value;
        _EditedOn = value;
      }
    }
    [DataMember()]
    public override int EditedBy
    {
      get { return _SEditedBy; }
      set
      {
        _IsDirty = _IsDirty || value != _SEditedBy;
        _SEditedBy = value;
        _EditedBy = value;
      }
    }
    [DataMember()]
    public override int? RecycledBy
    {
      // Unlike the Created and Edited pairs, the recycle getters read the base fields, which the
      // constructors fill with the student's recycle values.
      get { return _RecycledBy; }
      set
      {
        _IsDirty = _IsDirty || value != _RecycledBy;
        _SRecycledBy = value;
        _RecycledBy = value;
      }
    }
    [DataMember()]
    public override DateTime? RecycledOn
    {
      get { return _RecycledOn; }
      set
      {
        _IsDirty = _IsDirty || value != _RecycledOn;
        _SRecycledOn = value;
        _RecycledOn = value;
      }
    }
    #endregion

    #region Remote Data
    public string ParentEmail1 { get; set; }
    public string ParentEmail2 { get; set; }
    public string ParentEmail3 { get; set; }
    public string ParentEmail4 { get; set; }

    #endregion

    #region Additional Methods
    /// <summary>
    /// True once an entity is held, which includes after the first StudentData read has created an
    /// empty one.
    /// </summary>
    public Boolean HasStudent { get { return student != null; } }
    #endregion

    #endregion

    #region Constructors
    public NORLAVEX_Student() //Needed for deserialisation
    {
      // Assigning 0 over the default 0 leaves _IsDirty as it was, because the setter only raises
      // it on a change.
      StudentID = 0;
    }
    /// <summary>
    /// Copies the student columns from the entity and passes the person to the base. noLoad skips
    /// the Users and PersonEmailAddresses navigation reads, which leaves UserID null, the email
    /// empty and DefaultEmailID at 0.
    /// </summary>
    internal NORLAVEX_Student(DBData.Primary.Model.Person person, DBData.Primary.Model.Student student, Boolean noLoad = false) : base(person, false, noLoad)
    {
      this._StudentKey = student.Key;
      this._StudentID = student.StudentID;
      this._PersonID = student.PersonID;
      this._Code = student.Code;
      this._BOSCode = student.BOSCode;
      this._HomeGroup = student.HomeGroup;
      this._House = student.House;
      this._RollClass = student.RollClass;
      this._YearLevel = student.YearLevel;
      this._UnitCutoff = student.UnitCutoff;
      this._UnitsToAssign = student.UnitsToAssign;
      this._Number = student.Number;
      this._AllowPrerequisiteBreaches = student.AllowPrerequisiteBreaches;
      this._AllowGenderBreaches = student.AllowGenderBreaches;
      this._AllowUnitBreaches = student.AllowUnitBreaches;
      this._AllowMinPreferenceBreaches = student.AllowMinPreferenceBreaches;
      this._StudentKey = student.Key;
      this._spareField1 = student.SpareField1;
      this._spareField2 = student.SpareField2;
      this._spareField3 = student.SpareField3;

      if (!noLoad)
      {
        // Takes the first user that is neither recycled nor deleted; with none, the
        // null-conditional leaves UserID null.
        this.UserID = person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID;
      }

      // SpecifyKind only labels the stored value as UTC without shifting it, so 09:00 read from
      // the database stays 09:00.
      this._SCreatedOn = DateTime.SpecifyKind(student.CreatedOn, DateTimeKind.Utc);
      this._SCreatedBy = student.CreatedBy;
      this._SEditedOn = DateTime.SpecifyKind(student.EditedOn, DateTimeKind.Utc);
      this._SEditedBy = student.EditedBy;
      // Recycle fields go into the base fields and the student copies here, so StudentData writes
      // back the loaded values unless a setter has run.
      this._RecycledBy = student.RecycledBy;
      this._RecycledOn = student.RecycledOn!= null ? DateTime.SpecifyKind(student.RecycledOn.Value, DateTimeKind.Utc): null;
      this._SRecycledBy = this._RecycledBy;
      this._SRecycledOn = this._RecycledOn;

      // The Any check guards the Single below, which would throw on an empty sequence.
      if (!noLoad && person.PersonEmailAddresses.Where(p => !p.RecycledOn.HasValue).Any())
      {
        // Ordering descending by Primary puts true before false, so a primary address wins.
        // Example: links to a non-primary X and a primary Y yield Y; with no primary, the first
        // non-recycled link in sequence order is used.
        DBData.Primary.Model.EmailAddress emailAdress = person.PersonEmailAddresses
          .Where(p => !p.RecycledOn.HasValue)
          .OrderByDescending(p => p.EmailAddress.Primary)
          .Select(p => p.EmailAddress)
          .Take(1)
          .Single();
        this._DefaultEmailID = emailAdress.ID;
        this._Email = emailAdress.Address;
      }
      else
      {
        this._DefaultEmailID = 0;
        this._Email = string.Empty;
      }

      this._primaryEmailAddress = null;
      this._primaryEmailAddressLoaded = false;

      // Keeps the loaded entity so StudentData and RefreshIds work on the same instance.
      this.student = student;
    }
    /// <summary>
    /// Builds a read-only style snapshot from a log row. No key, units-to-assign or number columns
    /// are read, and no email is loaded.
    /// </summary>
    internal NORLAVEX_Student(DBData.Primary.Model.SystemLog_Student student) : base(student)
    {
      this._StudentID = student.Student_StudentID;
      this._PersonID = student.Student_PersonID;
      this._Code = student.Student_Code;
      this._BOSCode = student.Student_BOSCode;
      this._HomeGroup = student.Student_HomeGroup;
      this._House = student.Student_House;
      this._RollClass = student.Student_RollClass;
      this._YearLevel = student.Student_YearLevel;
      this._UnitCutoff = student.Student_UnitCutoff;
      this._AllowPrerequisiteBreaches = student.Student_AllowPrerequisiteBreaches;
      this._AllowGenderBreaches = student.Student_AllowGenderBreaches;
      this._AllowUnitBreaches = student.Student_AllowUnitBreaches;
      this._AllowMinPreferenceBreaches = student.Student_AllowMinPreferenceBreaches;
      this._LockLessons = student.Student_LockLessons;
      this._SCreatedOn = student.Student_CreatedOn;
      this._SCreatedBy = student.Student_CreatedBy;
      this._SEditedOn = student.Student_EditedOn;
      this._SEditedBy = student.Student_EditedBy;
      this._RecycledBy = student.Student_RecycledBy;
      this._RecycledOn = student.Student_RecycledOn;

      this._DefaultEmailID = 0;
      this._Email = string.Empty;
      this._primaryEmailAddress = null;
      this._primaryEmailAddressLoaded = false;

      // No entity is held, so HasStudent is false until StudentData creates one.
      this.student = null;
    }
    #endregion
    #region Methods

    #region Email Methods
    /// <summary>
    /// Loads the student through Business.StudentData with the requestor's id and picks the address
    /// flagged Primary. If none is flagged it takes the first address, and it returns null when the
    /// student has no addresses.
    /// </summary>
    public async Task<TDS_EmailAddress> GetPrimaryEmailAddress(int requestorId)
    {
      if (!_primaryEmailAddressLoaded)
      {
        var student = await Business.StudentData.GetStudent(StudentID, requestorId);
        // The null-coalescing fallback only applies when no address has Primary set; an empty list
        // gives null from both sides.
        EmailAddress email = student.Emails.FirstOrDefault(a => a.Primary) ?? student.Emails.FirstOrDefault();

        // Copies the id, address and primary flag into a new TDS_EmailAddress rather than
        // returning the EmailAddress itself.
        _primaryEmailAddress = email != null ? new TDS_EmailAddress()
        {
          ID = email.ID,
          Address = email.Address,
          Primary = email.Primary,
        } : null;
      }

      return _primaryEmailAddress;
    }
    #endregion

    /// <summary>
    /// Re-reads the student fields from the held entity after the base refresh.
    /// </summary>
    internal override void RefreshIds()
    {
      // The base refresh runs first so that person-level values are current before the
      // student-level ones are overwritten.
      base.RefreshIds();

      // With no entity held, an empty one is created, so every field below takes the entity's
      // defaults, for example _StudentID becomes 0 and _Code null.
      if (student == null)
      {
        student = new DBData.Primary.Model.Student();
      }

      this._StudentID = student.StudentID;
      this._PersonID = student.PersonID;
      this._Code = student.Code;
      this._BOSCode = student.BOSCode;
      this._HomeGroup = student.HomeGroup;
      this._House = student.House;
      this._RollClass = student.RollClass;
      this._YearLevel = student.YearLevel;
      this._UnitCutoff = student.UnitCutoff;
      this._AllowPrerequisiteBreaches = student.AllowPrerequisiteBreaches;
      this._AllowGenderBreaches = student.AllowGenderBreaches;
      this._AllowUnitBreaches = student.AllowUnitBreaches;
      this._AllowMinPreferenceBreaches = student.AllowMinPreferenceBreaches;
      // The same UTC labelling as the constructor, so dates from a refresh match the kind of dates
      // from a fresh load.
      this._SCreatedOn = DateTime.SpecifyKind(student.CreatedOn, DateTimeKind.Utc);
      this._SCreatedBy = student.CreatedBy;
      this._SEditedOn = DateTime.SpecifyKind(student.EditedOn, DateTimeKind.Utc);
      this._SEditedBy = student.EditedBy;
      this._RecycledBy = student.RecycledBy;
      this._RecycledOn = student.RecycledOn != null ? DateTime.SpecifyKind(student.RecycledOn.Value, DateTimeKind.Utc) : null;

    }
    #endregion
  }
}
