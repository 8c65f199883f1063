/*
 * Maps an archived duty that has no period or session column. It belongs to one archive and one
 * archived teacher, both required, and carries a required code and name, a Load and a sort Order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Index("TeacherID", Name = "IX_ArchiveUnscheduled_Teacher")]
public class Archive_UnscheduledDuty
{
    [Key]
    public int ID { get; set; }

    public int Archive_TDID { get; set; }

    public int TeacherID { get; set; }

    [Required]
    [StringLength(255)]
    public string Code { get; set; }

    [Required]
    [StringLength(255)]
    public string Name { get; set; }

    /// <summary>
    /// Load uses decimal(18, 2), like the other archived load columns.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Load { get; set; }

    public int Order { get; set; }

    public Guid? Key { get; set; }

    [ForeignKey("Archive_TDID")]
    [InverseProperty("Archive_UnscheduledDuties")]
    public virtual Archive_TD Archive_TD { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("Archive_UnscheduledDuties")]
    public virtual Archive_Teacher Teacher { get; set; }
}
