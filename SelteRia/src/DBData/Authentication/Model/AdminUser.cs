/*
 * Entity Framework Core entity with only a UserID key, so a row's presence is all it records for
 * the linked User.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web; 
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Authentication.Model
{
    public class AdminUser
    {
        [Key]
        public long UserID { get; set; }

		[ForeignKey("UserID")]
		[InverseProperty("AdminUser")]
		public virtual User User { get; set; } = null!;
	}
}
