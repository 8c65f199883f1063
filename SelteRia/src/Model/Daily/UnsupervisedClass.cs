using System.Linq;
using SelteRia.DBData.Primary.Model;


namespace SelteRia.Model.Daily;

/// <summary>
/// An unsupervised class in a school daily calendar.
/// </summary>
[System.Runtime.Serialization.DataContract]
public class UnsupervisedClass
{
    /// <summary>
    /// The data of the DataObject (wrapped).
    /// </summary>
    private DO_UnsupervisedClass unsupervisedClass;

    /// <summary>
    /// Gets the raw data object from the SelteRia layer.
    /// Can be used for general use but should only be updated by TDS_Functions.
    /// </summary>
    internal DO_UnsupervisedClass UnsupervisedClassData
    {
        // The getter writes every mapped property into the cached data object on each read, so the
        // object handed out always matches the current model values; ClassName and RollClassName
        // have no column on it and are never copied.
        get
        {
            // Creating the data object here means that, once this getter has been read, HasData
            // reports true for a model that was built with the parameterless constructor.
            if (this.unsupervisedClass == null) { this.unsupervisedClass = new DO_UnsupervisedClass(); }

            // Id is copied back as well, so an unsaved model hands out an object with Id zero,
            // while a loaded model keeps the Id it was read with.
            this.unsupervisedClass.Id = this.ID;
            this.unsupervisedClass.CalendarID = this.CalendarID;
            this.unsupervisedClass.ClassCode = this.ClassCode;
            this.unsupervisedClass.RollClassCode = this.RollClassCode;
            this.unsupervisedClass.Order = this.Order;
            this.unsupervisedClass.CreatedOn = this.CreatedOn;
            this.unsupervisedClass.CreatedBy = this.CreatedBy;
            this.unsupervisedClass.EditedOn = this.EditedOn;
            this.unsupervisedClass.EditedBy = this.EditedBy;
            // RecycledOn and RecycledBy are copied even when null, so reading this getter on a
            // restored model clears any recycle values set on the data object.
            this.unsupervisedClass.RecycledOn = this.RecycledOn;
            this.unsupervisedClass.RecycledBy = this.RecycledBy;

            // The same instance is returned on every read; callers that hold it see later property
            // changes only after reading the getter again.
            return this.unsupervisedClass;
        }
    }

    /// <summary>
    /// Checks if the DataObject is assigned.
    /// </summary>
    public bool HasData
    {
        // False for a model made with the parameterless constructor until UnsupervisedClassData
        // has been read once.
        get { return this.unsupervisedClass != null; }
    }

    /// <summary>
    /// A unique identifier in the system.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [Newtonsoft.Json.JsonProperty("Id")]
    public int ID { get; protected internal set; }

    /// <summary>
    /// The ID of the school daily calendar in which the unsupervised class exists.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int CalendarID { get; set; }

    /// <summary>
    /// The CRDC code of the class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string ClassCode { get; set; }

    /// <summary>
    /// The name of the class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string ClassName { get; set; }

    /// <summary>
    /// The CRDC code of the roll class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string RollClassCode { get; set; }

    /// <summary>
    /// The name of the roll class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string RollClassName { get; set; }

    /// <summary>
    /// The unique order number of the unsupervised class within the daily calendar.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int Order { get; set; }

    /// <summary>
    /// The UTC date in which the unsupervised class was created.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public System.DateTime CreatedOn { get; protected internal set; }

    /// <summary>
    /// The ID of the user who created the unsupervised class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int CreatedBy { get; protected internal set; }

    /// <summary>
    /// The UTC date in which the unsupervised class was last modified.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public System.DateTime EditedOn { get; protected internal set; }

    /// <summary>
    /// The ID of the user who last modified the unsupervised class.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int EditedBy { get; protected internal set; }

    /// <summary>
    /// The UTC date in which the unsupervised class was recycled, null if still active.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public System.DateTime? RecycledOn { get; protected internal set; }

    /// <summary>
    /// The ID of the user who recycled the unsupervised class, null if still active.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int? RecycledBy { get; protected internal set; }

    /// <summary>
    ///  Initializes a new instance of the <see cref="UnsupervisedClass" /> class.
    /// </summary>
    public UnsupervisedClass() { }

    /// <summary>
    ///  Initializes a new instance of the <see cref="UnsupervisedClass" /> class from the SelteRia layer.
    /// </summary>
    /// <param name="unsupervisedClass">The unsupervised class data object.</param>
    public UnsupervisedClass(DO_UnsupervisedClass unsupervisedClass) : this()
    {
        // This constructor dereferences the argument without a check, so a null data object throws
        // here.
        this.ID = unsupervisedClass.Id;
        this.CalendarID = unsupervisedClass.CalendarID;
        this.ClassCode = unsupervisedClass.ClassCode;
        this.RollClassCode = unsupervisedClass.RollClassCode;
        this.Order = unsupervisedClass.Order;
        // The stored date carries no kind, so it is marked as UTC without shifting the clock
        // value; for example, 08:30 with an unspecified kind becomes 08:30 UTC, not a converted
        // time.
        this.CreatedOn = System.DateTime.SpecifyKind(unsupervisedClass.CreatedOn, System.DateTimeKind.Utc);
        this.CreatedBy = unsupervisedClass.CreatedBy;
        this.EditedOn = System.DateTime.SpecifyKind(unsupervisedClass.EditedOn, System.DateTimeKind.Utc);
        this.EditedBy = unsupervisedClass.EditedBy;
        // The null case is kept apart because SpecifyKind needs a value; a missing recycle date
        // stays null and means the record is still active.
        this.RecycledOn = unsupervisedClass.RecycledOn == null ? null : System.DateTime.SpecifyKind(unsupervisedClass.RecycledOn.Value, System.DateTimeKind.Utc);
        this.RecycledBy = unsupervisedClass.RecycledBy;

        // Keeping the loaded object, rather than a new one, lets a later save through
        // UnsupervisedClassData update the same tracked entity.
        this.unsupervisedClass = unsupervisedClass;
    }

    /// <summary>
    ///  Initializes a new instance of the <see cref="UnsupervisedClass" /> class from the SelteRia layer for conversion.
    /// </summary>
    /// <param name="unsupervisedClass">The unsupervised class data object.</param>
    /// <param name="classItem">The class based on the unsupervised class.</param>
    /// <param name="rollClass">The roll class based on the unsupervised class.</param>
    public UnsupervisedClass(DO_UnsupervisedClass unsupervisedClass, Archive_Class classItem, Archive_RollClass rollClass) : this(unsupervisedClass)
    {
        // The names exist only on the archive records, so only this constructor fills ClassName
        // and RollClassName; both arguments must be non-null or this line throws.
        this.ClassName = classItem.Name;
        this.RollClassName = rollClass.Name;
    }

    /// <summary>
    /// Refreshes the unsupervised class's IDs after a save.
    /// </summary>
    internal void RefreshIDs()
    {
        // Reads the Id from the wrapped object after a save has filled it in; this throws if no
        // data object was ever created, so UnsupervisedClassData must be read before saving.
        this.ID = this.unsupervisedClass.Id;
    }
}
