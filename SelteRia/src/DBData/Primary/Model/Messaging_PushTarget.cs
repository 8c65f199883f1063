/*
 * Stores a push endpoint with its P256DH and Auth strings for a user, keyed by Guid. UserID has no
 * navigation here, and none of the three strings has a length limit.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Messaging_PushTarget")]
    public class Messaging_PushTarget
    {
        [Key]
        public Guid Id { get; set; }
        public int UserID { get; set; }
        public DateTime? ExpirationTime { get; set; }
        public string? Endpoint { get; set; }
        public string? P256DH { get; set; }
        public string? Auth { get; set; }
    }
}
