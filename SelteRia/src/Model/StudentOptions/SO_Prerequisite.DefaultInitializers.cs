/*
 * Model for one prerequisite entry and its projection from the database row. PrerequisiteID comes
 * from SO_PrerequisiteOptionID, and FileID comes from SO_PrerequisiteFileID rather than an
 * SO_FileID column.
 */
using System;
using System.Linq.Expressions;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Prerequisite
    {
        public long ID { get; set; } = 0;
        public long PrerequisiteID { get; set; } = 0;
        public int FileID { get; set; } = 0;
        public static Expression<Func<DBData.Primary.Model.SO_Prerequisite, SO_Prerequisite>> Projection =>
            prerequisite => new SO_Prerequisite
            {
                ID = prerequisite.ID,
                PrerequisiteID = prerequisite.SO_PrerequisiteOptionID,
                FileID = prerequisite.SO_PrerequisiteFileID
            };
    }
}
