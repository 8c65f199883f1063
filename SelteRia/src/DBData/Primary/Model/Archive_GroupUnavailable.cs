using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    /// <summary>
    /// A period in which a class group of an archived timetable cannot be placed; the key is set in TDSContext.
    /// </summary>
    public class Archive_GroupUnavailable
    {
        public int ClassGroupID { get; set; }
        public int PeriodID { get; set; }
        public string Reason { get; set; }

        public virtual Archive_ClassGroup ClassGroup { get; set; }
        public virtual Archive_Period Period { get; set; }
    }
}
