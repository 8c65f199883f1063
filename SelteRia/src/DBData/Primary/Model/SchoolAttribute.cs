/*
 * Stores named values per school in the SchoolAttribute table. Each row is identified by SchoolID
 * together with Name, which holds up to 50 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;
[Table("SchoolAttribute")]
public partial class SchoolAttribute
{
    [Key]
    public int SchoolID { get; set; }

    [Key]
    [StringLength(50)]
    public string Name { get; set; }

    /// <summary>
    /// Type is a nullable string with no length limit, while Value is required and capped at 1000
    /// characters.
    /// </summary>
    public string Type { get; set; }

    [Required]
    [StringLength(1000)]
    public string Value { get; set; }

    /// <summary>
    /// Both timestamps are non-nullable and this class never sets them, so a new instance holds
    /// DateTime.MinValue in each until they are assigned.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("SchoolAttributes")]
    public virtual School School { get; set; }
}
