/*
 * Holds a scheduled task's action as one flat, serializable shape that can be built from three
 * kinds of database row: email, report and status. Each internal constructor copies the shared
 * identity and audit fields and sets Type to a fixed label for its row kind. It then copies only
 * the fields that row kind has, so the other fields keep their defaults. The audit timestamps are
 * marked as UTC without shifting their clock value. No reference to the source row is kept.
 */
using System;
using System.Runtime.Serialization;
using MDB = SelteRia.DBData.Primary;

namespace SelteRia.Model.ScheduledTasks;

[DataContract]
public sealed class Action
{
    [DataMember]
    public int ID { get; set; }
    [DataMember]
    public int TaskID { get; set; }
    [DataMember]
    public string? Type { get; set; }

    [DataMember]
    public int TemplateID { get; set; }
    [DataMember]
    public string? Recipient { get; set; }
    [DataMember]
    public bool Status { get; set; }
    [DataMember]
    public string? Filter { get; set; }
    [DataMember]
    public int? Custom { get; set; }

    [DataMember]
    public DateTime CreatedOn { get; set; }
    [DataMember]
    public int CreatedBy { get; set; }
    [DataMember]
    public DateTime EditedOn { get; set; }
    [DataMember]
    public int EditedBy { get; set; }
    [DataMember]
    public int? RecycledBy { get; internal set; }
    [DataMember]
    public DateTime? RecycledOn { get; internal set; }

    /// <summary>
    /// Leaves every field at its default, including a null Type, for use by serializers.
    /// </summary>
    public Action() { }

    internal Action(MDB.Model.Tasks_EmailAction action)
    {
        ID = action.ID;
        TaskID = action.TaskID;
        Type = "Email";
        TemplateID = action.TemplateID;
        Filter = action.Filter;
        Custom = action.Custom;

        CreatedBy = action.CreatedBy;
        // SpecifyKind relabels without converting: a stored 09:00 stays 09:00 but now has Kind
        // Utc, so later ToLocalTime calls treat it as UTC.
        CreatedOn = DateTime.SpecifyKind(action.CreatedOn, DateTimeKind.Utc);
        EditedOn = DateTime.SpecifyKind(action.EditedOn, DateTimeKind.Utc);
        EditedBy = action.EditedBy;

        RecycledBy = action.RecycledBy;
        // A null recycle date stays null; any other value gets the same UTC relabelling as the
        // other audit dates.
        RecycledOn = action.RecycledOn is null
                   ? null
                   : DateTime.SpecifyKind(action.RecycledOn.Value, DateTimeKind.Utc);
    }
    internal Action(MDB.Model.Tasks_ReportAction action)
    {
        ID = action.ID;
        TaskID = action.TaskID;
        Type = "Report";
        // On report rows, TemplateID carries the row's ReportType value rather than a template
        // key.
        TemplateID = action.ReportType;
        Recipient = action.Recipient;
        Filter = action.Filter;
        Custom = action.Custom;

        CreatedBy = action.CreatedBy;
        CreatedOn = DateTime.SpecifyKind(action.CreatedOn, DateTimeKind.Utc);
        EditedOn = DateTime.SpecifyKind(action.EditedOn, DateTimeKind.Utc);
        EditedBy = action.EditedBy;

        RecycledBy = action.RecycledBy;
        RecycledOn = action.RecycledOn is null
                   ? null
                   : DateTime.SpecifyKind(action.RecycledOn.Value, DateTimeKind.Utc);
    }
    internal Action(MDB.Model.Tasks_StatusAction action)
    {
        ID = action.ID;
        TaskID = action.TaskID;
        // Status rows have no template, recipient, filter or custom value, so those stay 0 or
        // null.
        Type = "Status";
        Status = action.Status;

        CreatedBy = action.CreatedBy;
        CreatedOn = DateTime.SpecifyKind(action.CreatedOn, DateTimeKind.Utc);
        EditedOn = DateTime.SpecifyKind(action.EditedOn, DateTimeKind.Utc);
        EditedBy = action.EditedBy;

        RecycledBy = action.RecycledBy;
        RecycledOn = action.RecycledOn is null
                   ? null
                   : DateTime.SpecifyKind(action.RecycledOn.Value, DateTimeKind.Utc);
    }
}
