/*
 * Builds the yard duty roster for each timeframe by linking archived teacher yard duties to their
 * area, session, teacher, timeframe, period and day. Where an absence replacement covers the same
 * timeframe order and area code, the replacement teacher is put in place of the rostered one.
 * GetYardDutyData keeps no state and only reads the collections its caller passes in. Inner joins
 * drop any duty whose area, session, teacher, timeframe, period or day has no match.
 */
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// teacherList is matched twice: once by ArchiveTeacherID to find the rostered teacher, and
        /// once by Code to find a replacement teacher. ToArray runs the whole query once, so
        /// callers get a fixed result.
        /// </summary>
        private static IEnumerable<YardDutyData> GetYardDutyData(
            IEnumerable<TimeframeArchive> timeframes,
            BaseArchiveData baseData,
            BaseTeacherArchiveData baseTcData,
            BaseTeacherDOData teacherData,
            IEnumerable<TeacherDetail> teacherList)
        {
            // A session linked to several timeframes gives one row per timeframe. For example, a
            // duty whose session appears in timeframes with Order 1 and Order 2 yields two rows.
            // The GroupJoin key is an anonymous type compared by value, so both sides need
            // identical property names and types. SelectMany with DefaultIfEmpty makes it a left
            // join, so f is null when no replacement exists. If two replacements match the same
            // order and area code, that duty appears twice. Teacher takes f's teacher when
            // present, otherwise the rostered teacher.
            var yardDutyData = baseTcData.TeacherYardDuties
                            .Join(baseData.YardDutyAreas,
                                  a => a.YardDutyAreaID,
                                  b => b.ID,
                                  (a, b) => new { TeacherYardDuty = a, YardDutyArea = b })
                            .Join(baseData.YardDutySessions,
                                  a => a.TeacherYardDuty.YardDutySessionID,
                                  c => c.ID,
                                  (a, c) => new { a.TeacherYardDuty, a.YardDutyArea, YardDutySession = c })
                            .Join(teacherList,
                                  a => a.TeacherYardDuty.TeacherID,
                                  d => d.ArchiveTeacherID,
                                  (a, d) => new { a.TeacherYardDuty, a.YardDutyArea, a.YardDutySession, Replacement = d })
                            .Join(timeframes,
                                  a => a.YardDutySession.ID,
                                  e => e.YardDutySessionId,
                                  (a, e) => new { a.TeacherYardDuty, a.YardDutyArea, a.YardDutySession, a.Replacement, Timeframe = e })
                            .GroupJoin(teacherData.TeacherAbsences
                                            .Join(teacherData.TeacherReplacements,
                                                  a => a.ID,
                                                  b => b.TeacherAbsenceID,
                                                  (a, b) =>
                                                     new { TeacherAbsence = a, TeacherReplacement = b })
                                            .Join(teacherList,
                                                  a => a.TeacherReplacement.ReplacementTeacherCode,
                                                  c => c.Code,
                                                  (a, c) => new
                                                  {
                                                      TimeframeOrderNo = a.TeacherAbsence.TimeframeOrderNo,
                                                      YardDutyAreaCode = a.TeacherReplacement.YardDutyAreaCode,
                                                      Teacher = c
                                                  }),
                                  a => new { TimeframeOrderNo = a.Timeframe.Order, YardDutyAreaCode = a.YardDutyArea.Code },
                                  f => new { f.TimeframeOrderNo, YardDutyAreaCode = f.YardDutyAreaCode }, (a, f2) => new { a.TeacherYardDuty, a.YardDutyArea, a.YardDutySession, a.Replacement, a.Timeframe, f2 })
                            .SelectMany(a => a.f2.DefaultIfEmpty(),
                                  (a, f) => new { a.TeacherYardDuty, a.YardDutyArea, a.YardDutySession, a.Replacement, a.Timeframe, f })
                            .Join(baseData.Periods,
                                  a => a.YardDutySession.PeriodID,
                                  g => g.ID,
                                  (a, g) => new { a.TeacherYardDuty, a.YardDutyArea, a.YardDutySession, a.Replacement, a.Timeframe, a.f, Period = g })
                            .Join(baseData.Days,
                                  a => a.Period.DayID,
                                  h => h.ID,
                                  (a, h) => new YardDutyData
                                  {
                                      Teacher = a.f?.Teacher ?? a.Replacement,
                                      TimeframeOrderNo = a.Timeframe.Order,
                                      YardDutySessionId = a.YardDutySession.ID,
                                      YardDutySessionName = a.YardDutySession.Name,
                                      YardDutySessionCode = a.YardDutySession.Code,
                                      YardDutySessionNo = a.YardDutySession.Order,
                                      PeriodNo = a.Period.Order,
                                      PeriodName = a.Period.Name,
                                      Precedes = a.YardDutySession.Precedes,
                                      DayNo = h.Order,
                                      AreaCode = a.YardDutyArea.Code,
                                      AreaName = a.YardDutyArea.Name,
                                      AreaNo = a.YardDutyArea.Order
                                  })
                            .ToArray();
            // When any joined source lacks matches, the result is an empty array rather than null.
            return yardDutyData;
        }
    }
}
