/*
 * Plain holder, not marked as a data contract, that groups a calendar ID, a date, a timeframe
 * order number and student and teacher codes with a sequence of StudentsForClassResult rows.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData;
using SelteRia.DBData.Primary;

namespace SelteRia.Model.StaffStudentAP
{
    public class StudentRoll
    {
        public int CalendarID { get; set; }

        public DateTime Date { get; set; }

        public int TimeframeOrderNumber { get; set; }

        public string ForStudentCode { get; set; }

        public string ForTeacherCode { get; set; }

        public IEnumerable<DBData.Primary.SPModels.StudentsForClassResult> Students { get; set; }
    }
}
