using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// Links a teacher to a faculty in an archived timetable; the key is set in TDSContext.
    /// </summary>
    public class Archive_FacultyTeacher
    {
        public int FacultyID { get; set; }
        public int TeacherID { get; set; }

        public virtual Archive_Faculty Faculty { get; set; }
        public virtual Archive_Teacher Teacher { get; set; }
    }
}
