/*
 * Entity Framework Core entity for a row of the EmailServer table. It holds the host address,
 * port, SSL and credential settings, a test result with its error message, and audit columns. A
 * server may belong to a school, and SendFromAddress rows refer to it through their EmailServer
 * navigation.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model;

[Table("EmailServer")]
public class EmailServer
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Nullable, so a server row can have no school, in which case School is null.
    /// </summary>
    public int? SchoolID { get; set; }

    [Required]
    [StringLength(200)]
    public string Address { get; set; }

    public int Port { get; set; }

    public bool UseCredentials { get; set; }

    public bool UseSSL { get; set; }

    [StringLength(100)]
    public string UserName { get; set; }

    [StringLength(100)]
    public string Password { get; set; }

    /// <summary>
    /// Three states: null, true or false.
    /// </summary>
    public bool? Tested { get; set; }

    [StringLength(500)]
    public string ErrorMessage { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime CreatedOn { get; set; }

    public int CreatedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime EditedOn { get; set; }

    public int EditedBy { get; set; }

    [Column(TypeName = "datetime")]
    public DateTime? RecycledOn { get; set; }

    public int? RecycledBy { get; set; }

    [ForeignKey("CreatedBy")]
    [InverseProperty("EmailServerCreatedByNavigations")]
    public virtual User CreatedByNavigation { get; set; }

    [ForeignKey("EditedBy")]
    [InverseProperty("EmailServerEditedByNavigations")]
    public virtual User EditedByNavigation { get; set; }

    [ForeignKey("RecycledBy")]
    [InverseProperty("EmailServerRecycledByNavigations")]
    public virtual User RecycledByNavigation { get; set; }

    [ForeignKey("SchoolID")]
    [InverseProperty("EmailServers")]
    public virtual School School { get; set; }

    /// <summary>
    /// Starts as an empty set so send-from addresses can be added to a new server without a null
    /// check.
    /// </summary>
    [InverseProperty("EmailServer")]
    public virtual ICollection<SendFromAddress> SendFromAddresses { get; set; } = new HashSet<SendFromAddress>();
}
