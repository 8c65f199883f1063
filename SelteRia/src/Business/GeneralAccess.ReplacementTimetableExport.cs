/*
 * Builds CSV text listing replacement teacher allocations for one timetable archive. Timetable
 * blocks are first flattened into class, room and roll class codes per period and group row. Each
 * replacement of an absent teacher by an emergency teacher is then matched to those blocks and
 * written as one row under a fixed header. Both queries are deferred, so they only run when the
 * loop enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelteRia.Model.TDArchive;
using TeacherAbsence = SelteRia.Model.Daily.TeacherAbsence;
using TeacherReplacement = SelteRia.Model.Daily.TeacherReplacement;
using EmergencyTeacher = SelteRia.Model.Daily.EmergencyTeacher;

namespace SelteRia.Business {
    public partial class GeneralAccess {

        /// <summary>
        /// The header line is returned even when nothing matches, and every line ends with a bare
        /// newline.
        /// </summary>
        private static string GetNETRTimeT(int calenderID, DateTime date, int archiveId, int requestorId) {
            StringBuilder csvBuilder = new StringBuilder();

            // A missing room or roll class gives an empty code. Courses and class groups are inner
            // joins, so a class with no course drops its blocks. A class with two courses yields
            // each block twice.
            var resultsBlocks = from timetable in BaseData.Timetables
                                join classes in BaseData.Classes on timetable.ClassID equals classes.ID
                                join rooms in BaseData.Rooms on timetable.RoomID equals rooms.ID into rg
                                from rooms in rg.DefaultIfEmpty()
                                join courses in BaseData.Courses on classes.ID equals courses.ClassID
                                join classgroups in BaseData.ClassGroups on courses.ClassGroupID equals classgroups.ID
                                join rollclasses in BaseData.RollClasses on classgroups.RollClassID equals rollclasses.ID into rc
                                from rollclasses in rc.DefaultIfEmpty()
                                select new
                                {
                                    timetable.PeriodID,
                                    ClassCode = classes.Code,
                                    RoomCode = rooms != null ? rooms.Code : string.Empty,
                                    timetable.GroupRowID,
                                    RollClassCode = rollclasses != null ? rollclasses.RollClassesData.Code : string.Empty
                                };

            //Get the replacement allocations
            var results = from p in Timeframes
                          join q in TeacherData.TeacherAbsences on p.Order equals q.TimeframeOrderNo
                          join r in TeacherData.TeacherReplacements on q.ID equals r.TeacherAbsenceID
                          join t in EmergencyTeacherData.EmergencyTeachers on r.ReplacementTeacherCode equals t.Code
                          join ti in resultsBlocks on new { r.GroupRowID, PeriodID = p.PeriodId.GetValueOrDefault() } equals new { ti.GroupRowID, ti.PeriodID } into ti1
                          from ti in ti1.DefaultIfEmpty()
                          where p.TDArchiveID == archiveId && ti != null
                          select new
                          {
                              // Only replacements whose group row and period match a block reach
                              // here, one row per match. A timeframe with no period is compared as
                              // period 0.
                              TeacherCode = t.Code,
                              DayCode = p.Day.Code,
                              PeriodNo = p.Period.Code,
                              ti.ClassCode,
                              ti.RoomCode,
                              ti.RollClassCode
                          };

            // These columns are not in the select's field order, so each data line below must
            // follow this header order.
            csvBuilder.Append("\"Teacher Code\",\"Room Code\",\"Day\",\"Period No\",\"Roll Class Code\",\"Class Code\"");
            csvBuilder.Append("\n");
            foreach (var r in results)
                                {
                csvBuilder.Append(AddDoubleQuote(r.TeacherCode) + "," + AddDoubleQuote(r.RoomCode) + "," + AddDoubleQuote(r.DayCode) + "," + AddDoubleQuote(r.PeriodNo) + "," + AddDoubleQuote(r.RollClassCode) + "," + AddDoubleQuote(r.ClassCode));
                             csvBuilder.Append("\n");
                            }

            return csvBuilder.ToString();
        }

    }
}
