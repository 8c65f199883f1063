using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SelteRia.Model
{
  /// <summary>
  /// The TDS_Contact class used to manage a <see cref="Model.Contact" />.
  /// </summary>
  /// <seealso cref="NORLAVEX_Person" />
  [DataContract]
  public class TDS_Contact : NORLAVEX_Person
  {
    /// <summary>
    /// A contact is built from either a contact record or a school contact record, so normally only
    /// one of these two fields is set.
    /// </summary>
    DBData.Primary.Model.Contact contact = null;
    DBData.Primary.Model.SchoolContact schoolContact = null;

    internal DBData.Primary.Model.Contact ContactData
    {
      get
      {
        // OwnerID null becomes 0 on the record through GetValueOrDefault.
        if (contact is null)
        {
          contact = new DBData.Primary.Model.Contact();
        }
        contact.ContactID = this.ContactID;
        contact.OwnerID = this.OwnerID.GetValueOrDefault();
        contact.RecycledOn = this.RecycledOn;
        contact.RecycledBy = this.RecycledBy;
        return contact;
      }
    }

    internal DBData.Primary.Model.SchoolContact SchoolContactData
    {
      get
      {
        // SchoolID.Value throws when SchoolID is null, which is the case for contacts built from a
        // plain contact record.
        if (schoolContact is null)
        {
          schoolContact = new DBData.Primary.Model.SchoolContact();
        }
        schoolContact.ContactID = this.ContactID;
        schoolContact.SchoolID = this.SchoolID.Value;
        schoolContact.Type = (int)this.Type;
        schoolContact.RecycledOn = this.RecycledOn;
        schoolContact.RecycledBy = this.RecycledBy;
        return schoolContact;
      }
    }

    /// <summary>
    /// The ContactID
    /// </summary>
    [DataMember]
    public int ContactID { get; set; }
    /// <summary>
    /// The OwnerID
    /// </summary>
    [DataMember]
    public int? OwnerID { get; set; }
    /// <summary>
    /// The Type
    /// </summary>
    [DataMember]
    public ContactType Type { get; set; }
    /// <summary>
    /// The SchoolID
    /// </summary>
    [DataMember]
    public int? SchoolID { get; set; }
    /// <summary>
    /// The UserID
    /// </summary>
    [DataMember]
    public int? UserID { get; set; }
    /// <summary>
    /// Gets or sets the RecycledBy.  This is overridden to add the public API property to the get and set.
    /// </summary>
    /// <value>
    /// The ID of user who deleted this person.
    /// </value>
    [DataMember]
    public override int? RecycledBy { get; set; }
    /// <summary>
    /// Gets or sets the RecycledOn.  This is overridden to add the public API property to the get and set.
    /// </summary>
    /// <value>
    /// The date and time that this person was recycled.
    /// </value>
    [DataMember]
    public override DateTime? RecycledOn { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TDS_Contact"/> class.
    /// </summary>
    public TDS_Contact()
    { }

    /// <summary>
    /// Builds from an owner-based contact; SchoolID and Type stay unset.
    /// </summary>
    internal TDS_Contact(DBData.Primary.Model.Person person, DBData.Primary.Model.Contact contact)
      : base(person, false, false)
    {
      this.ContactID = contact.ContactID;
      this.OwnerID = contact.OwnerID;
      // Takes the first user that is neither recycled nor deleted; with none, UserID is null.
      this.UserID = person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID;

      // Recycle details come from the contact record, not the person, and are labelled UTC without
      // conversion.
      this.RecycledOn = contact.RecycledOn is null ? null : DateTime.SpecifyKind(contact.RecycledOn.Value, DateTimeKind.Utc);
      this.RecycledBy = contact.RecycledBy;

      this.contact = contact;
    }

    /// <summary>
    /// Builds from a school contact; OwnerID stays null.
    /// </summary>
    internal TDS_Contact(DBData.Primary.Model.Person person, DBData.Primary.Model.SchoolContact contact)
      : base(person, false, false)
    {
      this.ContactID = contact.ContactID;
      this.SchoolID = contact.SchoolID;
      this.UserID = person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID;

      // A null stored type maps to Standard, the default member with value 0.
      this.Type = contact.Type is null ? default : (ContactType)contact.Type;

      this.RecycledOn = contact.RecycledOn is null ? null : DateTime.SpecifyKind(contact.RecycledOn.Value, DateTimeKind.Utc);
      this.RecycledBy = contact.RecycledBy;

      this.schoolContact = contact;
    }

    /// <summary>
    /// Creates an empty contact record when neither a contact nor a school contact record is held, so
    /// after this the identifiers read as 0 and the recycle fields as null.
    /// </summary>
    internal virtual void RefreshIds()
    {
      base.RefreshIds();
      if (contact is null && schoolContact != null)
      {
        ContactID = schoolContact.ContactID;
        SchoolID = schoolContact.SchoolID;
        UserID = person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID;
        RecycledOn = schoolContact.RecycledOn is null ? null : DateTime.SpecifyKind(schoolContact.RecycledOn.Value, DateTimeKind.Utc);
        RecycledBy = schoolContact.RecycledBy;
        return;
      }
      if (contact is null)
      {
        contact = new DBData.Primary.Model.Contact();
      }
      ContactID = contact.ContactID;
      OwnerID = contact.OwnerID;
      // Repeats the active-user rule of the constructors; person comes from the base class.
      UserID = person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID;

      RecycledOn = contact.RecycledOn is null ? null : DateTime.SpecifyKind(contact.RecycledOn.Value, DateTimeKind.Utc);
      RecycledBy = contact.RecycledBy;
    }

    /// <summary>
    /// Serialised to JSON by member name, so renaming a member changes the API output.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ContactType
    {
      /// <summary>
      /// Numeric values are what is stored in the school contact Type column; keep them fixed.
      /// </summary>
      Standard = 0,
      Billing = 1,
      Account_Administrator = 2
    }
  }


  /// <summary>
  ///  Used for returning just a country name and code in a list, where a full address is not required.
  /// </summary>
  [DataContract]
  public class TDS_Country
  {
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    [DataMember]
    public int ID { get; protected internal set; }
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    [DataMember]
    public string Name { get; set; }
    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    /// <value>
    /// The code.
    /// </value>
    [DataMember]
    public int Code { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TDS_Country"/> class.
    /// </summary>
    public TDS_Country()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TDS_Country"/> class.
    /// </summary>
    /// <param name="country">The country.</param>
    public TDS_Country(DBData.Primary.Model.Country country)
    {
      ID = country.ID;
      Name = country.Name;
      Code = country.Code;
    }
  }
}
