/*
 * Defines a record that links one option ID to one class ID within a file. Its projection from the
 * database entity drops the SO_ prefix from the three foreign keys.
 */
using System;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_DoNotAssign
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public long OptionID { get; set; }
        public long ClassID { get; set; }


        public static Expression<Func<SelteRia.DBData.Primary.Model.SO_DoNotAssign, SO_DoNotAssign>> Projection =>
            doNotAssign => new SO_DoNotAssign()
            {
                ID = doNotAssign.ID,
                FileID = doNotAssign.SO_FileID,
                OptionID = doNotAssign.SO_OptionID,
                ClassID = doNotAssign.SO_ClassID
            };
    }
}
