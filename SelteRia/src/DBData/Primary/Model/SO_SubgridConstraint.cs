/*
 * Maps a Minimum and Maximum pair for a numbered subgrid in one SO_File, along with the SO_Option
 * rows linked to it through their SubgridConstraints navigation. Both navigations have JsonIgnore,
 * so serializing a row emits only its scalar columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SO_SubgridConstraint")]
[Index("SO_FileID", Name = "IX_SO_SubgridConstraint_File")]
public class SO_SubgridConstraint
{
    [Key]
    public long ID { get; set; }

    /// <summary>
    /// The index on SO_FileID is not unique, so one file can hold several rows, even for the same
    /// Subgrid number.
    /// </summary>
    public int SO_FileID { get; set; }

    public int Subgrid { get; set; }

    public int Minimum { get; set; }

    public int Maximum { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    [InverseProperty("SubgridConstraints")]
    public virtual ICollection<SO_Option> Options { get; set; } = new HashSet<SO_Option>();

    [Newtonsoft.Json.JsonIgnore]
    [ForeignKey("SO_FileID")]
    [InverseProperty("SubgridConstraints")]
    public virtual SO_File SO_File { get; set; }
}
