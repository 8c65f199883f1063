/*
 * Maps the Subscription table. Each row ties one User and one School to a SystemLog entry through
 * LogID, records a DataType code and stamps LastRequest; that entry's Subscriptions collection
 * lists the rows that point at it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("Subscription")]
public class Subscription
{
    [Key]
    public int Id { get; set; }

    public int DataType { get; set; }

    public int SchoolID { get; set; }

    public int UserID { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime LastRequest { get; set; }

    public long LogID { get; set; }

    [ForeignKey("LogID")]
    [InverseProperty("Subscriptions")]
    public virtual SystemLog Log { get; set; } = null!;

    [ForeignKey("SchoolID")]
    [InverseProperty("Subscriptions")]
    public virtual School School { get; set; } = null!;

    [ForeignKey("UserID")]
    [InverseProperty("Subscriptions")]
    public virtual User User { get; set; } = null!;
}
