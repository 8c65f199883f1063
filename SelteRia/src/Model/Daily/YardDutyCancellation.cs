using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace SelteRia.Model.Daily;

/// <summary>
/// An yard duty cancellation in a school daily calendar.
/// </summary>
[System.Runtime.Serialization.DataContract]
public class YardDutyCancellation
{
    /// <summary>
    /// The data of the DataObject (wrapped).
    /// </summary>
    private DBData.Primary.Model.DO_YardDutyCancellation yardDutyCancellation;

    /// <summary>
    /// Gets the raw data object from the SelteRia layer.
    /// Can be used for general use but should only be updated by TDS_Functions.
    /// </summary>
    internal SelteRia.DBData.Primary.Model.DO_YardDutyCancellation YardDutyCancellationData
    {
        // Every mapped property is copied onto the cached data object on each read, so the result
        // always reflects the current model values.
        get
        {
            // Creating the object here makes HasData true from this point on, even for a model
            // that was never loaded.
            if (this.yardDutyCancellation == null) { this.yardDutyCancellation = new SelteRia.DBData.Primary.Model.DO_YardDutyCancellation(); }

            this.yardDutyCancellation.Id = this.ID;
            this.yardDutyCancellation.CalendarID = this.CalendarID;
            // Date is copied as it stands, with no kind change, unlike the audit dates in the
            // constructor.
            this.yardDutyCancellation.Date = this.Date;
            this.yardDutyCancellation.TimeframeOrderNo = this.TimeframeOrderNo;
            this.yardDutyCancellation.TeacherCode = this.TeacherCode;
            this.yardDutyCancellation.AreaName = this.AreaName;
            this.yardDutyCancellation.CancellationReasonID = this.CancellationReasonID;
            this.yardDutyCancellation.Order = this.Order;
            this.yardDutyCancellation.CreatedOn = this.CreatedOn;
            this.yardDutyCancellation.CreatedBy = this.CreatedBy;
            this.yardDutyCancellation.EditedOn = this.EditedOn;
            this.yardDutyCancellation.EditedBy = this.EditedBy;
            // Null recycle values are copied too, so reading this getter clears any recycle marks
            // set directly on the data object.
            this.yardDutyCancellation.RecycledOn = this.RecycledOn;
            this.yardDutyCancellation.RecycledBy = this.RecycledBy;

            // The same instance is returned each time; a copy taken earlier does not pick up later
            // property changes until the getter runs again.
            return this.yardDutyCancellation;
        }
    }

    /// <summary>
    /// Checks if the DataObject is assigned.
    /// </summary>
    internal bool HasData
    {
        // Internal here, while the matching property on UnsupervisedClass is public.
        get { return this.yardDutyCancellation != null; }
    }

    /// <summary>
    /// A unique identifier in the system.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [Newtonsoft.Json.JsonProperty("Id")]
    public int ID { get; set; }

    /// <summary>
    /// The ID of the school daily calendar in which the yard duty cancellation exists.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int CalendarID { get; set; }

    /// <summary>
    /// The calendar date of the yard duty cancellation.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public System.DateTime Date { get; set; }

    /// <summary>
    /// Copied straight to and from the data object; no range or uniqueness rule is checked in this
    /// class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int TimeframeOrderNo { get; set; }

    /// <summary>
    /// The CRDC code of the teacher that was cancelled.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string TeacherCode { get; set; }

    /// <summary>
    /// The name of the area that was cancelled.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string AreaName { get; set; }

    /// <summary>
    /// The ID of the cancellation reason for the yard duty cancellation.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int CancellationReasonID { get; set; }

    /// <summary>
    /// The unique order number of the yard duty cancellation on the day.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int Order { get; set; }

    /// <summary>
    /// The UTC date in which the yard duty cancellation was created.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public System.DateTime CreatedOn { get; set; }

    /// <summary>
    /// The ID of the user who created the yard duty cancellation.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int CreatedBy { get; set; }

    /// <summary>
    /// The UTC date in which the yard duty cancellation was last modified.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public System.DateTime EditedOn { get; set; }

    /// <summary>
    /// The ID of the user who last modified the yard duty cancellation.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int EditedBy { get; set; }

    /// <summary>
    /// The UTC date in which the yard duty cancellation was recycled, null if still active.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public System.DateTime? RecycledOn { get; set; }

    /// <summary>
    /// The ID of the user who recycled the yard duty cancellation, null if still active.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int? RecycledBy { get; set; }

    /// <summary>
    ///  Initializes a new instance of the <see cref="YardDutyCancellation" /> class.
    /// </summary>
    public YardDutyCancellation() { }

    /// <summary>
    ///  Initializes a new instance of the <see cref="YardDutyCancellation" /> class from the SelteRia layer.
    /// </summary>
    /// <param name="yardDutyCancellation">The yard duty cancellation data object.</param>
    public YardDutyCancellation(SelteRia.DBData.Primary.Model.DO_YardDutyCancellation yardDutyCancellation) : this()
    {
        // A null data object throws here; there is no guard.
        this.ID = yardDutyCancellation.Id;
        this.CalendarID = yardDutyCancellation.CalendarID;
        // Date keeps whatever kind it was read with, while the audit dates below are marked as
        // UTC.
        this.Date = yardDutyCancellation.Date;
        this.TimeframeOrderNo = yardDutyCancellation.TimeframeOrderNo;
        this.TeacherCode = yardDutyCancellation.TeacherCode;
        this.AreaName = yardDutyCancellation.AreaName;
        this.CancellationReasonID = yardDutyCancellation.CancellationReasonID;
        this.Order = yardDutyCancellation.Order;
        // SpecifyKind only labels the value as UTC and does not shift it; 14:00 unspecified
        // becomes 14:00 UTC.
        this.CreatedOn = System.DateTime.SpecifyKind(yardDutyCancellation.CreatedOn, System.DateTimeKind.Utc);
        this.CreatedBy = yardDutyCancellation.CreatedBy;
        this.EditedOn = System.DateTime.SpecifyKind(yardDutyCancellation.EditedOn, System.DateTimeKind.Utc);
        this.EditedBy = yardDutyCancellation.EditedBy;
        // A null recycle date stays null, which marks the record as still active.
        this.RecycledOn = yardDutyCancellation.RecycledOn == null ? null : System.DateTime.SpecifyKind(yardDutyCancellation.RecycledOn.Value, System.DateTimeKind.Utc);
        this.RecycledBy = yardDutyCancellation.RecycledBy;

        // Holding the loaded entity lets a later save through YardDutyCancellationData update that
        // same object.
        this.yardDutyCancellation = yardDutyCancellation;
    }

    /// <summary>
    /// Refreshes the yard duty cancellation's IDs after a save.
    /// </summary>
    internal void RefreshIDs()
    {
        // Throws if neither the loading constructor nor YardDutyCancellationData has set the data
        // object before this call.
        this.ID = this.yardDutyCancellation.Id;
    }
}
