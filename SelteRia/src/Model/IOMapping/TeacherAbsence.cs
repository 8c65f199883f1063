using static SelteRia.Model.TDS_SystemFileDetails;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Model.IOMapping;
/// <summary>
/// Represents a teacher absence record.
/// </summary>
public class TeacherAbsence
{
    /// <summary>
    /// Gets or sets the teacher absence identifier. This is a Guid.
    /// </summary>
    public Guid TeacherAbsenceID { get; set; }
    /// <summary>
    /// Gets or sets the date.
    /// </summary>
    public DateTime Date { get; set; }
    /// <summary>
    /// Gets or sets the teacher code.
    /// </summary>
    public string TeacherCode { get; set; } = null!;
    /// <summary>
    /// Gets or sets the timeframe order number.
    /// </summary>
    public int TimeframeOrderNo { get; set; }
    /// <summary>
    /// Gets or sets the day number.
    /// </summary>
    public int? DayNo { get; set; }
    /// <summary>
    /// Gets or sets the period code.
    /// </summary>
    public string? PeriodCode { get; set; }
    /// <summary>
    /// Gets or sets the period number.
    /// </summary>
    public int? PeriodNo { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether it precedes.
    /// </summary>
    public bool Precedes { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether it is a yard duty.
    /// </summary>
    public int IsYardDuty { get; set; }
    /// <summary>
    /// Gets or sets the session number.
    /// </summary>
    public int SessionNo { get; set; }
    /// <summary>
    /// Gets or sets the teacher absence reason identifier. This is a Guid.
    /// </summary>
    public Guid TeacherAbsenceReasonID { get; set; }
    /// <summary>
    /// Gets or sets the teacher absence reason code.
    /// </summary>
    public string TeacherAbsenceReasonCode { get; set; } = null!;
    /// <summary>
    /// Gets or sets the load. This is a percentage.
    /// </summary>
    public int Load { get; set; }
    /// <summary>
    /// Gets or sets the counted. This is a percentage.
    /// </summary>
    public int Counted { get; set; }
    /// <summary>
    /// Gets or sets the archive timetable reference.
    /// </summary>
    public string ArchiveTimetableReference { get; set; } = null!;
    /// <summary>
    /// Gets or sets the archive error type.
    /// </summary>
    public int ArchiveErrorType { get; set; }

    /// <summary>
    /// Maps a single DO_TeacherAbsence to TeacherAbsence.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="data">The DO_TeacherAbsence data.</param>
    /// <param name="dayLookup">The day lookup data.IEnumerable of TDS_DaysArchive.</param>
    /// <param name="timeframeLookup">The timeframe lookup data. IEnumerable of TimeframeArchive.</param>
    /// <param name="periodLookup">The period lookup data. IEnumerable of TDS_PeriodsArchive.</param>
    /// <param name="yardDutyLookup">The yard duty lookup data. IEnumerable of TDS_YardDutySessionsArchive.</param>
    /// <param name="absenceReasonLookup">The absence reason lookup. Dictionary of Guid to DO_TeacherAbsenceReason.</param>
    /// <param name="version">The file version.FileVersion enum.</param>
    /// <returns>A TeacherAbsence object.</returns>
    public static TeacherAbsence Map(DateTime date, DO_TeacherAbsence data,
        IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,
        Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonLookup, FileVersion version)
    {

        // Finds the yard-duty session whose timeframe has the same order number as the absence. If
        // no timeframe with that order has a yard-duty session, session stays null and the absence
        // is treated as a class period.
        var session = timeframeLookup.Join(yardDutyLookup, a => a.YardDutySessionId, b => b.ID, (a, b) => new { a, b })
            .Where(a => a.a.Order == data.TimeframeOrderNo)
            .Select(a => a.b).FirstOrDefault();
        // Left-joins periods to timeframes so that periods without a timeframe are still
        // considered. A period matches either through its own timeframe order or because it is the
        // period the yard-duty session belongs to. When neither applies, the comparison is with ID
        // 0.
        var period = periodLookup
            .GroupJoin(timeframeLookup, a => a.ID, b => b.PeriodId, (a, b2) => new { a, b2 })
            .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { a, b })
            .Where(a => a.b?.Order == data.TimeframeOrderNo || (a.a.a.ID == (session?.PeriodID ?? 0)))
            .Select(a => a.a.a).FirstOrDefault();
        // The day comes only from the resolved period. With no period the lookup uses ID 0, and
        // DayNo further down falls back to 1.
        var day = dayLookup.Where(a => a.ID == (period?.DayID ?? 0)).FirstOrDefault();

        // DayNo is the 1-based position of the day in dayLookup as given, not the day's ID.
        // PeriodNo is the 1-based position after sorting by DayOrder and then Order, so on a
        // second day it keeps counting from the first day's periods. With no period, PeriodNo is 0
        // and PeriodCode falls back to the session's code, then to an empty string. IsYardDuty is
        // -1 when there is no session, 1 for a session that precedes, and 0 otherwise. Counted and
        // Load are scaled to whole percentages and truncated, so 0.755 becomes 75. An unknown
        // reason yields Guid.Empty and a null code.
        var mapped = new TeacherAbsence()
        {
            TeacherAbsenceID = Guid.NewGuid(),
            Date = date,
            TeacherCode = data.TeacherCode,
            DayNo = day != null ? dayLookup.ToList().IndexOf(day) + 1 : 1,
            PeriodCode = period?.Code ?? session?.PeriodCode ?? "",
            PeriodNo = period != null ? periodLookup.OrderBy(a => a.DayOrder).ThenBy(a => a.Order).ToList().IndexOf(period) + 1 : 0,
            IsYardDuty = session == null ? -1 : (session?.Precedes ?? false ? 1 : 0),
            SessionNo = session?.SessionNo ?? 0,
            Precedes = session?.Precedes ?? true,
            TimeframeOrderNo = data.TimeframeOrderNo,
            TeacherAbsenceReasonID = absenceReasonLookup.Where(a => a.Value.Id == data.TeacherAbsenceReasonID).Select(a => a.Key).FirstOrDefault(),
            TeacherAbsenceReasonCode = absenceReasonLookup.Where(a => a.Value.Id == data.TeacherAbsenceReasonID).Select(a => a.Value.Code).FirstOrDefault(),
            Counted = (int)(data.Counted * 100),
            Load = (int)(data.Load * 100),
            ArchiveTimetableReference = "",
            ArchiveErrorType = 0,
            };
        // TeacherAbsenceID is a new Guid on every call, so mapping the same record twice gives two
        // different identifiers.
        return mapped;
    }

    /// <summary>
    /// Maps a list of DO_TeacherAbsence to a list of TeacherAbsence.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="data">The list of DO_TeacherAbsence data.</param>
    /// <param name="dayLookup">The day lookup data.IEnumerable of TDS_DaysArchive.</param>
    /// <param name="timeframeLookup">The timeframe lookup data. IEnumerable of TimeframeArchive.</param>
    /// <param name="periodLookup">The period lookup data. IEnumerable of TDS_PeriodsArchive.</param>
    /// <param name="yardDutyLookup">The yard duty lookup data. IEnumerable of TDS_YardDutySessionsArchive.</param>
    /// <param name="absenceReasonLookup">The absence reason lookup. Dictionary of Guid to DO_TeacherAbsenceReason.</param>
    /// <param name="version">The file version.FileVersion enum.</param>
    /// <returns>A list of TeacherAbsence objects.</returns>
    public static IEnumerable<TeacherAbsence> Map(DateTime date, IEnumerable<DO_TeacherAbsence> data,
    IEnumerable<TDS_DaysArchive> dayLookup, IEnumerable<TimeframeArchive> timeframeLookup,
        IEnumerable<TDS_PeriodsArchive> periodLookup, IEnumerable<TDS_YardDutySessionsArchive> yardDutyLookup,        
        Dictionary<Guid, DO_TeacherAbsenceReason> absenceReasonLookup, FileVersion version)
    {
        // Keeps the input order and produces one result per input record. An empty input gives an
        // empty list.
        var mapped = new List<TeacherAbsence>();
        foreach (var item in data)
        {
            mapped.Add(Map(date, item, dayLookup, timeframeLookup
                , periodLookup, yardDutyLookup, absenceReasonLookup, version));
        }            
        return mapped;
    }
}

/// <summary>
/// Represents a reason for teacher absence.
/// </summary>
public class TeacherAbsenceReason
{
    /// <summary>
    /// Gets or sets the identifier of the teacher absence reason.
    /// </summary>
    public Guid TeacherAbsenceReasonID { get; set; }
    /// <summary>
    /// Gets or sets the code of the teacher absence reason.
    /// </summary>
    public string Code { get; set; } = null!;
    /// <summary>
    /// Gets or sets the name of the teacher absence reason.
    /// </summary>
    public string Name { get; set; } = null!;
    /// <summary>
    /// Gets or sets a value indicating whether the teacher absence reason is counted.
    /// </summary>
    public bool Counted { get; set; }
    /// <summary>
    /// Gets or sets the order of the teacher absence reason.
    /// </summary>
    public int? Order { get; set; }

