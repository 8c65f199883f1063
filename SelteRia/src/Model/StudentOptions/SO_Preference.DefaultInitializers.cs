/*
 * Model for one student preference row, plus an expression that maps it from the database entity
 * with SO_FileID, SO_OptionID and SO_ClassID renamed.
 */
using System;
using System.Linq.Expressions;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Preference
    {
        public long ID { get; set; } = 0;
        public int FileID { get; set; } = 0;
        public long OptionID { get; set; } = 0;
        /// <summary>
        /// ClassID is nullable and copied as is, so a preference can name an option with no class.
        /// </summary>
        public long? ClassID { get; set; } = null;
        public int PreferenceNo { get; set; } = 0;
        public static Expression<Func<DBData.Primary.Model.SO_Preference, SO_Preference>> Projection =>
            preference => new SO_Preference
            {
                ID = preference.ID,
                FileID = preference.SO_FileID,
                OptionID = preference.SO_OptionID,
                ClassID = preference.SO_ClassID,
                PreferenceNo = preference.PreferenceNo
            };
    }
}
