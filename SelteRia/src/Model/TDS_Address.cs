using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace SelteRia.Model
{
  /// <summary>
  /// The TDS_Address class used for adding or updating an address for other entities to use - i.e. School, Campus, Person, etc.
  /// </summary>
  [DataContract]
  public class TDS_Address
  {
    /// <summary>
    /// Null until the record constructor runs or AddressData is first read; HasAddress reports
    /// which has happened.
    /// </summary>
    private DBData.Primary.Model.Address address = null;

    internal DBData.Primary.Model.Address AddressData
    {
      // Each read copies every model value onto the record, overwriting edits made to the record
      // directly. Reading it also creates a record, so HasAddress becomes true afterwards.
      get
      {
        if (address is null)
        {
          address = new DBData.Primary.Model.Address();
        }

        // StateName and CountryName are not copied back; they are display values taken from the
        // record's navigations.
        address.ID = ID;
        address.Line1 = Line1;
        address.Line2 = Line2;
        address.City = City;
        address.State = State;
        address.Country = Country;
        address.Postcode = Postcode;
        address.CreatedOn = CreatedOn;
        address.CreatedBy = CreatedBy;
        address.EditedOn = EditedOn;
        address.EditedBy = EditedBy;
        address.RecycledOn = RecycledOn;
        address.RecycledBy = RecycledBy;

        return address;
      }
    }

    /// <summary>
    /// Indicates if an address data object was set. This method is only available to the library code, it is not exposed to any api call methods.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has address; otherwise, <c>false</c>.
    /// </value>
    public bool HasAddress { get { return this.address != null; } }
    /// <summary>
    /// The ID
    /// </summary>
    [DataMember]
    public int ID { get; set; }
    /// <summary>
    /// The Line1
    /// </summary>
    [DataMember]
    public string Line1 { get; set; }
    /// <summary>
    /// The Line2
    /// </summary>
    [DataMember]
    public string Line2 { get; set; }
    /// <summary>
    /// The City
    /// </summary>
    [DataMember]
    public string City { get; set; }
    /// <summary>
    /// The State
    /// </summary>
    [DataMember]
    public int? State { get; set; }
    /// <summary>
    /// The StateName
    /// </summary>
    [DataMember]
    public string StateName { get; set; }
    /// <summary>
    /// The Country
    /// </summary>
    [DataMember]
    public int? Country { get; set; }
    /// <summary>
    /// The CountryName
    /// </summary>
    [DataMember]
    public string CountryName { get; set; }
    /// <summary>
    /// The Postcode
    /// </summary>
    [DataMember]
    public string Postcode { get; set; }
    /// <summary>
    /// The CreatedOn
    /// </summary>
    [DataMember]
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// The CreatedBy
    /// </summary>
    [DataMember]
    public int CreatedBy { get; set; }
    /// <summary>
    /// The EditedOn
    /// </summary>
    [DataMember]
    public DateTime EditedOn { get; set; }
    /// <summary>
    /// The EditedBy
    /// </summary>
    [DataMember]
    public int EditedBy { get; set; }
    /// <summary>
    /// The RecycledOn
    /// </summary>
    [DataMember]
    public DateTime? RecycledOn { get; set; }
    /// <summary>
    /// The RecycledBy
    /// </summary>
    [DataMember]
    public int? RecycledBy { get; set; }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Line2 is added with its leading space only when present, e.g. "1 Main St Unit 4 Town, SA
      // 5000 Aus"; missing state or country names leave blank gaps.
      return $"{Line1}{(!string.IsNullOrEmpty(Line2) ? $" {Line2}" : string.Empty)} {City}, {StateName} {Postcode} {CountryName}" ;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TDS_Address"/> class.
    /// </summary>
    public TDS_Address()
    {
    }

    /// <summary>
    /// A null address throws on the first read. Names fall back to empty strings when their
    /// navigations were not loaded.
    /// </summary>
    internal TDS_Address(DBData.Primary.Model.Address address)
    {
      this.ID = address.ID;
      this.Line1 = address.Line1;
      this.Line2 = address.Line2;
      this.City = address.City;
      this.State = address.State;
      this.StateName = address.StateNavigation != null ? address.StateNavigation.Name : "";
      this.Country = address.Country;
      this.CountryName = address.CountryNavigation != null ? address.CountryNavigation.Name : "";
      this.Postcode = address.Postcode;
      // Dates are labelled as UTC without conversion, matching the other models.
      this.CreatedOn = DateTime.SpecifyKind(address.CreatedOn, DateTimeKind.Utc);
      this.CreatedBy = address.CreatedBy;
      this.EditedOn = DateTime.SpecifyKind(address.EditedOn, DateTimeKind.Utc);
      this.EditedBy = address.EditedBy;
      this.RecycledOn = address.RecycledOn is null ? null : DateTime.SpecifyKind(address.RecycledOn.Value, DateTimeKind.Utc);
      this.RecycledBy = address.RecycledBy;

      // Kept so later saves through AddressData update this same record.
      this.address = address;
    }

    /// <summary>
    /// Copies the identifier back from the record, used after a save assigns it. It throws if no
    /// record has been attached or created yet.
    /// </summary>
    internal virtual void RefreshIds()
    {
      ID = address.ID;
    }
  }
}
