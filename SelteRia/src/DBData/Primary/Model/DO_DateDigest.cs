/*
 * Maps a keyless table of optional Guid and date pairs, which EF Core can query but does not track
 * or save changes for.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Keyless]
    [Table("DO_DateDigest")]
    [Index("Key", Name = "IX_DO_DateDigest_CalendarID")]
    public class DO_DateDigest
    {
        public Guid? Key { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? Date { get; set; }
    }
}
