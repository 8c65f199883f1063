/*
 * Entity Framework Core entity for a row of the EmailAddress table, holding a required address of
 * up to 255 characters, a Primary flag and audit columns. Persons and schools reach an address
 * through the PersonEmailAddress and SchoolEmailAddress join entities, not through a column on
 * this table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("EmailAddress")]
[Index("RecycledBy", Name = "IX_EmailAddress_RecycledBy")]
public class EmailAddress
{
    [Key]
    public int ID { get; set; }

    [Required]
    [StringLength(255)]
    public string Address { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    public bool Primary { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("EmailAddressCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("EmailAddressEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("EmailAddressRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    /// <summary>
    /// Both join collections start as empty sets, so links can be added to a new address before it
    /// is saved.
    /// </summary>
    [InverseProperty("EmailAddress")]
    public virtual ICollection<PersonEmailAddress> PersonEmailAddresses { get; set; } = new HashSet<PersonEmailAddress>();

    [InverseProperty("EmailAddress")]
    public virtual ICollection<SchoolEmailAddress> SchoolEmailAddresses { get; set; } = new HashSet<SchoolEmailAddress>();
}
