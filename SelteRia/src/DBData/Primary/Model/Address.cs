/*
 * Maps the Address table for Entity Framework Core. It holds scalar columns with length and
 * required limits, three audit links to User, optional State and Country lookups, and inverse
 * collections to PersonAddress and SchoolAddress. Every navigation is JsonIgnore'd, so Newtonsoft
 * writes only the scalar columns and does not loop back through the paired inverse properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("Address")]
[Index("RecycledBy", Name = "IX_Address_RecycledBy")]
public partial class Address
{
    /// <summary>
    /// Both collections start as empty HashSets, so code can add links to a new Address without a
    /// null check.
    /// </summary>
    public Address()
    {
        PersonAddresses = new HashSet<PersonAddress>();
        SchoolAddresses = new HashSet<SchoolAddress>();
    }

    [Key]
    public int ID { get; set; }

    [Required]
    [StringLength(100)]
    public string Line1 { get; set; }

    [StringLength(100)]
    public string Line2 { get; set; }

    [Required]
    [StringLength(40)]
    public string City { get; set; }

    /// <summary>
    /// State and Country are nullable, so an address can exist without either lookup;
    /// StateNavigation and CountryNavigation bind to them.
    /// </summary>
    public int? State { get; set; }

    public int? Country { get; set; }

    [Required]
    [StringLength(10)]
    public string Postcode { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [JsonIgnore]
    [ForeignKey("Country")]
    [InverseProperty("Addresses")]
    public virtual Country CountryNavigation { get; set; }

    /// <summary>
    /// With three User navigations, InverseProperty tells EF which collection on User each one
    /// pairs with; convention alone cannot pair them.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("CreatedBy")]
    [InverseProperty("AddressCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [JsonIgnore]
    [ForeignKey("EditedBy")]
    [InverseProperty("AddressEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [JsonIgnore]
    [ForeignKey("RecycledBy")]
    [InverseProperty("AddressRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [JsonIgnore]
    [ForeignKey("State")]
    [InverseProperty("Addresses")]
    public virtual State StateNavigation { get; set; }

    [JsonIgnore]
    [InverseProperty("Address")]
    public virtual ICollection<PersonAddress> PersonAddresses { get; set; }

    [JsonIgnore]
    [InverseProperty("Address")]
    public virtual ICollection<SchoolAddress> SchoolAddresses { get; set; }

    [JsonIgnore]
    public virtual Campus Campus { get; set; }
}
