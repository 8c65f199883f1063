using System;
using System.Runtime.Serialization;

namespace SelteRia.Model
{
  /// <summary>
  /// The TDS_ArchiveGroup class contains all the logic for retrieving user and other various information for an  <see cref="ArchiveGroup" />.
  /// </summary>
  [DataContract]
  public class TDS_ArchiveGroup
  {
    /// <summary>
    /// Null until set through AddressData-style access; unlike the address model, the record
    /// constructor never stores its argument here.
    /// </summary>
    DBData.Primary.Model.ArchiveGroup archiveGroup = null;

    internal DBData.Primary.Model.ArchiveGroup ArchiveGroupData
    {
      // Each read overwrites the record's fields with the model's current values and creates the
      // record when none exists.
      get
      {
        if (archiveGroup is null)
        {
          archiveGroup = new DBData.Primary.Model.ArchiveGroup();
        }
        archiveGroup.ID = this.ID;
        archiveGroup.SchoolID = this.SchoolID;
        archiveGroup.CampusID = this.CampusID;
        archiveGroup.TermDatesID = this.TermDatesID;
        archiveGroup.Name = this.Name;
        archiveGroup.CreatedOn = this.CreatedOn;
        archiveGroup.CreatedBy = this.CreatedBy;
        archiveGroup.EditedOn = this.EditedOn;
        archiveGroup.EditedBy = this.EditedBy;
        archiveGroup.RecycledOn = this.RecycledOn;
        archiveGroup.RecycledBy = this.RecycledBy;
        return archiveGroup;
      }
    }
    /// <summary>
    /// True only once ArchiveGroupData has been read, since the record constructor does not keep
    /// the record.
    /// </summary>
    internal bool HasData { get { return this.archiveGroup != null; } }

    /// <summary>
    /// The ID
    /// </summary>
    [DataMember]
    public int ID { get; protected internal set; }
    /// <summary>
    /// The SchoolID
    /// </summary>
    [DataMember]
    public int SchoolID { get; set; }
    /// <summary>
    /// The CampusID
    /// </summary>
    [DataMember]
    public int? CampusID { get; set; }
    /// <summary>
    /// The TermDatesID
    /// </summary>
    [DataMember]
    public int? TermDatesID { get; set; }
    /// <summary>
    /// The Name
    /// </summary>
    [DataMember]
    public string Name { get; set; }
    /// <summary>
    /// The CreatedOn
    /// </summary>
    [DataMember]
    public DateTime CreatedOn { get; protected internal set; }
    /// <summary>
    /// The CreatedBy
    /// </summary>
    [DataMember]
    public int CreatedBy { get; protected internal set; }
    /// <summary>
    /// The EditedOn
    /// </summary>
    [DataMember]
    public DateTime EditedOn { get; protected internal set; }
    /// <summary>
    /// The EditedBy
    /// </summary>
    [DataMember]
    public int EditedBy { get; protected internal set; }
    /// <summary>
    /// The RecycledOn
    /// </summary>
    [DataMember]
    public DateTime? RecycledOn { get; internal set; }
    /// <summary>
    /// The RecycledBy
    /// </summary>
    [DataMember]
    public int? RecycledBy { get; internal set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TDS_ArchiveGroup"/> class.
    /// </summary>
    public TDS_ArchiveGroup()
    {
    }

    /// <summary>
    /// Copies the record's values with dates labelled UTC; the record itself is not retained.
    /// </summary>
    internal TDS_ArchiveGroup(DBData.Primary.Model.ArchiveGroup archiveGroup)
    {
      this.ID = archiveGroup.ID;
      this.SchoolID = archiveGroup.SchoolID;
      this.CampusID = archiveGroup.CampusID;
      this.TermDatesID = archiveGroup.TermDatesID;
      this.Name = archiveGroup.Name;
      this.CreatedOn = DateTime.SpecifyKind(archiveGroup.CreatedOn, DateTimeKind.Utc);
      this.CreatedBy = archiveGroup.CreatedBy;
      this.EditedOn = DateTime.SpecifyKind(archiveGroup.EditedOn, DateTimeKind.Utc);
      this.EditedBy = archiveGroup.EditedBy;
      // A null recycle date stays null rather than becoming a default date.
      this.RecycledOn = archiveGroup.RecycledOn is null ? null : DateTime.SpecifyKind(archiveGroup.RecycledOn.Value, DateTimeKind.Utc);
      this.RecycledBy = archiveGroup.RecycledBy;
    }

    /// <summary>
    /// Reads the identifier from the held record; it throws when ArchiveGroupData has never been
    /// read.
    /// </summary>
    internal virtual void RefreshIds()
    {
      ID = archiveGroup.ID;
    }
  }
}
