using System;

#nullable enable

namespace SelteRia.Model
{
  /// <summary>
  /// A simplified detail record of the log summaries to be used for viewing the audit records.
  /// </summary>
  public class SystemLogSummary
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemLogSummary"/> class.
    /// </summary>
    public SystemLogSummary()
    {
    }

    /// <summary>
    /// The type of operation that was performed on the data to make a change.  The value will
    /// correspond to values found in <see cref="LogOperation"/> enumeration.
    /// </summary>
    public int Operation { get; protected internal set; }

    /// <summary>
    /// The type of data that this log entry is a result of.  The value will correspond to the
    /// values found in the <see cref="LogDataType"/> enumeration.
    /// </summary>
    public int DataType { get; protected internal set; }

    /// <summary>
    /// The primary record identifer for the row change being tracked.  This value is typically set
    /// to the related entity's primary record identifier that this audit record belongs to.
    /// </summary>
    public int DataID { get; protected internal set; }

    /// <summary>
    /// The name of the data / entity that this audit record is for (if applicable) - like a term name
    /// or activity name.
    /// </summary>
    public string? DataName { get; protected internal set; }

    /// <summary>
    /// The code of the primary data that this audit record is for (if applicable) - like a unique code for a calendar event.
    /// </summary>
    public string? DataCode { get; protected internal set; }

    /// <summary>
    /// The name of the database field / column that was modified or removed.
    /// </summary>
    public string? FieldName { get; protected internal set; }

    /// <summary>
    /// The original value that the field had prior to the addition, change, or deletion took place. This
    /// value is typically optional.
    /// </summary>
    public string? StartValue { get; protected internal set; }

    /// <summary>
    /// The modified or new value that the field has been changed to by whatever operation was performed
    /// on the data.  This can be an empty string value for removal operations depending on how the
    /// system handles those types of field removals.
    /// </summary>
    public string? EndValue { get; protected internal set; }

    /// <summary>
    /// The date and time that the action was performed.
    /// </summary>
    public DateTime ActionDate { get; protected internal set; }

    /// <summary>
    /// The identifier of the user who performed the action.
    /// </summary>
    public int ActionUser { get; protected internal set; }
  }
}
