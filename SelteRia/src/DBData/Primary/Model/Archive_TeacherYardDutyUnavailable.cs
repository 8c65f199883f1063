/*
 * Maps an archived teacher paired with an archived yard duty session, plus an Unavailable flag.
 * Both IDs are marked as key columns and point to Archive_Teacher and Archive_YardDutySession
 * rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

/// <summary>
/// The session index speeds up finding every teacher row for one session.
/// </summary>
[Index("YardDutySessionID", Name = "IX_ArchiveYardDutyUnavailable_Session")]
public class Archive_TeacherYardDutyUnavailable
{
    [Key]
    public int TeacherID { get; set; }

    [Key]
    public int YardDutySessionID { get; set; }

    public bool Unavailable { get; set; }

    [ForeignKey("TeacherID")]
    [InverseProperty("Archive_TeacherYardDutyUnavailables")]
    public virtual Archive_Teacher Teacher { get; set; }

    [ForeignKey("YardDutySessionID")]
    [InverseProperty("Archive_TeacherYardDutyUnavailables")]
    public virtual Archive_YardDutySession YardDutySession { get; set; }
}
