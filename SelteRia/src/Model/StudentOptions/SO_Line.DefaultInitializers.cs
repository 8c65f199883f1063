/*
 * Flat model for one line of a student-options file, plus an expression that maps the database
 * SO_Line row to it. The expression renames SO_FileID to FileID and copies the other columns
 * unchanged.
 */
using System;
using System.Linq.Expressions;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Line
    {
        public long ID { get; set; } = 0;
        public int FileID { get; set; } = 0;
        public long? LineTagID { get; set; } = null;
        public string Code { get; set; } = null;
        public string Name { get; set; } = null;
        public int Subgrid { get; set; } = 0;
        public int OrderNo { get; set; } = 0;
        /// <summary>
        /// HasClasses is copied from the stored column. It is not computed from any class
        /// collection here.
        /// </summary>
        public bool HasClasses { get; set; } = false;
        public static Expression<Func<DBData.Primary.Model.SO_Line, SO_Line>> Projection =>
            line => new SO_Line
            {
                ID = line.ID,
                FileID = line.SO_FileID,
                Code = line.Code,
                Name = line.Name,
                Subgrid = line.Subgrid,
                LineTagID = line.LineTagID,
                OrderNo = line.OrderNo,
                HasClasses = line.HasClasses
            };
    }
}
