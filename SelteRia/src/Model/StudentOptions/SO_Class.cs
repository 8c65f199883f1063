/*
 * Defines the class record of the student options model, along with a projection onto it from the
 * database class entity. The projection is an expression tree, so it can be handed to an
 * IQueryable Select and the query provider translates the member copies instead of running them in
 * memory.
 */
using AutoMapper;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Class
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public long LineID { get; set; }
        public long? SameID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string RollClassCode { get; set; }
        public string TeacherCode { get; set; }
        public string RoomCode { get; set; }
        public int LessonNo { get; set; }
        public int Periods { get; set; }
        public int MaximumClassSize { get; set; }
        public int? TagLevel { get; set; }
        public bool Lock { get; set; }

        /// <summary>
        /// Renames the entity's SO_FileID and SO_LineID to FileID and LineID. Every other member is
        /// copied under the same name, and a null SameID or TagLevel stays null.
        /// </summary>
        public static Expression<Func<SelteRia.DBData.Primary.Model.SO_Class, SO_Class>> Projection =>
           @class => new SO_Class()
           {
               ID = @class.ID,
               FileID = @class.SO_FileID,
               LineID = @class.SO_LineID,
               SameID = @class.SameID,
               Code = @class.Code,
               Name = @class.Name,
               RollClassCode = @class.RollClassCode,
               TeacherCode = @class.TeacherCode,
               RoomCode = @class.RoomCode,
               LessonNo = @class.LessonNo,
               Periods = @class.Periods,
               MaximumClassSize = @class.MaximumClassSize,
               TagLevel = @class.TagLevel,
               Lock = @class.Lock
           };
    }
}
