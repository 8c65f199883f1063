using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// RollClassGroup unavailable given by <see cref="LinkID"/> to a specific <see cref="TT_Period"/>
/// </summary>
/// <remarks>
/// RollClassGroup unavailable items are not loaded and stored internally like most other timetabling items,
/// as they typically need to be viewed from the context of other files, etc.
/// </remarks>
[DataContract]
public class RollClassGroupUnavailable
{
    /// <summary>
    /// Raw stored record kept so RefreshIds can read the ID assigned after saving; it is null when
    /// the parameterless constructor is used.
    /// </summary>
    private TT_RollClassGroupUnavailable data;

    /// <summary>
    /// Gets the ID
    /// </summary>
    [DataMember]
    public long LinkID { get; protected internal set; }

    /// <summary>
    /// Gets the associated <see cref="TT_Period"/> ID
    /// </summary>
    [DataMember]
    public long PeriodID { get; protected internal set; }

    /// <summary>
    /// Gets the reason for the unavailability
    /// </summary>
    [DataMember]
    public string Reason { get; protected internal set; }

    /// <summary>
    /// Initializes a new instance of <see cref="RollClassGroupUnavailable"/>
    /// </summary>
    public RollClassGroupUnavailable()
    {
        LinkID = 0L;
        PeriodID = 0L;
        Reason = "";
    }

    /// <summary>
    /// Initializes a new instance of <see cref="RollClassGroupUnavailable"/>
    /// </summary>
    /// <param name="item"></param>
    public RollClassGroupUnavailable(TT_RollClassGroupUnavailable item)
    {
        // LinkID takes the record's own ID, matching how RollClassGroupAllocation sets it.
        LinkID = item.ID;
        PeriodID = item.TT_PeriodID;
        Reason = item.Reason;

        // Store raw database object
        data = item;
    }
    /// <summary>
    /// Updates the linked data model IDs
    /// </summary>
    internal void RefreshIds()
    {
        // Throws on an instance built without a stored record, because data is only set by the
        // other constructor.
        LinkID = data.ID;
    }
}
