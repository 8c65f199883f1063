/*
 * Maps the SystemLog table, one row per logged change. A row records which Operation was applied
 * to what DataType and DataID, in which School and optional file, by which ActionUser and when,
 * along with the field's old and new values. Snapshots of rooms, students, subjects, teachers and
 * users hang off an entry through the matching link tables. Each link row joins this ID to one
 * snapshot row, and Subscription rows also point back here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Table("SystemLog")]
[Index("DataType", "SchoolID", Name = "IX_SystemLog_DataTypeSchoolID")]
public class SystemLog
{
    [Key]
    public long ID { get; set; }

    public int Operation { get; set; }

    public int DataType { get; set; }

    public int SchoolID { get; set; }

    public int? FileType { get; set; }

    public int? FileID { get; set; }

    /// <summary>
    /// DataID is a long so it can hold int keys such as Subject.ID as well as long keys such as
    /// ST_YearLevel.ID.
    /// </summary>
    public long DataID { get; set; }

    /// <summary>
    /// SecondaryDataID is optional, unlike DataID, so an entry can name a second item or leave it
    /// empty.
    /// </summary>
    public long? SecondaryDataID { get; set; }

    [StringLength(200)]
    public string? DataName { get; set; }

    [StringLength(100)]
    public string? DataCode { get; set; }

    /// <summary>
    /// FieldName is empty for entries about a whole item (add, recycle, restore, delete). StartValue
    /// and EndValue are capped at 500 characters, so longer values will not fit.
    /// </summary>
    [StringLength(100)]
    public string? FieldName { get; set; }

    [StringLength(500)]
    public string? StartValue { get; set; }

    [StringLength(500)]
    public string? EndValue { get; set; }

    public int ActionUser { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime ActionDate { get; set; }

    [ForeignKey("ActionUser")]
    [InverseProperty("SystemLogs")]
    public virtual User ActionUserNavigation { get; set; } = null!;

    [ForeignKey("SchoolID")]
    [InverseProperty("SystemLogs")]
    public virtual School School { get; set; } = null!;

    [InverseProperty("Log")]
    public virtual ICollection<Subscription> Subscriptions { get; set; } = new HashSet<Subscription>();

    [InverseProperty("SystemLog")]
    public virtual ICollection<SystemLog_RoomLink> SystemLog_RoomLinks { get; set; } = new HashSet<SystemLog_RoomLink>();

    [InverseProperty("SystemLog")]
    public virtual ICollection<SystemLog_StudentLink> SystemLog_StudentLinks { get; set; } = new HashSet<SystemLog_StudentLink>();

    [InverseProperty("SystemLog")]
    public virtual ICollection<SystemLog_SubjectLink> SystemLog_SubjectLinks { get; set; } = new HashSet<SystemLog_SubjectLink>();

    [InverseProperty("SystemLog")]
    public virtual ICollection<SystemLog_TeacherLink> SystemLog_TeacherLinks { get; set; } = new HashSet<SystemLog_TeacherLink>();

    [InverseProperty("SystemLog")]
    public virtual ICollection<SystemLog_UserLink> SystemLog_UserLinks { get; set; } = new HashSet<SystemLog_UserLink>();
}
