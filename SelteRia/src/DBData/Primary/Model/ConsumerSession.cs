/*
 * Maps a session row in the SIF schema. It stores the environment, session, application and user
 * tokens of a consumer, along with its authentication method and supported version. It also holds
 * the SystemQueue rows that name it as their Session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("ConsumerSession", Schema = "SIF")]
    public partial class ConsumerSession
    {
        public ConsumerSession()
        {
            SystemQueues = new HashSet<SystemQueue>();
        }

        [Key]
        public long ID { get; set; }
        [Required]
        [StringLength(200)]
        public string EnvironmentToken { get; set; }
        [Required]
        [StringLength(200)]
        public string SessionToken { get; set; }
        [Required]
        [StringLength(200)]
        public string ApplicationKey { get; set; }
        /// <summary>
        /// SolutionID, InstanceID and UserToken have no Required attribute, so they are nullable
        /// columns. The other strings must be present, each up to 200 characters except
        /// SupportedVersion at 10.
        /// </summary>
        [StringLength(200)]
        public string SolutionID { get; set; }
        [Required]
        [StringLength(200)]
        public string ConsumerName { get; set; }
        [StringLength(200)]
        public string InstanceID { get; set; }
        [StringLength(200)]
        public string UserToken { get; set; }
        public int AuthenticationMethod { get; set; }
        [Required]
        [StringLength(10)]
        public string SupportedVersion { get; set; }
        /// <summary>
        /// This is a non-nullable Guid, so every row carries an authentication token value.
        /// </summary>
        public Guid AuthenticationToken { get; set; }

        public virtual RegisteredApplication ApplicationKeyNavigation { get; set; }
        [InverseProperty("Session")]
        public virtual ICollection<SystemQueue> SystemQueues { get; set; }
    }
}