    /// <summary>
    /// Maps the data of a teacher absence reason to a TeacherAbsenceReason object.
    /// </summary>
    /// <param name="data">The data of the teacher absence reason.</param>
    /// <param name="key">The key of the teacher absence reason.</param>
    /// <returns>A TeacherAbsenceReason object.</returns>
    public static TeacherAbsenceReason Map(DO_TeacherAbsenceReason data, Guid key)
    {
        // The identifier is the dictionary key, not data.Id, so this depends on the key passed in.
        return new TeacherAbsenceReason
        {
            TeacherAbsenceReasonID = key,
            Code = data.Code,
            Name = data.Name,
            Counted = data.Counted,
            Order = data.Order,
            };
    }

    /// <summary>
    /// Maps a dictionary of teacher absence reasons to a collection of TeacherAbsenceReason objects.
    /// </summary>
    /// <param name="data">The dictionary of teacher absence reasons.</param>
    /// <returns>A collection of TeacherAbsenceReason objects.</returns>
    public static IEnumerable<TeacherAbsenceReason> Map(Dictionary<Guid, DO_TeacherAbsenceReason> data)
    {
        // Follows the dictionary's enumeration order, and Order is copied as stored.
        var mapped = new List<TeacherAbsenceReason>();
        foreach (var item in data)
        {
            mapped.Add(Map(item.Value, item.Key));
        }
        return mapped;
    }

