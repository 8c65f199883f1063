/*
 * Maps a set of users owned by a school, keyed by a Guid, recording who created it and when, along
 * with an Approved flag. Its members are UserSetMembership rows, each with an Approved flag of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("UserSet")]
    public class UserSet
    {
        /// <summary>
        /// Starts with an empty membership set so members can be added before saving without a null
        /// check.
        /// </summary>
        public UserSet()
        {
            UserSetMemberships = new HashSet<UserSetMembership>();
        }

        [Key]
        public Guid SetID { get; set; }
        public int SchoolID { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public bool Approved { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("UserSets")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("UserSets")]
        public virtual School School { get; set; }
        [InverseProperty("Set")]
        public virtual ICollection<UserSetMembership> UserSetMemberships { get; set; }
    }
}
