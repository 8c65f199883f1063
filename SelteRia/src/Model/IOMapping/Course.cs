/*
 * Holds one course as a flat record. It keeps the Guids that tie it to a class group, teacher,
 * class, room and faculty, and copies the related codes and names as plain strings. It also holds
 * period counts, sharing flags, load, row and site numbers. Nothing here keeps the codes in step
 * with the IDs.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Course
    {
        public Guid CourseID { get; set; }
        public Guid ClassGroupID { get; set; }
        public Guid TeacherID { get; set; }
        public Guid ClassID { get; set; }
        /// <summary>
        /// RoomID and FacultyID are the only nullable IDs, so a course may have no room or faculty,
        /// while the other four IDs are always present.
        /// </summary>
        public Guid? RoomID { get; set; }
        public Guid? FacultyID { get; set; }

        public string RollClassCode { get; set; }
        public string RollClassBlock { get; set; }
        public string RoomCode { get; set; }
        public string TeacherCode { get; set; }
        public string FacultyCode { get; set; }
        public string FacultyName { get; set; }
        public string ClassCode { get; set; }
        public int Periods { get; set; }
        public int Doubles { get; set; }
        public int Triples { get; set; }
        public int Quadruples { get; set; }
        public int ColourCode { get; set; }
        public bool TeacherShare { get; set; }
        public bool RoomShare { get; set; }
        public int Load { get; set; }
        public int Row { get; set; }
        public int SiteNo { get; set; }
    }
}
