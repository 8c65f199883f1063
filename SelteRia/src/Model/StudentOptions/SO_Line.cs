/*
 * Defines the line record of a student options file and projects the database line entity onto it
 * as an expression tree, for use inside queries.
 */
using System;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Line
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public long? LineTagID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Subgrid { get; set; }
        public int OrderNo { get; set; }
        public bool HasClasses { get; set; }

        /// <summary>
        /// FileID comes from SO_FileID. LineTagID is copied as is, so a line without a tag projects
        /// with a null LineTagID.
        /// </summary>
        public static Expression<Func<SelteRia.DBData.Primary.Model.SO_Line, SO_Line>> Projection =>
            line => new SO_Line()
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
