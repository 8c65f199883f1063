/*
 * Maps a lock row held by one user session. Nullable foreign keys point at DOF, SO, ST, TDFX, TT
 * and WP file rows or a school, while GenericType with GenericID names a target that has no
 * navigation.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

public class FileLock
{
    [Key]
    public int ID { get; set; }

    public int? SchoolID { get; set; }

    public int? SOID { get; set; }

    public int? TDFID { get; set; }

    public int? DOFID { get; set; }

    public int? STID { get; set; }

    public int? TTID { get; set; }

    public int? WPID { get; set; }

    public int? GenericType { get; set; }

    public long? GenericID { get; set; }

    /// <summary>
    /// SQL Server datetime, which rounds to about 3 ms.
    /// </summary>
    [Column(TypeName = "datetime")]
    public DateTime Date { get; set; }

    public Guid Lock_Session { get; set; }

    public int Lock_User { get; set; }

    public int Lock_ClientSystem { get; set; }

    [ForeignKey("DOFID")]
    [InverseProperty("FileLocks")]
    public virtual DOF DOF { get; set; }

    /// <summary>
    /// The three parts are listed in the order of UserSession's composite key. EF pairs them by
    /// position, so reordering the string breaks the mapping.
    /// </summary>
    [ForeignKey("Lock_ClientSystem,Lock_User,Lock_Session")]
    [InverseProperty("FileLocks")]
    public virtual UserSession Lock_ { get; set; }

    [ForeignKey("SOID")]
    [InverseProperty("FileLocks")]
    public virtual SO_File SO { get; set; }

    [ForeignKey("STID")]
    [InverseProperty("FileLocks")]
    public virtual ST_File ST { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("FileLocks")]
    public virtual School School { get; set; }

    [ForeignKey("TDFID")]
    [InverseProperty("FileLocks")]
    public virtual TDFX TDF { get; set; }

    [ForeignKey("TTID")]
    [InverseProperty("FileLocks")]
    public virtual TT_File TT { get; set; }

    [ForeignKey("WPID")]
    [InverseProperty("FileLocks")]
    public virtual WP_File WP { get; set; }
}
