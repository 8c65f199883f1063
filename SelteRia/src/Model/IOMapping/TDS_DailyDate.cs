/*
 * Groups what is held for one date: the date, its day code and order number, and collections of
 * cancellations, adjustments, availabilities, absences and replacements, with no behaviour of its
 * own.
 */
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.IOMapping;

public class TDS_DailyDate
{
    public DateTime Date { get; set; }
    public string DayCode { get; set; } = null!;
    public int DayOrderNo { get; set; }
    public IEnumerable<DO_LessonCancellation>? LessionCancellations { get; set; }
    public IEnumerable<DO_YardDutyCancellation>? YardDutyCancellations { get; set; }
    public IEnumerable<DO_LoadAdjustment>? LoadAdjustments { get; set; }
    public IEnumerable<DO_StudentAttendanceChange>? AttendanceChanges { get; set; }
    /// <summary>
    /// The next property holds the same element type, so which list an entry goes in is decided by
    /// the code that fills them.
    /// </summary>
    public IEnumerable<DO_EmergencyTeacherAvailability>? EmergencyTeacherAvailables { get; set; }
    public IEnumerable<DO_EmergencyTeacherAvailability>? EmergencyTeacherYardDutyAvailable { get; set; }
    public IEnumerable<DO_RoomAvailability>? RoomAvailabilities { get; set; }
    public IEnumerable<DO_TeacherAbsence>? TeacherAbsences { get; set; }
    /// <summary>
    /// These four are declared non-nullable yet start as null, so they must be assigned before
    /// being enumerated.
    /// </summary>
    public IEnumerable<PeriodReplacementLookup> PeriodReplacements { get; set; } = null!;
    public IEnumerable<PeriodReplacementLookup> YardDutyReplacements { get; set; } = null!;
    public IEnumerable<RoomReplacement> RoomReplacements { get; set; } = null!;
    public IEnumerable<RoomEdit> RoomEdits { get; set; } = null!;
}
