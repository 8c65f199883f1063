/*
 * Maps a setting row with an int Type and a two-decimal Value for one TT_File, plus a set of
 * TT_Settings_Teacher rows that tie it to teachers. It declares no [Table] name, so the table name
 * follows EF Core conventions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    public class TT_Setting
    {
        public TT_Setting()
        {
            TT_Settings_Teachers = new HashSet<TT_Settings_Teacher>();
        }

        [Key]
        public long Id { get; set; }
        public int TT_FileID { get; set; }
        public int Type { get; set; }
        [Column(TypeName = "decimal(18, 2)")]
        public decimal Value { get; set; }

        [ForeignKey(nameof(TT_FileID))]
        [InverseProperty("TT_Settings")]
        public virtual TT_File TT_File { get; set; }
        [InverseProperty(nameof(TT_Settings_Teacher.TT_Setting))]
        public virtual ICollection<TT_Settings_Teacher> TT_Settings_Teachers { get; set; }
    }
}
