using System.Collections.Generic;
using System.Runtime.Serialization;

using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.WebPreferences
{
  using Model = SelteRia.DBData.Primary.Model;
  
  /// <summary>
  /// Group on which students can mark their preferences.
  /// </summary>
  [DataContract]
  public class WP_Group
  {
    #region Properties
    /// <summary>
    /// Record this group was built from, or the one created by Data; null until either happens.
    /// </summary>
    private Model.WP_Group data;
    /// <summary>
    /// Writes the current property values onto the backing record, creating it on first use. ID is
    /// never copied onto the record, so a new record keeps the key the database gives it. Subjects
    /// are not copied.
    /// </summary>
    internal Model.WP_Group Data
    {
      get
      {
        if (data == null) {
          data = new Model.WP_Group();
  }
        data.WP_FileID = FileID;
        data.Code = Code;
        data.Name = Name;
        data.PreferenceTotal = PreferenceTotal;
        data.ReserveTotal = ReserveTotal;
        data.MinPreferences = MinPreferences;
        data.MinReserves = MinReserves;
        data.AllowGenderBreach = AllowGenderBreach;
        data.AllowMinPrfBreach = AllowMinPrfBreach;
        data.AllowPrereqBreach = AllowPrereqBreach;
        data.AllowPrfncReorder = AllowPrfncReorder;
        data.Status = Status;
        data.Order = Order;
        data.CreatedOn = CreatedOn;
        data.CreatedBy = CreatedBy;
        data.EditedOn = EditedOn;
        data.EditedBy = EditedBy;
        data.RecycledOn = RecycledOn;
        data.RecycledBy = RecycledBy;
        return data;
  }
    }
    public bool HasData
    {
      get
      {
        return data != null;
  }
    }

    #region Group
    /// <summary>
    /// Identifier.
    /// </summary>
    [DataMember]
    public long ID
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// ID of the file this group is linked to.
    /// </summary>
    [DataMember]
    public int FileID
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// Code of this group. Used to link with external systems.
    /// </summary>
    [DataMember]
    public string Code
    {
      get;
      set;
    }
    /// <summary>
    /// Name of this group.
    /// </summary>
    [DataMember]
    public string Name
    {
      get;
      set;
    }
    /// <summary>
    /// Determines how many times this group must be marked as preferred.
    /// </summary>
    [DataMember]
    public int PreferenceTotal
    {
      get;
      set;
    }
    /// <summary>
    /// Determines how many times this group must be marked as reserve.
    /// </summary>
    [DataMember]
    public int ReserveTotal
    {
      get;
      set;
    }
    /// <summary>
    /// Determines hte minimum number of courses that must be selected.
    /// </summary>
    [DataMember]
    public int MinPreferences
    {
      get;
      set;
    }
    /// <summary>
    /// Determines the minimum number of reserves that must be selected.
    /// </summary>
    [DataMember]
    public int MinReserves
    {
      get;
      set;
    }
    /// <summary>
    /// Determines if prerequisite breach is allowed.
    /// </summary>
    [DataMember]
    public bool AllowPrereqBreach
    {
      get;
      set;
    }
    /// <summary>
    /// Determines gender breach is allowed.
    /// </summary>
    [DataMember]
    public bool AllowGenderBreach
    {
      get;
      set;
    }
    /// <summary>
    /// Determines if students must meet mininum preferences.
    /// </summary>
    [DataMember]
    public bool AllowMinPrfBreach
    {
      get;
      set;
    }
    /// <summary>
    /// Determines if preference reordering is allowed.
    /// </summary>
    [DataMember]
    public bool AllowPrfncReorder
    {
      get;
      set;
    }

    /// <summary>
    /// Indication if this group is enabled/disabled.
    /// </summary>
    [DataMember]
    public bool Status
    {
      get;
      set;
    }
    /// <summary>
    /// Display order of this group of subjects.
    /// </summary>
    [DataMember]
    public int Order
    {
      get;
      set;
    }
    #endregion

    #region System Properties
    /// <summary>
    /// Creation date.
    /// </summary>
    [DataMember]
    public System.DateTime CreatedOn
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// ID of the teacher who created this group.
    /// </summary>
    [DataMember]
    public int CreatedBy
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// Last edit date.
    /// </summary>
    [DataMember]
    public System.DateTime EditedOn
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// ID of the teacher who edited this group.
    /// </summary>
    [DataMember]
    public int EditedBy
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// Recycle date.
    /// </summary>
    [DataMember]
    public System.DateTime? RecycledOn
    {
      get;
      protected internal set;
    }
    /// <summary>
    /// ID of the teacher who recycled this group.
    /// </summary>
    [DataMember]
    public int? RecycledBy
    {
      get;
      protected internal set;
    }
    #endregion

    /// <summary>
    /// Subjects of the group. The default constructor starts it as an empty list, never null.
    /// </summary>
    [DataMember]
    public List<WP_GroupSubject> Subjects
    {
      get;
      protected internal set;
    }
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public WP_Group()
      : base()
    {
      Subjects = new List<WebPreferences.WP_GroupSubject>();
    }

    /// <summary>
    /// Builds the group and wraps each given subject. A null subjects argument leaves the list
    /// empty. The record is kept so Data updates it rather than creating a new one.
    /// </summary>
    public WP_Group(
      Model.WP_Group data,
      IEnumerable<Model.WP_GroupSubject> subjects
    )
      : this()
    {
      this.ID = data.ID;
      this.FileID = data.WP_FileID;
      this.Code = data.Code;
      this.Name = data.Name;
      this.PreferenceTotal = data.PreferenceTotal;
      this.ReserveTotal = data.ReserveTotal;
      this.MinPreferences = data.MinPreferences;
      this.MinReserves = data.MinReserves;
      this.AllowGenderBreach = data.AllowGenderBreach;
      this.AllowMinPrfBreach = data.AllowMinPrfBreach;
      this.AllowPrereqBreach = data.AllowPrereqBreach;
      this.AllowPrfncReorder = data.AllowPrfncReorder;
      this.Status = data.Status;
      this.Order = data.Order;
      // Marked as UTC without conversion, in the same way as WP_File.
      this.CreatedOn = System.DateTime.SpecifyKind(data.CreatedOn, System.DateTimeKind.Utc);
      this.CreatedBy = data.CreatedBy;
      this.EditedOn = System.DateTime.SpecifyKind(data.EditedOn, System.DateTimeKind.Utc);
      this.EditedBy = data.EditedBy;
      this.RecycledOn = data.RecycledOn == null ? null : System.DateTime.SpecifyKind(data.RecycledOn.Value, System.DateTimeKind.Utc);
      this.RecycledBy = data.RecycledBy;

      if (subjects != null) {
        foreach (var wps in subjects) {
          Subjects.Add(new WP_GroupSubject(wps));
  }
      }
      this.data = data;
    }
    /// <summary>
    /// Uses the record's own WP_GroupSubjects navigation, which must be loaded or lazily loadable.
    /// </summary>
    public WP_Group(Model.WP_Group data)
      : this(data, data.WP_GroupSubjects)
    {
    }

    /// <summary>
    /// Copies the key the database assigned after a save. Throws if no backing record exists yet.
    /// </summary>
    public void RefreshIDs()
    {
      this.ID = data.ID;
    }
  }
}
