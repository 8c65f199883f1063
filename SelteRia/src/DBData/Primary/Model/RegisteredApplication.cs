/*
 * Maps the SIF RegisteredApplication table: an application key with a shared secret, tied to one
 * ClientSystem, optionally to a User, and holding the ConsumerSession rows opened under it. The
 * unique index lets the database reject a second row with the same ApplicationKey.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.DBData.Primary.Model;

[Table("RegisteredApplication", Schema = "SIF")]
[Index("ApplicationKey", Name = "IX_RegisteredApplication_ApplicationKey", IsUnique = true)]
public partial class RegisteredApplication
{
    public RegisteredApplication()
    {
        // Starts as an empty set, so sessions can be added to a new entity without a null check.
        ConsumerSessions = new HashSet<ConsumerSession>();
    }

    [Key]
    public int ID { get; set; }

    [Required]
    [StringLength(200)]
    public string ApplicationKey { get; set; }

    [Required]
    [StringLength(50)]
    public string SharedSecret { get; set; }

    public int ClientSystemID { get; set; }

    /// <summary>
    /// Nullable, so an application need not belong to a user, and User then stays null.
    /// </summary>
    public int? UserID { get; set; }

    [ForeignKey("ClientSystemID")]
    [InverseProperty("RegisteredApplications")]
    public virtual ClientSystem ClientSystem { get; set; }

    [ForeignKey("UserID")]
    [InverseProperty("RegisteredApplications")]
    public virtual User User { get; set; }

    public virtual ICollection<ConsumerSession> ConsumerSessions { get; set; }
}
