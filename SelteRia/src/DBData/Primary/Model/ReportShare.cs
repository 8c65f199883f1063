/*
 * Maps the ReportShare table: a report shared under a Guid key with name, title, MIME type, expiry
 * value and print permission, created by one User for one School and linked to a set of Users.
 * Navigations are hidden from Newtonsoft JSON.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("ReportShare")]
public partial class ReportShare
{
    [Key]
    public Guid ID { get; set; }

    public int SchoolID { get; set; }

    public int CreatedByID { get; set; }

    /// <summary>
    /// Stored as SQL datetime rather than datetime2.
    /// </summary>
    [Required]
    [Column(TypeName = "datetime")]
    public DateTime CreatedOnDate { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; }

    [Required]
    [StringLength(200)]
    public string Title { get; set; }

    [Required]
    [StringLength(200)]
    public string Mime { get; set; }

    [Required]
    public int ExpireAfter { get; set; }

    [Required]
    public bool CanPrint { get; set; }
    
    /// <summary>
    /// NotMapped, so EF neither reads nor writes it. [Required] only matters to validation, and it
    /// stays null unless set, since no constructor creates it.
    /// </summary>
    [NotMapped]
    [Required]
    public ICollection<int> UserIDs { get; set; }

    [ForeignKey("SchoolID")]
    [JsonIgnore]
    public virtual School School { get; set; }

    [ForeignKey("CreatedByID")]
    [JsonIgnore]
    public virtual User CreatedBy { get; set; }

    /// <summary>
    /// Has no ForeignKey or InverseProperty here, so EF works out how Users link to ReportShare.
    /// </summary>
    [JsonIgnore]
    public virtual ICollection<User> Users { get; set; }
}
