/*
 * Maps an archived yard duty area in one archive. It has a required name, an optional code, a Site
 * number, an Order and an indexed optional Key. Yard duties and area unavailability rows refer to
 * it through their YardDutyArea property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model;

[Index("Key", Name = "IX_YardDutyArea_Key")]
public class Archive_YardDutyArea
{
    /// <summary>
    /// The constructor gives both collections empty sets, the same effect the other archived
    /// classes get from property initializers, so children can be added to a new area before it is
    /// saved.
    /// </summary>
    public Archive_YardDutyArea()
    {
        Archive_YardDuties = new HashSet<Archive_YardDuty>();
        Archive_YardDutyAreaUnavailables = new HashSet<Archive_YardDutyAreaUnavailable>();
    }

    [Key]
    public int ID { get; set; }

    public int Archive_TDID { get; set; }

    [StringLength(255)]
    public string Code { get; set; }

    [Required]
    [StringLength(255)]
    public string Name { get; set; }

    public int Site { get; set; }

    public int Order { get; set; }

    public Guid? Key { get; set; }

    [ForeignKey("Archive_TDID")]
    [InverseProperty("Archive_YardDutyAreas")]
    public virtual Archive_TD Archive_TD { get; set; }

    [InverseProperty("YardDutyArea")]
    public virtual ICollection<Archive_YardDuty> Archive_YardDuties { get; set; }

    [InverseProperty("YardDutyArea")]
    public virtual ICollection<Archive_YardDutyAreaUnavailable> Archive_YardDutyAreaUnavailables { get; set; }

    /// <summary>
    /// Paired with the Area property of TeachingGroup.
    /// </summary>
    [InverseProperty("Area")]
    public virtual TeachingGroup TeachingGroup { get; set; }
}
