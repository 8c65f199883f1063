/*
 * Records one authenticated session, keyed by AuthenticationID with a separate SessionID, tied by
 * foreign keys to its user and school, and holding a database name, a timeout and the last access
 * time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Authentication.Model
{
    public class UserSession
    {
        [Key]
        public Guid AuthenticationID { get; set; }

        public Guid SessionID { get; set; }

        public long UserID { get; set; }

        public long SchoolID { get; set; }

        public string Database { get; set; }

        public int Timeout { get; set; }

        public DateTime LastAccess { get; set; }

        [ForeignKey("UserID")]
        public virtual User User { get; set; }

        [ForeignKey("SchoolID")]
        public virtual School School { get; set; }
    }
}
