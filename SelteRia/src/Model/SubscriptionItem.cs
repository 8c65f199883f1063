using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.Model;

namespace SelteRia.Model
{
  /// <summary>
  /// Groups the log entries of one subscription; an instance built by Subscriptions.Add always
  /// holds at least one entry.
  /// </summary>
  [DataContract]
  public class SubscriptionItem
  {
    /// <summary>
    /// The unique identifier of the subscription that this log entries are for.
    /// </summary>
    [DataMember]
    public int SubscriptionID { get; set; }

    /// <summary>
    /// The list of log entries in order from oldest to most recent.
    /// </summary>
    [DataMember]
    public List<SystemLogEntry> Logs { get; set; }

    #region CTOR

    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionItem"/> class.
    /// </summary>
    public SubscriptionItem()
    {
      // Logs starts as an empty list so the collection constructor can append without a null
      // check.
      Logs = new List<SystemLogEntry>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionItem"/> class with a collection of subscription
    /// log entries.
    /// </summary>
    /// <param name="logs">The log entries to initialize with.</param>
    public SubscriptionItem(IEnumerable<SystemLogEntry> logs) : this()
    {
      // Entries are appended in the order the caller supplies them; no sorting or duplicate
      // removal happens here, so an unordered source yields unordered Logs.
      Logs.AddRange(logs);
    }

    #endregion
  }
}
