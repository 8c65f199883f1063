/*
 * Defines a record that ties a student options file to a link ID. It is projected from the
 * SO_SOLink join entity by renaming SO_FileID and SO_LinkID.
 */
using System;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Link
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public int LinkID { get; set; }
        public static Expression<Func<SO_SOLink, SO_Link>> Projection =>
            link => new SO_Link()
            {
                ID = link.ID,
                FileID = link.SO_FileID,
                LinkID = link.SO_LinkID
            };
    }
}
