/*
 * Entity Framework Core entity recording one access event per row, keyed by a Guid and tied to a
 * User through UserID. The index on UserID lets a user's records be found by that column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web; 
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Authentication.Model
{
	[Index(nameof(UserID), Name = "IX_AccessLogs_User")]
    public class AccessLog
    {
        [Key]
        public Guid ID { get; set; }
        public long UserID { get; set; }
        
		public string IPAddress { get; set; }
        public string Location { get; set; }
        public int ApplicationID { get; set; }
        public string Browser { get; set; }
        public string Platform { get; set; }
        public string? Source { get; set; }
        public string Status { get; set; }
		public DateTime Logged { get; set; }

		/// <summary>
		/// Pairs with the AccessLogs collection on User, so UserID acts as the foreign key.
		/// </summary>
		[ForeignKey("UserID")]
		[InverseProperty("AccessLogs")]
		public virtual User User { get; set; } = null!;
    }
}
