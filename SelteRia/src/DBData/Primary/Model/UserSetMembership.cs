/*
 * Join row placing one user in one UserSet; SetID and UserID are both marked [Key], so each user
 * appears at most once per set, with an Approved flag of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    public class UserSetMembership
    {
        [Key]
        public Guid SetID { get; set; }
        [Key]
        public int UserID { get; set; }
        public bool Approved { get; set; }

        [ForeignKey("SetID")]
        [InverseProperty("UserSetMemberships")]
        public virtual UserSet Set { get; set; }
        [ForeignKey("UserID")]
        [InverseProperty("UserSetMemberships")]
        public virtual User User { get; set; }
    }
}
