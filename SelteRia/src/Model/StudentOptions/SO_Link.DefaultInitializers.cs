/*
 * Maps a database SO_SOLink row to a three-field model with its own ID, the owning file from
 * SO_FileID and the linked value from SO_LinkID. It is written as an expression a LINQ provider
 * can translate.
 */
using System;
using System.Linq.Expressions;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Link
    {
        public long ID { get; set; } = 0;
        public int FileID { get; set; } = 0;
        public int LinkID { get; set; } = 0;
        public static Expression<Func<DBData.Primary.Model.SO_SOLink, SO_Link>> Projection =>
            link => new SO_Link
            {
                ID = link.ID,
                FileID = link.SO_FileID,
                LinkID = link.SO_LinkID
            };
    }
}
