/*
 * Carries one class's line, option, faculty, teacher, room and code values as a plain property bag
 * with no behaviour. Most numbers are non-nullable and read 0 when unset. TagLevel, StartDate and
 * EndDate are nullable, so their absence shows as null instead.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class SchoolClass
    {
        public int Periods { get; set; }
        public Guid LineID { get; set; }
        public Guid OptionID { get; set; }
        public int LineNo { get; set; }
        public int LineTagNo { get; set; }
        public int MaximumClassSize { get; set; }
        /// <summary>
        /// Null here is distinct from 0, unlike the non-nullable numbers around it.
        /// </summary>
        public int? TagLevel { get; set; }
        public int SameAs { get; set; }
        public string SameID { get; set; }
        public bool LockUnlock { get; set; }
        public string RollClassCode { get; set; }
        public string ClassCode { get; set; }
        public string ClassName { get; set; }
        public string TeacherCode { get; set; }
        public string RoomCode { get; set; }
        public int SubGridNo { get; set; }
        public int LessonNo { get; set; }
        public string OptionCode { get; set; }
        public int OptionNo { get; set; }
        public int ClassNo { get; set; }
        public Guid MyGuid { get; set; }
        public string OptionName { get; set; }
        public Guid FacultyID { get; set; }
        public string FacultyCode { get; set; }
        public string FacultyName { get; set; }
        public string ClassSuffix { get; set; }
        public string BOSClassCode { get; set; }
        public string BOSCode2 { get; set; }
        public string BOSCode3 { get; set; }
        public bool ClassCodeCheck { get; set; }
        /// <summary>
        /// Both dates are nullable and are set independently of each other.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
