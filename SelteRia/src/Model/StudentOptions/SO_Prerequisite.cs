/*
 * Defines a prerequisite reference and projects it from the database prerequisite entity as an
 * expression tree.
 */
using AutoMapper;
using System;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Prerequisite
    {
        public long ID { get; set; }
        public long PrerequisiteID { get; set; }
        public int FileID { get; set; }

        /// <summary>
        /// PrerequisiteID and FileID are read from the entity's SO_PrerequisiteOptionID and
        /// SO_PrerequisiteFileID columns.
        /// </summary>
        public static Expression<Func<SelteRia.DBData.Primary.Model.SO_Prerequisite, SO_Prerequisite>> Projection =>
            prerequisite => new SO_Prerequisite()
            {
                ID = prerequisite.ID,
                PrerequisiteID = prerequisite.SO_PrerequisiteOptionID,
                FileID = prerequisite.SO_PrerequisiteFileID
            };
    }
}
