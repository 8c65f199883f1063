/*
 * Maps a row of the SO_Constraint table: a note, a Type value and a numeric Limit. Each constraint
 * belongs to one SO_File and applies to a set of options through SO_ConstraintOption join rows.
 * Audit columns, Key and the user and file links are hidden from JSON, while Options is still
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ZenvaFen;

namespace SelteRia.DBData.Primary.Model
{
  [Table("SO_Constraint")]
  [Index(nameof(SO_FileID), Name = "IX_SO_Constraint_File")]
  public class SO_Constraint
  {
    public SO_Constraint()
    {
      // Options starts empty so that join rows can be added to a new constraint before it is
      // saved.
      Options = new HashSet<SO_ConstraintOption>();
    }

    [Key]
    public long ID { get; set; }
    public int SO_FileID { get; set; }
    public string Note { get; set; }
    public SO_ConstraintType Type { get; set; }
    public int Limit { get; set; }
    /// <summary>
    /// Key is a Guid column separate from the ID primary key, and JsonIgnore keeps it out of
    /// serialized output.
    /// </summary>
    [JsonIgnore]
    public Guid Key { get; set; }
    [JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }
    [JsonIgnore]
    public int CreatedBy { get; set; }
    [JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }
    [JsonIgnore]
    public int EditedBy { get; set; }
    [JsonIgnore]
    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }
    [JsonIgnore]
    public int? RecycledBy { get; set; }

    [JsonIgnore]
    [ForeignKey("CreatedBy")]
    [InverseProperty("SO_ConstraintCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }
    [JsonIgnore]
    [ForeignKey("EditedBy")]
    [InverseProperty("SO_ConstraintEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }
    [JsonIgnore]
    [ForeignKey("RecycledBy")]
    [InverseProperty("SO_ConstraintRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }
    [InverseProperty("Constraint")]
    public virtual ICollection<SO_ConstraintOption> Options { get; set; }
    [JsonIgnore]
    [ForeignKey("SO_FileID")]
    [InverseProperty("Constraints")]
    public virtual SO_File SO_File { get; set; }
  }
}
