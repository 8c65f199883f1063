/*
 * Maps a per-application timeout within a session, keyed by AuthenticationToken and
 * ApplicationPath, where the path can be up to 2000 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    public class UserSessionApplication
    {
        public int ClientSystemID { get; set; }
        public int UserID { get; set; }
        [Key]
        public Guid AuthenticationToken { get; set; }
        [Key]
        [StringLength(2000)]
        public string ApplicationPath { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime SessionTimeout { get; set; }

        /// <summary>
        /// The three names must match UserSession's key columns in count and type; changing that
        /// key means changing this list and the two extra ID columns here.
        /// </summary>
        [ForeignKey("ClientSystemID,UserID,AuthenticationToken")]
        [InverseProperty("UserSessionApplications")]
        public virtual UserSession UserSession { get; set; }
    }
}
