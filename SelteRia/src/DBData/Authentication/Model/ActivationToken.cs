/*
 * Entity Framework Core entity holding a Guid token and its creation time for a user; because
 * UserID is the primary key, each user can have at most one row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web; 
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Authentication.Model
{
    public class ActivationToken
    {
        [Key]
        public long UserID { get; set; }
        public Guid Token { get; set; }
        public DateTime CreatedOn { get; set; }

		[ForeignKey("UserID")]
		[InverseProperty("ActivationTokens")]
		public virtual User User { get; set; } = null!;
	}
}