    /// <summary>
    /// Maps a TeacherAbsenceReason object to a DO_TeacherAbsenceReason object.
    /// </summary>
    /// <param name="data">The TeacherAbsenceReason object.</param>
    /// <param name="schoolId">The school id.</param>
    /// <param name="userId">The user id.</param>
    /// <param name="calendarId">The calendar id.</param>
    /// <returns>A DO_TeacherAbsenceReason object.</returns>
    public static DO_TeacherAbsenceReason Map(TeacherAbsenceReason data, int schoolId, int userId, int calendarId)
    {
        // Created and edited stamps are both set to the current time and to the same user. A null
        // Order is stored as 0.
        return new DO_TeacherAbsenceReason
        {
            SchoolID = schoolId,
            Code = data.Code,
            Name = data.Name,
            Counted = data.Counted,
            Order = data.Order ?? 0,
            CalendarID = calendarId,
            CreatedBy = userId,
            CreatedOn = ZenvaFen.DatesAndTimes.Now,
            EditedBy = userId,
            EditedOn = ZenvaFen.DatesAndTimes.Now
                };
    }

    /// <summary>
    /// Maps a collection of TeacherAbsenceReason objects to a collection of DO_TeacherAbsenceReason objects.
    /// </summary>
    /// <param name="data">The collection of TeacherAbsenceReason objects.</param>
    /// <param name="schoolId">The school id.</param>
    /// <param name="userId">The user id.</param>
    /// <param name="calendarId">The calendar id.</param>
    /// <returns>A collection of DO_TeacherAbsenceReason objects.</returns>
    public static IEnumerable<DO_TeacherAbsenceReason> Map(IEnumerable<TeacherAbsenceReason> data, int schoolId, int userId, int calendarId)
    {
        // Order is renumbered 1, 2, 3 in the sequence given, overwriting any imported Order. This
        // mutates the caller's objects as well as the output.
        int x = 1;
        var mapped = new List<DO_TeacherAbsenceReason>();
        foreach (var item in data)
        {
            item.Order = x++;
            mapped.Add(Map(item, schoolId, userId, calendarId));
        }
        return mapped;
    }
}
