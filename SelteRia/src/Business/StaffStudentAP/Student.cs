/*
 * Builds student rolls for a calendar and supplies display helpers for student exports. Both roll
 * methods follow the same order. The requestor's calendar access is checked first, then a
 * primary-connection context runs a stored procedure for one timeframe and day, and the rows are
 * copied into a StudentRoll before the context closes. The nested StudentDisplayOptions struct
 * carries view flags and a list of extra columns. Its two static helpers turn each AddInfo value
 * into a column header and into the matching value from an archived student record.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.StaffStudentAP;
using SelteRia.Model.TDArchive;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SelteRia.Business.StaffStudentAP
{
    public class Student
    {
        public static async Task<StudentRoll> GetRollForStudentClass(int calendarId, string studentCode, int requestorId, int tfOrderNum, DateTime date)
        {
            // The access check is awaited before the context is opened, so it runs ahead of any
            // query.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            var result = new StudentRoll();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Only the day part of date reaches the procedure, while result.Date below keeps
                // the full value passed in. For example, 10:30 on a given day queries midnight of
                // that day but is echoed back as 10:30.
                var data = await db.StoredProcedures.SU_StudentsForStudentClass(calendarId, studentCode, tfOrderNum, date.Date);
                result.CalendarID = calendarId;
                result.ForStudentCode = studentCode;
                result.Date = date;
                result.TimeframeOrderNumber = tfOrderNum;
                // ToArray runs inside the using block so the rows are read while the context is
                // still open.
                result.Students = data.ToArray();
            }

            return result;
        }

        public static async Task<StudentRoll> GetRollForTeacherClass(int calendarId, string teacherCode, int requestorId, int tfOrderNum, DateTime date)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, requestorId);

            var result = new StudentRoll();

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Same flow as GetRollForStudentClass, but this calls the teacher procedure and
                // sets ForTeacherCode instead of ForStudentCode.
                var data = await db.StoredProcedures.SA_StudentsForTeacherClass(calendarId, teacherCode, tfOrderNum, date.Date);
                result.CalendarID = calendarId;
                result.ForTeacherCode = teacherCode;
                result.Date = date;
                result.TimeframeOrderNumber = tfOrderNum;
                result.Students = data.ToArray();
            }

            return result;
        }

        public struct StudentDisplayOptions
        {
            public bool TableView;
            public bool ReverseName;
            public bool SwapNameCode;
            public AddInfo[] AddInfoValue;
            public ExportOptions Options;

            /// <summary>
            /// StringEnumConverter makes JSON carry these values as their names, such as
            /// "HomeGroup", rather than as numbers, so renaming a member changes the serialized
            /// form.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public enum AddInfo
            {
                BosCode,
                Gender,
                RollClass,
                YearLevel,
                House,
                HomeGroup,
                WebChoices,
                Ssf1,
                Ssf2,
                Ssf3
            }

            public static string HeaderforAddI(AddInfo i)
            {
                // The map is rebuilt on every call, and indexing it throws KeyNotFoundException
                // for any value outside the ten listed members, such as an integer cast to
                // AddInfo.
                Dictionary<AddInfo, string> AddInfoHeaders = new Dictionary<AddInfo, string>()
                {
                        { AddInfo.BosCode, "BOS Code" },
                        { AddInfo.Gender, "Gender" },
                        { AddInfo.RollClass, "Roll Class" },
                        { AddInfo.YearLevel, "Year Level" },
                        { AddInfo.House, "House" },
                        { AddInfo.HomeGroup, "Home Group" },
                        { AddInfo.WebChoices, "Web Choices" },
                        { AddInfo.Ssf1, "Student Spare Field 1" },
                        { AddInfo.Ssf2, "Student Spare Field 2" },
                        { AddInfo.Ssf3, "Student Spare Field 3" }
                };

                return AddInfoHeaders[i];
            }

            /// <summary>
            /// Each member maps to one string property of the archived student, and WebChoices
            /// reads WCSet. An unlisted value falls to the default branch and throws, as
            /// HeaderforAddI does.
            /// </summary>
            public static string ValforAddI(AddInfo infoKey, TDS_StudentsArchive student)
            {
                switch (infoKey)
                {
                    case AddInfo.BosCode: return student.BOSCode;
                    case AddInfo.Gender: return student.Gender;
                    case AddInfo.RollClass: return student.RollClass;
                    case AddInfo.YearLevel: return student.YearLevel;
                    case AddInfo.House: return student.House;
                    case AddInfo.HomeGroup: return student.HomeGroup;
                    case AddInfo.WebChoices: return student.WCSet;
                    case AddInfo.Ssf1: return student.Sparefield1;
                    case AddInfo.Ssf2: return student.Sparefield2;
                    case AddInfo.Ssf3: return student.Sparefield3;
                    default: throw new KeyNotFoundException("No corresponding student property found");
                }
            }
        }
    }
}
