/*
 * Maps a state belonging to a Country, with Address rows pointing to it through their
 * StateNavigation. There is no Table attribute, so the table name follows EF Core's naming
 * convention.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

public class State
{
    [Key]
    public int ID { get; set; }

    public int CountryID { get; set; }

    [Required]
    [StringLength(255)]
    public string Name { get; set; }

    [ForeignKey("CountryID")]
    [InverseProperty("States")]
    public virtual Country Country { get; set; }

    [InverseProperty("StateNavigation")]
    public virtual ICollection<Address> Addresses { get; set; } = new HashSet<Address>();
}
