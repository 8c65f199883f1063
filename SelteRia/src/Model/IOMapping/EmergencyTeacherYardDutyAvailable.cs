/*
 * Turns emergency-teacher availability records into flat yard-duty availability rows by resolving
 * each one against archived timetable lookups. The single-record Map first finds the yard-duty
 * session by timeframe order. It then finds the period, either by that same order or as the
 * session's period, and the day from that period. It turns day and period into one-based
 * positions. The collection overload runs it on each record with the same lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping;

using Teacher = SelteRia.DBData.Primary.Model.Teacher;

public class EmergencyTeacherYardDutyAvailable
{
    public Guid EmergencyTeacherAvailabilityID { get; set; }
    public DateTime Date { get; set; }
    public Guid EmergencyTeacherID { get; set; }
    public string TeacherCode { get; set; }
    public string YardDutySessionCode { get; set; }
    public int DayNo { get; set; }
    public bool? Precedes { get; set; }
    public int? SessionNo { get; set; }
    public int PeriodNo { get; set; }
    public string ArchiveTimetableReference { get; set; }
    public bool Available { get; set; }
    public int ArchiveErrorType { get; set; }
    public int? TimeframeOrderNo { get; set; }

    public static EmergencyTeacherYardDutyAvailable Map(
        DateTime date,
        DO_EmergencyTeacherAvailability data,
        IEnumerable<TDS_DaysArchive> dayLookup,
        IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup,
        IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,
        IEnumerable<DO_EmergencyTeacher> emergencyTeacherLookup,
        IEnumerable<Teacher> teacherLookup)
    {
        // Joins timeframes to yard-duty sessions and keeps the first session whose timeframe Order
        // equals the record's TimeframeOrderNo. If none matches, session is null, which later
        // leaves YardDutySessionCode empty, SessionNo 0 and Precedes false.
        var session = timeframeLookup.Join(yardDutyLookup, a => a.YardDutySessionId, b => b.ID, (a, b) => new { a, b })
        .Where(a => a.a.Order == data.TimeframeOrderNo)
        .Select(a => a.b).FirstOrDefault();

        // A period qualifies either through a timeframe with the same order or as the period the
        // found session belongs to. The first qualifying pair in join order wins, and the day
        // lookup depends on this result.
        var period = timeframeLookup.Join(periodLookup, a => a.PeriodId, b => b.ID, (a, b) => new { a, b })
        .Where(a => a.a.Order == data.TimeframeOrderNo || (session != null && a.b.ID == session.PeriodID))
        .Select(a => a.b).FirstOrDefault();

        // With no period the search looks for day ID 0.
        var day = dayLookup.Where(a => a.ID == (period?.DayID ?? 0)).FirstOrDefault();

        // DayNo is the day's one-based position in dayLookup as enumerated, so the third day gives
        // 3, or 1 when no day was found. PeriodNo is the period's one-based position after sorting
        // all periods by DayOrder then Order, or 0 without a period. Each row gets a fresh random
        // ID.
        return new EmergencyTeacherYardDutyAvailable
        {
            EmergencyTeacherAvailabilityID = Guid.NewGuid(),
            Date = date,
            EmergencyTeacherID = emergencyTeacherLookup.Where(a => a.Id == data.EmergencyTeacherID)
                                    .Select(a => a.EmergencyTeacherKey)
                                    .FirstOrDefault() ?? Guid.Empty,
            TeacherCode = emergencyTeacherLookup.Where(a => a.Id == data.EmergencyTeacherID)
                                    .Join(teacherLookup, a => a.TeacherID, b => b.TeacherID, (a, b) => new { a, b })
                                    .Select(a => a.b.Code)
                                    .FirstOrDefault() ?? "",
            YardDutySessionCode = session != null ? session.Code : "",
            DayNo = day != null ? dayLookup.ToList().IndexOf(day) + 1 : 1,
            Precedes = session?.Precedes ?? false,
            SessionNo = session != null ? session.SessionNo : 0,
            PeriodNo = period != null ? periodLookup
                .OrderBy(a => a.DayOrder)
                .ThenBy(a => a.Order).ToList()
                .IndexOf(period) + 1 : 0,
            Available = data.IsAvailable,
            ArchiveTimetableReference = "",
            ArchiveErrorType = 0,
            TimeframeOrderNo = data.TimeframeOrderNo
        };
    }

    /// <summary>
    /// Returns one row per input record, in input order; empty input yields an empty list.
    /// </summary>
    public static IEnumerable<EmergencyTeacherYardDutyAvailable> Map(
        DateTime date,
        IEnumerable<DO_EmergencyTeacherAvailability> data,
        IEnumerable<TDS_DaysArchive> dayLookup,
        IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup,
        IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,
        IEnumerable<DO_EmergencyTeacher> emergencyTeacherLookup,
        IEnumerable<Teacher> teacherLookup)
    {
        var result = new List<EmergencyTeacherYardDutyAvailable>();

        foreach (var a in data)
        {
            result.Add(Map(date, a, dayLookup, timeframeLookup, periodLookup, yardDutyLookup, emergencyTeacherLookup, teacherLookup));
        }

        return result;
    }
}
