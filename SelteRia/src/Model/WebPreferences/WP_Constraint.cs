using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using detailData = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.WebPreferences;

/// <summary>
/// API model of a subject constraint in a preferences file, mirrored onto its database record.
/// </summary>
[DataContract]
public class WP_Constraint
{
    private detailData.WP_Constraint data;
    internal detailData.WP_Constraint Data
    {
        // Creates the record on first read and copies fields onto it; SubjectIDs are stored
        // separately and are not copied.
        get
        {
            if (data == null) data = new();
            data.WP_FileID = FileID;
            data.Type = Type;
            data.Number = Number;
            data.Limit = Limit;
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

    /// <summary>
    /// The unique ID of the constraint.
    /// </summary>
    [DataMember]
    public long ID { get; set; }
    /// <summary>
    /// The unique ID of the WP_File of the Constraint.
    /// </summary>
    [DataMember]
    public int FileID { get; set; }
    /// <summary>
    /// The type of the constraint.
    /// </summary>
    [DataMember]
    public int Type { get; set; }
    /// <summary>
    /// The number/identifier of the constraint.
    /// </summary>
    [DataMember]
    public int Number { get; set; }
    /// <summary>
    /// The limit of the constraint.
    /// </summary>
    [DataMember]
    public int Limit { get; set; }
    /// <summary>
    /// The IDs of the WP_Subjects which the constraint uses.
    /// </summary>
    [DataMember]
    public IEnumerable<long> SubjectIDs { get; set; }


    /// <summary>
    /// The date-time on which the WP_Constraint was created.
    /// </summary>
    [DataMember]
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// The unique ID of the User who created the WP_Constraint.
    /// </summary>
    [DataMember]
    public int CreatedBy { get; set; }
    /// <summary>
    /// The date-time on which the WP_Constraint was last edited.
    /// </summary>
    [DataMember]
    public DateTime EditedOn { get; set; }
    /// <summary>
    /// The unique ID of the User who last edited the WP_Constraint.
    /// </summary>
    [DataMember]
    public int EditedBy { get; set; }
    /// <summary>
    /// The date-time on which the WP_Constraint was recycled.
    /// </summary>
    [DataMember]
    public DateTime? RecycledOn { get; set; }
    /// <summary>
    /// The unique ID of the User who recycled the WP_Constraint.
    /// </summary>
    [DataMember]
    public int? RecycledBy { get; set; }




    public WP_Constraint() { }
    /// <summary>
    /// The subjects argument must not be null; the Select stays deferred until enumerated.
    /// </summary>
    public WP_Constraint(detailData.WP_Constraint data, IEnumerable<detailData.WP_ConstraintSubject> subjects)
    {
        ID = data.ID;
        FileID = data.WP_FileID;
        Type = data.Type;
        Number = data.Number;
        Limit = data.Limit;
        SubjectIDs = subjects.Select(a => a.WP_SubjectID);
        CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
        CreatedBy = data.CreatedBy;
        EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
        EditedBy = data.EditedBy;
        RecycledOn = data.RecycledOn.HasValue ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
        RecycledBy = data.RecycledBy;
        // Keeps the source record so Data updates the same entity and RefreshIDs can read its ID
        // back.
        this.data = data;
    }

    /// <summary>
    /// Reads the ID from the saved record; throws if no record is attached.
    /// </summary>
    public void RefreshIDs()
    {
        ID = data.ID;
    }
}
