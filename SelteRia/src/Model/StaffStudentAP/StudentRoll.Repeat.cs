/*
 * Plain holder that groups a calendar ID, a date, a timeframe order number and optional student
 * and teacher codes with a sequence of StudentsForClassResult rows. It has no behaviour and no
 * serialization attributes.
 */
using System.Collections.Generic;
using System;
using SelteRia.DBData.Primary.SPModels;

namespace SelteRia.Model.StaffStudentAP
{
    public class StudentRoll
    {
        public int CalendarID { get; set; }
        public DateTime Date { get; set; }
        public int TimeframeOrderNumber { get; set; }
        public string ForStudentCode { get; set; }
        public string ForTeacherCode { get; set; }
        public IEnumerable<StudentsForClassResult> Students { get; set; }
    }
}
