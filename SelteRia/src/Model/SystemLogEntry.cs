using System;
using System.Runtime.Serialization;
using SelteRia.Model;

namespace SelteRia.Model
{
  /// <summary>
  /// Database audit records are kept for data and setting value changes.
  /// </summary>
  [DataContract]
  public class SystemLogEntry
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemLogEntry"/> class.
    /// </summary>
    public SystemLogEntry()
    {
    }

    /// <summary>
    /// The primary record identifer for the row change being tracked.  This value is typically set
    /// to the related entity's primary record identifier that this audit record belongs to.
    /// </summary>
    [DataMember]
    public long DataID { get; protected internal set; }

    /// <summary>
    /// The secondary record identifer for the row change being tracked.  This value is optionally
    /// set when there are parent / child relationships.  I.e. a bulletin message log edit
    /// would have the related bulletin ID in the DataID value and the bulletin message ID in
    /// the SecondaryID value.
    /// </summary>
    [DataMember]
    public long? SecondaryID { get; protected internal set; }

    /// <summary>
    /// The identifier for the type of operation that was performed on the data to make a change.  The value will
    /// correspond to values found in <see cref="LogOperation"/> enumeration.
    /// </summary>
    [DataMember]
    public int Operation { get; protected internal set; }

    /// <summary>
    /// The name of the database field / column that was modified or removed.
    /// </summary>
    [DataMember]
    public string FieldName { get; protected internal set; }

    /// <summary>
    /// The original value that the field had prior to the addition, change, or deletion took place. This
    /// value is typically optional.
    /// </summary>
    [DataMember]
    public string StartValue { get; protected internal set; }

    /// <summary>
    /// The modified or new value that the field has been changed to by whatever operation was performed
    /// on the data.  This can be an empty string value for removal operations depending on how the
    /// system handles those types of field removals.
    /// </summary>
    [DataMember]
    public string EndValue { get; protected internal set; }

    /// <summary>
    /// The type of data that this log entry is a result of.  The value will correspond to the
    /// values found in the <see cref="LogDataType"/> enumeration.
    /// </summary>
    [DataMember]
    public int DataType { get; protected internal set; }

    /// <summary>
    /// The date and time that the action was performed. This value is expected to be in
    /// Coordinated Universal Time (UTC).
    /// </summary>
    [DataMember]
    public DateTime Date { get; protected internal set; }
  }
}
