/*
 * Builds display data for a teacher change: the ordered details of the students linked to an
 * activity, the load text for one timeframe (taken from yard duty sessions or from periods), and a
 * label chosen by a setting value. The three static helpers share no state and can be called in
 * any order.
 */
using AutoMapper;
using Azure;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Asn1.Cms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using SelteRia;
using static System.Collections.Specialized.BitVector32;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherChangesData
    {
        /// <summary>
        /// Keeps only archived students whose Code matches a linked StudentCode, sorted by the
        /// archive Order field, and copies each one into a non-composite detail record.
        /// </summary>
        private static IEnumerable<TeacherChangeStudentDetails> GetStudentList(IEnumerable<TDS_StudentsArchive> allStudents, IEnumerable<CalendarActivityStudent> linkStudents)
        {
            // A null link list is treated as empty, so the result is then an empty list rather
            // than an exception.
            IEnumerable<CalendarActivityStudent> students = linkStudents ?? new CalendarActivityStudent[0];
            return allStudents
                .Where(p => students.Select(a => a.StudentCode).Contains(p.Code))
                .OrderBy(p => p.Order)
                .Select(p => new TeacherChangeStudentDetails
                {
                    ID = p.ID,
                    Code = p.Code,
                    FirstName = p.FirstName,
                    MiddleName = p.MiddleName,
                    FamilyName = p.FamilyName,
                    PreferredName = p.PreferredName,
                    IsComposite = false,
                    BOSCode = p.BOSCode,
                    Gender = p.Gender,
                    RollClass =  p.RollClass,
                    YearLevel = p.YearLevel,
                    House = p.House,
                    HomeGroup = p.HomeGroup,
                    WCSet = p.WCSet,
                    Sparefield1 = p.Sparefield1,
                    Sparefield2 = p.Sparefield2,
                    Sparefield3 = p.Sparefield3
                })
                .Distinct()
                .ToList();
        }
        /// <summary>
        /// For yard duty, the load comes from the session joined through the teacher's yard duties.
        /// Otherwise it comes from the period itself. Either way the first period whose Order
        /// equals timeframeNo is used.
        /// </summary>
        private static string GetLoad(bool isYardDuty, int timeframeNo, IEnumerable<TDS_YardDutySessionsArchive> yardSessions, IEnumerable<TDS_YardDutiesArchive> teacherYardDuties, IEnumerable<TimeframeArchive> periods)
        {
            var data = string.Empty;

            if(isYardDuty)
            {
                data = periods
                .Join(teacherYardDuties, p => p.YardDutySessionId, ty => ty.YardDutySessionID, (p, ty) => new { p, ty })
                .Join(yardSessions, a => a.ty.YardDutySessionID, ys => ys.ID, (a, ys) => new { a, ys })
                .Where(a => a.a.p.Order == timeframeNo)
                .Select(a => a.ys.Load)
                .FirstOrDefault().ToString();
            }
            else
            {
                // If no period has that Order, FirstOrDefault yields null here.
                data = periods.Where(x => x.Order == timeframeNo).Select(x => Convert.ToString(x.Load)).FirstOrDefault();
            }
            // A null data value is formatted as an empty string.
            return string.Format("{0:0.00}", data);
        }
        /// <summary>
        /// A settingValue of "1" gives the code and "2" gives the name. Anything else, including
        /// null, gives both, e.g. name "Smith" and code "ABC" give "Smith / ABC".
        /// </summary>
        private static string GetDisplayValue(string settingValue, string code, string name)
        {
            switch (settingValue)
            {
                case "1":
                    return code;
                case "2":
                    return name;
                default:
                    return name + " / " + code;
            }
        }
    }
}
