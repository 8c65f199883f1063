/*
 * Stores person fields and user account fields side by side in one row keyed by a long ID, with
 * the Person_ and User_ prefixes keeping the two sources apart. Rows are tied to system log
 * entries through SystemLog_UserLink join rows, reached from the SystemLog_UserLinks collection,
 * so one row can be linked to several log entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

public class SystemLog_User
{
    /// <summary>
    /// Starts the link collection empty so links can be added to a new instance without a null
    /// check.
    /// </summary>
    public SystemLog_User()
    {
        SystemLog_UserLinks = new HashSet<SystemLog_UserLink>();
    }

    [Key]
    public long ID { get; set; }

    [Required]
    [StringLength(15)]
    public string Person_Title { get; set; } = null!;

    [Required]
    [StringLength(255)]
    public string Person_FirstName { get; set; } = null!;

    [StringLength(255)]
    public string? Person_MiddleName { get; set; }

    [Required]
    [StringLength(255)]
    public string Person_LastName { get; set; } = null!;

    [StringLength(255)]
    public string? Person_OtherNames { get; set; }

    [StringLength(1)]
    public string? Person_Gender { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Person_CreatedOn { get; set; }

    public int Person_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime Person_EditedOn { get; set; }

    public int Person_EditedBy { get; set; }

    public bool Person_Status { get; set; }

    public int User_UserID { get; set; }

    public int User_PersonID { get; set; }

    /// <summary>
    /// Required with null! as its starting value: a row saved before this is assigned breaks the
    /// NOT NULL column.
    /// </summary>
    [Required]
    [StringLength(255)]
    public string User_Username { get; set; } = null!;

    [Column(TypeName = "datetime")]
    public DateTime User_CreatedOn { get; set; }

    public int User_CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime User_EditedOn { get; set; }

    public int User_EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? User_RecycledOn { get; set; }

    public int? User_RecycledBy { get; set; }

    [InverseProperty("UserLog")]
    public virtual ICollection<SystemLog_UserLink> SystemLog_UserLinks { get; set; }
}
