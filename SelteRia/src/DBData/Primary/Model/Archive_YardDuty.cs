/*
 * Maps one archived yard duty, a slot in one archive that joins a session and an area. It carries
 * a Load and an Order and may name an archived teacher. TeacherID is nullable, so a duty can be
 * stored with no teacher.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// This composite index leads with Archive_TDID, so it serves lookups of one archive's duties as
/// well as one teacher's duties within an archive. The separate TeacherID index serves lookups by
/// teacher alone.
/// </summary>
[Index("Archive_TDID", "TeacherID", Name = "IX_Archive_YardDuties_Archive_TDID_TeacherID")]
[Index("TeacherID", Name = "IX_Archive_YardDuties_TeacherID")]
[Index("YardDutyAreaID", Name = "IX_Archive_YardDuties_YardDutyAreaID")]
[Index("YardDutySessionID", Name = "IX_Archive_YardDuties_YardDutySessionID")]
public class Archive_YardDuty
{
    [Key]
    public int ID { get; set; }

    public int Archive_TDID { get; set; }

    public int YardDutySessionID { get; set; }

    public int YardDutyAreaID { get; set; }

    public int? TeacherID { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Load { get; set; }

    public int Order { get; set; }

    public Guid? Key { get; set; }

    [ForeignKey("Archive_TDID")]
    [InverseProperty("Archive_YardDuties")]
    public virtual Archive_TD Archive_TD { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("Archive_YardDuties")]
    public virtual Archive_Teacher Teacher { get; set; }

    [ForeignKey("YardDutyAreaID")]
    [InverseProperty("Archive_YardDuties")]
    public virtual Archive_YardDutyArea YardDutyArea { get; set; }

    [ForeignKey("YardDutySessionID")]
    [InverseProperty("Archive_YardDuties")]
    public virtual Archive_YardDutySession YardDutySession { get; set; }

    /// <summary>
    /// Paired with the YardDuty property of TimetableCellInfo.
    /// </summary>
    [InverseProperty("YardDuty")]
    public virtual TimetableCellInfo TimetableCellInfo { get; set; }
}
