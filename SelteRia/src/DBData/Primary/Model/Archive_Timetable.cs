/*
 * Maps one archived timetable entry, which places a roll class in a period within one archive and
 * may add a class, a room and an archived teacher. RollClassID and PeriodID are non-nullable, so
 * every entry needs both. A null ClassID, RoomID or TeacherID leaves that part unset. Each of the
 * six foreign key columns has its own index.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Index("ClassID", Name = "Archive_Timetables_ClassID")]
[Index("Archive_TDID", Name = "IX_Archive_Timetable")]
[Index("GroupRowID", Name = "IX_Archive_Timetables_GroupRowID")]
[Index("PeriodID", Name = "IX_Archive_Timetables_PeriodID")]
[Index("RollClassID", Name = "IX_Archive_Timetables_RollClassID")]
[Index("RoomID", Name = "IX_Archive_Timetables_RoomID")]
[Index("TeacherID", Name = "IX_Archive_Timetables_TeacherID")]
public class Archive_Timetable
{
    [Key]
    public int ID { get; set; }

    public int Archive_TDID { get; set; }

    public int RollClassID { get; set; }

    public int PeriodID { get; set; }

    public int? ClassID { get; set; }

    public int? RoomID { get; set; }

    public int? TeacherID { get; set; }

    /// <summary>
    /// GroupRowID is a nullable string of at most 100 characters. It is indexed but is not a
    /// foreign key.
    /// </summary>
    [StringLength(100)]
    public string GroupRowID { get; set; }

    [ForeignKey("Archive_TDID")]
    [InverseProperty("Archive_Timetables")]
    public virtual Archive_TD Archive_TD { get; set; }

    [ForeignKey("ClassID")]
    [InverseProperty("Archive_Timetables")]
    public virtual Archive_Class Class { get; set; }

    [ForeignKey("PeriodID")]
    [InverseProperty("Archive_Timetables")]
    public virtual Archive_Period Period { get; set; }

    [ForeignKey("RollClassID")]
    [InverseProperty("Archive_Timetables")]
    public virtual Archive_RollClass RollClass { get; set; }

    [ForeignKey("RoomID")]
    [InverseProperty("Archive_Timetables")]
    public virtual Archive_Room Room { get; set; }

    /// <summary>
    /// Teacher is an Archive_Teacher, so TeacherID holds an archived teacher's ID, not a live
    /// Teacher ID.
    /// </summary>
    [ForeignKey("TeacherID")]
    [InverseProperty("Archive_Timetables")]
    public virtual Archive_Teacher Teacher { get; set; }

    /// <summary>
    /// Paired with the ClassEvent property of TimetableCellInfo.
    /// </summary>
    [InverseProperty("ClassEvent")]
    public virtual TimetableCellInfo TimetableCellInfo { get; set; }
}
