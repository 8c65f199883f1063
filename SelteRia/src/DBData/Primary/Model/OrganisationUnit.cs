/*
 * Models a tree of organisation units inside a school: ParentID points to another unit, Children
 * is the reverse, and people join a unit through OrganisationPerson rows in Members. JsonIgnore on
 * SchoolID, ParentID, Parent and School means JSON output walks only downward, through Children
 * and through Members, whose rows serialise as id pairs.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.DBData;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("OrganisationUnit")]
    public class OrganisationUnit 
    {
        public OrganisationUnit()
        {
            Children = new HashSet<OrganisationUnit>();
            Members = new HashSet<OrganisationPerson>();
        }
        [Key]
        public int ID { get; set; }
        [JsonIgnore]
        public int SchoolID { get; set; }
        /// <summary>
        /// ParentID is nullable, so a unit with a null ParentID sits at the top of its tree.
        /// </summary>
        [JsonIgnore]
        public int? ParentID { get; set; }
        public OrganisationUnitType Type { get; set; }
        [StringLength(200)]
        public string Name { get; set; }

        [JsonIgnore]
        [ForeignKey("ParentID")]
        [InverseProperty("Children")]
        public virtual OrganisationUnit Parent { get; set; }
        [JsonIgnore]
        [ForeignKey("SchoolID")]
        [InverseProperty("OrganisationUnits")]
        public virtual School School { get; set; }
        [InverseProperty("Parent")]
        public virtual ICollection<OrganisationUnit> Children { get; set; }
        [InverseProperty("Organisation")]
        public virtual ICollection<OrganisationPerson> Members { get; set; }
    }
}
