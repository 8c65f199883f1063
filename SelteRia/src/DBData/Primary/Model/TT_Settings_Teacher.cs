/*
 * Maps a join row between TT_Setting and TT_Teacher with no other data. Both IDs carry [Key] and
 * also act as the foreign keys, so each row stands for one setting-teacher pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable

namespace SelteRia.DBData.Primary.Model
{
    [Table("TT_Settings_Teacher")]
    public class TT_Settings_Teacher
    {
        [Key]
        public long TT_SettingID { get; set; }
        [Key]
        public long TT_TeacherID { get; set; }

        [ForeignKey(nameof(TT_SettingID))]
        [InverseProperty(nameof(TT_Setting.TT_Settings_Teachers))]
        public virtual TT_Setting TT_Setting { get; set; }
        [ForeignKey(nameof(TT_TeacherID))]
        [InverseProperty("TT_Settings_Teachers")]
        public virtual TT_Teacher TT_Teacher { get; set; }
    }
}
