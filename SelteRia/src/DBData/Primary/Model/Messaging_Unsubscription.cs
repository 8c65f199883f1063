/*
 * Stores one Address of up to 200 characters per row, keyed by Guid. The named index on Address
 * speeds lookups by address, but it is not unique, so duplicates are possible.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Index(nameof(Address), Name = "IX_PersonAddress_Unsubscriptions_Address")]
    public class Messaging_Unsubscription
    {
        [Key]
        public Guid Id { get; set; }
        [Required]
        [StringLength(200)]
        public string Address { get; set; } = null!;
    }
}
