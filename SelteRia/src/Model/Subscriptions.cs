using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelteRia.Model
{
  /// <summary>
  /// Holds one item per subscription that had changes; subscriptions with no log entries never
  /// appear.
  /// </summary>
  [DataContract]
  public class Subscriptions
  {
    /// <summary>
    /// The collection of subscription log detail and difference information to be used when
    /// creating a subscription based email.
    /// </summary>
    [DataMember]
    public List<SubscriptionItem> SubscriptionItems { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="Subscriptions"/> class.
    /// </summary>
    public Subscriptions()
    {
      // Starts empty so Add can append immediately, and an instance with nothing added yields an
      // empty list rather than null.
      SubscriptionItems = new List<SubscriptionItem>();
    }

    /// <summary>
    /// Adds the details of the subscription email to send to the user based on the list of subscription
    /// changes that they had requested be subscribed to.
    /// </summary>
    /// <param name="subscriptionId">The unique identifier of the subscription to check for changes on.</param>
    /// <param name="logs">The list of recorded system log events.</param>
    public void Add(int subscriptionId, IEnumerable<SystemLogEntry> logs)
    {
      // Skips empty log sets so no item without changes is added. A null logs argument throws
      // here, and calling Add twice with one ID adds two items.
      if (logs.Any())
        SubscriptionItems.Add(new SubscriptionItem(logs) { SubscriptionID = subscriptionId });
    }
  }
}
