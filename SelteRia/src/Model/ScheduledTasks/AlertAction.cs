/*
 * Moves a scheduled task's alert action between a Tasks_AlertAction row and callers. On read, the
 * internal constructors copy the row and fill Details from the supplied text, or else from the
 * name of the query filter with a matching QueryID in a fresh primary-database context. On write,
 * ActionData creates a row the first time it is read and copies the current values onto it on
 * every read. The mapping constructors don't keep the source row, so HasData turns true only after
 * ActionData has been read. RefreshIDs relies on that row existing.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using TDSM = SelteRia.Model.ScheduledTasks;
using MDB = SelteRia.DBData.Primary;

namespace SelteRia.Model.ScheduledTasks;

[DataContract]
public class AlertAction
{
    /// <summary>
    /// Set only by ActionData; it stays null until that property is first read.
    /// </summary>
    private MDB.Model.Tasks_AlertAction? action;

    [DataMember]
    public int ID { get; protected internal set; }
    [DataMember]
    public int TaskID { get; protected internal set; }
    /// <summary>
    /// It has no DataMember attribute, so serialization skips it; the parameterless constructor
    /// sets it to Alert.
    /// </summary>
    public TDSM.AlertAction.AlertActionType Type { get; set; }
    [DataMember]
    public int QueryID { get; protected internal set; }
    [DataMember]
    public string? Message { get; set; }
    [DataMember]
    public string? Email{ get; set; }
    [DataMember]
    public string? Details { get; set; }
    /// <summary>
    /// A text label kept next to the enum; the parameterless constructor sets it to "Alert".
    /// </summary>
    [DataMember]
    public string? ActionType { get; set; }

    [DataMember]
    public DateTime CreatedOn { get; protected internal set; }
    [DataMember]
    public int CreatedBy { get; protected internal set; }
    [DataMember]
    public DateTime EditedOn { get; protected internal set; }
    [DataMember]
    public int EditedBy { get; protected internal set; }
    [DataMember]
    public int? RecycledBy { get; internal set; }
    [DataMember]
    public DateTime? RecycledOn { get; internal set; }

    /// <summary>
    /// ID, Details and ActionType are not copied, so the row's own key stays as it is and those two
    /// texts are never stored.
    /// </summary>
    internal MDB.Model.Tasks_AlertAction ActionData
    {
        get
        {
            if (action is null)
                action = new();

            action.TaskID = TaskID;
            // The enum is stored as its integer value, so Alert becomes 1.
            action.Type = (int)Type;
            action.QueryID = QueryID;
            action.Message = Message;
            action.Email = Email;

            action.CreatedBy = CreatedBy;
            action.CreatedOn = CreatedOn;
            action.EditedOn = EditedOn;
            action.EditedBy = EditedBy;
            action.RecycledBy = RecycledBy;
            action.RecycledOn = RecycledOn;

            return action;
        }
    }
    public bool HasData => action is not null;

    /// <summary>
    /// Every other constructor chains here, so Type and ActionType always start as Alert.
    /// </summary>
    public AlertAction()
    {
        Type = AlertActionType.Alert;
        ActionType = "Alert";

    }
    internal AlertAction(MDB.Model.Tasks_AlertAction action) : this(action, null)
    {
    }
    /// <summary>
    /// A non-null details skips the database lookup, and an empty string still counts as supplied.
    /// </summary>
    internal AlertAction(MDB.Model.Tasks_AlertAction action, string? details) : this()
    {
        ID = action.ID;
        TaskID = action.TaskID;
        QueryID = action.QueryID;
        Message = action.Message;
        Email = action.Email;

        if (details is not null)
        {
            Details = details;
        }
        else
        {
            using MDB.TDSContext db = new(MDB.TDSContext.ConnectionType.Primary);

            // Runs two queries, an existence check and then the name lookup. When no filter has
            // this ID, Details becomes an empty string, not null.
            if (db.QueryFilters.Where(p => p.ID.Equals(QueryID)).Any())
                Details = db.QueryFilters.Where(p => p.ID.Equals(QueryID)).Select(p => p.Name).Take(1).Single();
            else
                Details = string.Empty;
        }

        CreatedBy = action.CreatedBy;
        CreatedOn = DateTime.SpecifyKind(action.CreatedOn, DateTimeKind.Utc);
        EditedOn = DateTime.SpecifyKind(action.EditedOn, DateTimeKind.Utc);
        EditedBy = action.EditedBy;
        RecycledBy = action.RecycledBy;
        RecycledOn = action.RecycledOn is null
                   ? null
                   : DateTime.SpecifyKind(action.RecycledOn.Value, DateTimeKind.Utc);
    }
    /// <summary>
    /// Precondition: ActionData must have been read first, or the null-forgiving dereference
    /// throws.
    /// </summary>
    internal void RefreshIDs()
    {
        ID = action!.ID;
    }

    /// <summary>
    /// Alert is the only member, and its value 1 is what goes into the row's Type column.
    /// </summary>
    [DataContract]
    public enum AlertActionType : int
    {
        [EnumMember]
        Alert = 1,
    }
}
