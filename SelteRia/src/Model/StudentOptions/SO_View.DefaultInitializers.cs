/*
 * Model for one view field entry in a student-options file, plus an expression that copies it from
 * the database row with SO_FileID renamed to FileID.
 */
using System;
using System.Linq.Expressions;

namespace SelteRia.Model.StudentOptions
{
    public class SO_View
    {
        public long ID { get; set; } = 0;
        public int FileID { get; set; } = 0;
        public int View { get; set; } = 0;
        public string Field { get; set; } = null;
        /// <summary>
        /// Copied by this projection, but the view mapping inside SO_File.FullProjection leaves it
        /// at 0.
        /// </summary>
        public int OrderNo { get; set; } = 0;
        public static Expression<Func<DBData.Primary.Model.SO_View, SO_View>> Projection =>
            view => new SO_View
            {
                ID = view.ID,
                FileID = view.SO_FileID,
                View = view.View,
                Field = view.Field,
                OrderNo = view.OrderNo
            };
    }
}
