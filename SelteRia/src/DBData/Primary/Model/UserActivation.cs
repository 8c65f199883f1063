/*
 * Maps the UserActivation table: each row ties one Guid token to one user through UserID and
 * records when it was created, with User as the navigation back to that account.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    [Table("UserActivation")]
    public class UserActivation
    {
        [Key]
        public Guid Token { get; set; }
        public int UserID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }

        [ForeignKey("UserID")]
        [InverseProperty("UserActivations")]
        public virtual User User { get; set; }
    }
}
