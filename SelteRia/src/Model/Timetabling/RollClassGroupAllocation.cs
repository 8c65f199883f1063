using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.Timetabling;

/// <summary>
/// RollClassGroup allocation given by <see cref="LinkID"/> to a specific <see cref="TT_Period"/>
/// </summary>
/// <remarks>
/// Roll class group allocations, blockings, etc. are not loaded and stored internally like most other timetabling items,
/// as they typically need to be viewed from the context of other files, etc.
/// </remarks>
[DataContract]
public class RollClassGroupAllocation
{
    /// <summary>
    /// Raw stored record kept so RefreshIds can read the ID assigned after saving; it is null for
    /// instances built with the parameterless constructor.
    /// </summary>
    private TT_RollClassGroupAllocation data;

    /// <summary>
    /// Gets the link ID to a <see cref="TT_RollClassGroup"/>
    /// </summary>
    [DataMember]
    public long LinkID { get; protected internal set; }

    /// <summary>
    /// Gets the associated <see cref="TT_Period"/> ID
    /// </summary>
    [DataMember]
    public long PeriodID { get; protected internal set; }

    /// <summary>
    /// Gets or sets whether or not this allocation is a "Blocking" <see cref="TT_RollClassGroup"/>.
    /// When <see langword="true"/>, indicates that a time should not be allocated to this <see cref="TT_RollClassGroup"/>.
    /// When <see langword="false"/>, indicates that a time should be allocated to this <see cref="TT_RollClassGroup"/>.
    /// </summary>
    [DataMember]
    public bool Blocking { get; set; }

    /// <summary>
    /// Gets or sets whether or not this allocation was manually entered.
    /// </summary>
    [DataMember]
    public bool Manual { get; set; }

    /// <summary>
    /// Initializes a new instance of <see cref="RollClassGroupAllocation"/>
    /// </summary>
    public RollClassGroupAllocation()
    {
        LinkID = 0L;
        PeriodID = 0L;
        Blocking = false;
        Manual = false;
    }

    /// <summary>
    /// Initializes a new instance of <see cref="RollClassGroupAllocation"/>
    /// </summary>
    /// <param name="item"></param>
    public RollClassGroupAllocation(TT_RollClassGroupAllocation item)
    {
        // LinkID takes the allocation record's own ID, not a foreign key, and is refreshed from
        // the same ID after saving.
        LinkID = item.ID;
        PeriodID = item.TT_PeriodID;
        Blocking = item.Blocking;
        Manual = item.Manual;

        // Store raw database object
        data = item;
    }

    /// <summary>
    /// Updates the linked data model IDs
    /// </summary>
    internal void RefreshIds()
    {
        // Only LinkID is refreshed; PeriodID stays as loaded. Calling this on an instance made
        // with the parameterless constructor throws, because data is null.
        LinkID = data.ID;
    }
}
