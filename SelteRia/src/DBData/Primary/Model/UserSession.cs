/*
 * Maps a session of one user on one client system, identified by ClientSystemID, UserID and
 * AuthenticationToken together. Each session has created and last-access times, a school, and six
 * long permission values held on the session row itself. UserSessionApplication rows refer back to
 * a session through all three key columns, and FileLock rows refer back through the navigation
 * named Lock_.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace SelteRia.DBData.Primary.Model
{
    public class UserSession
    {
        /// <summary>
        /// Both collections start empty so callers can add to them without a null check.
        /// </summary>
        public UserSession()
        {
            FileLocks = new HashSet<FileLock>();
            UserSessionApplications = new HashSet<UserSessionApplication>();
        }

        [Key]
        public int ClientSystemID { get; set; }
        [Key]
        public int UserID { get; set; }
        /// <summary>
        /// ImpersonatingID is a nullable int with no navigation declared in this class.
        /// </summary>
        public int? ImpersonatingID { get; set; }
        [Key]
        public Guid AuthenticationToken { get; set; }
        /// <summary>
        /// SessionID is a separate Guid that is not part of the key.
        /// </summary>
        public Guid SessionID { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime Created { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime LastAccess { get; set; }
        public long ReadSinglePermissions { get; set; }
        public long ReadMultiPermissions { get; set; }
        public long ReadAdminPermissions { get; set; }
        public long WriteSinglePermissions { get; set; }
        public long WriteMultiPermissions { get; set; }
        public long WriteAdminPermissions { get; set; }
        public int SchoolID { get; set; }

        [ForeignKey("ClientSystemID")]
        [InverseProperty("UserSessions")]
        public virtual ClientSystem ClientSystem { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("UserSessions")]
        public virtual School School { get; set; }
        [ForeignKey("UserID")]
        [InverseProperty("UserSessions")]
        public virtual User User { get; set; }
        [InverseProperty("Lock_")]
        public virtual ICollection<FileLock> FileLocks { get; set; }
        [InverseProperty("UserSession")]
        public virtual ICollection<UserSessionApplication> UserSessionApplications { get; set; }
    }
}
