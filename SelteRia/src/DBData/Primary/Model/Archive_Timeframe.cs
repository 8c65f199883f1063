/*
 * Maps an archived timeframe: a row in one archive, on one archived day, with a sort Order and a
 * Load. Because PeriodId and YardDutySessionId are both nullable, it may point to an archived
 * period, an archived yard duty session, both or neither.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Index("Archive_TDID", Name = "Archive_Timeframes_Archive_TDID")]
[Index("YardDutySessionId", Name = "IX_Archive_Timeframe_SessionID")]
[Index("DayID", Name = "IX_Archive_Timeframes_Day")]
[Index("Order", Name = "IX_Archive_Timeframes_Order")]
[Index("Order", Name = "IX_Archive_Timeframes_OrderPeriod")]
[Index("PeriodId", Name = "IX_Archive_Timeframes_PeriodID")]
public class Archive_Timeframe
{
    [Key]
    public int Id { get; set; }

    public int Archive_TDID { get; set; }

    public int DayID { get; set; }

    public int Order { get; set; }

    /// <summary>
    /// decimal(18, 2) keeps two places after the point and up to 16 before it, so a load of 1.5 is
    /// stored as 1.50.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Load { get; set; }

    /// <summary>
    /// The foreign key attributes below must name PeriodId and YardDutySessionId with this exact
    /// casing.
    /// </summary>
    public int? PeriodId { get; set; }

    public int? YardDutySessionId { get; set; }

    [ForeignKey("Archive_TDID")]
    [InverseProperty("Archive_Timeframes")]
    public virtual Archive_TD Archive_TD { get; set; }

    [ForeignKey("DayID")]
    [InverseProperty("Archive_Timeframes")]
    public virtual Archive_Day Day { get; set; }

    [ForeignKey("PeriodId")]
    [InverseProperty("Archive_Timeframes")]
    public virtual Archive_Period Period { get; set; }

    [ForeignKey("YardDutySessionId")]
    [InverseProperty("Archive_Timeframes")]
    public virtual Archive_YardDutySession YardDutySession { get; set; }
}
