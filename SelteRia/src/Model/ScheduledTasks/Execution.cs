/*
 * Records one run of a scheduled task and maps it to and from a Tasks_Execution row. The mapping
 * constructor keeps the source row, so ExecutionData writes edits back onto that same instance. An
 * instance made with the parameterless constructor gets a new row the first time ExecutionData is
 * read. Projection exposes the mapping constructor as an expression for LINQ queries. RefreshIDs
 * copies the row's ID back onto the model.
 */
using System;
using System.Runtime.Serialization;
using MDB = SelteRia.DBData.Primary;

namespace SelteRia.Model.ScheduledTasks;

[DataContract]
public class Execution
{
    /// <summary>
    /// Set by the mapping constructor or created by ExecutionData; HasData reports whether either
    /// has happened.
    /// </summary>
    private MDB.Model.Tasks_Execution? execution;

    /// <summary>
    /// Copies every field except ID, so the row's own key is never overwritten from the model.
    /// </summary>
    internal MDB.Model.Tasks_Execution ExecutionData
    {
        get
        {
            if (execution is null)
                execution = new();

            execution.TaskID = TaskID;
            execution.Date = Date;
            execution.Complete = Complete;
            execution.Error = Error;

            execution.CreatedBy = CreatedBy;
            execution.CreatedOn = CreatedOn;
            execution.EditedOn = EditedOn;
            execution.EditedBy = EditedBy;
            execution.RecycledBy = RecycledBy;
            execution.RecycledOn = RecycledOn;

            return execution;
        }
    }
    public bool HasData => execution is not null;

    [DataMember]
    public int ID { get; protected internal set; }
    [DataMember]
    public int TaskID { get; protected internal set; }
    [DataMember]
    public DateTime Date { get; set; }
    [DataMember]
    public bool Complete { get; set; }
    [DataMember]
    public bool Error { get; set; }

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

    public Execution() { }
    /// <summary>
    /// Date keeps the kind it was read with, unlike the audit dates.
    /// </summary>
    /// <summary>Query projection through the mapping constructor below.</summary>
    public static System.Linq.Expressions.Expression<Func<MDB.Model.Tasks_Execution, Execution>> Projection => a => new Execution(a);

    internal Execution(MDB.Model.Tasks_Execution execution)
    {
        this.execution = execution;
        ID = execution.ID;
        TaskID = execution.TaskID;
        Date = execution.Date;
        Complete = execution.Complete;
        Error = execution.Error;

        CreatedBy = execution.CreatedBy;
        // Relabels the audit dates as UTC without shifting their value, and a null recycle date
        // stays null.
        CreatedOn = DateTime.SpecifyKind(execution.CreatedOn, DateTimeKind.Utc);
        EditedOn = DateTime.SpecifyKind(execution.EditedOn, DateTimeKind.Utc);
        EditedBy = execution.EditedBy;
        RecycledBy = execution.RecycledBy;
        RecycledOn = execution.RecycledOn is null
                   ? null
                   : DateTime.SpecifyKind(execution.RecycledOn.Value, DateTimeKind.Utc);
    }
    /// <summary>
    /// Needs the row to exist, either from the mapping constructor or from a read of ExecutionData;
    /// otherwise the null-forgiving dereference throws.
    /// </summary>
    internal void RefreshIDs()
    {
        ID = execution!.ID;
    }
}
