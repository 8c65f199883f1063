/*
 * Property-only type with the same members as DO_GetLessonDigestResult, minus DayCode. It groups
 * code, name, ID and order values for roll class, class, teacher, room, yard duty and meeting.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class DO_GetLessonDigestCycleResult
{
    /// <summary>
    /// CalendarID and Date are the only non-nullable members, so any other value may come back as
    /// null.
    /// </summary>
    public int CalendarID { get; set; }

    public DateTime Date { get; set; }

    public int? TimeframeOrderNo { get; set; }

    /// <summary>
    /// GroupRowID is a string here, while PTD_GetArchiveRowOrdersResult holds it as an int.
    /// </summary>
    public string GroupRowID { get; set; }

    public string FacultyCode { get; set; }

    public string FacultyGroupCode { get; set; }

    public int? RollClassID { get; set; }

    public string RollClassCode { get; set; }

    public string RollClassName { get; set; }

    public int? RollClassOrder { get; set; }

    public int? MRCGID { get; set; }

    public int? ClassID { get; set; }

    public string ClassCode { get; set; }

    public string ClassName { get; set; }

    public int? ClassOrder { get; set; }

    public int? TeacherID { get; set; }

    public string TeacherCode { get; set; }

    public int? RoomID { get; set; }

    public string RoomCode { get; set; }

    public string RoomName { get; set; }

    public int? RoomOrder { get; set; }

    public int? RoomSite { get; set; }

    public int? YardDutyID { get; set; }

    public string YardDutyCode { get; set; }

    public int? YardDutyAreaID { get; set; }

    public string YardDutyArea { get; set; }

    public int? YardDutyOrder { get; set; }

    public int? Students { get; set; }

    public int? MeetingID { get; set; }

    public string MeetingCode { get; set; }

    public string MeetingArea { get; set; }

    public int? MeetingOrder { get; set; }

    public int? CancellationID { get; set; }

    public int? AbsenceID { get; set; }

    public bool? AbsencesCounted { get; set; }

    /// <summary>
    /// Order and Load are nullable, so callers must handle a missing value before they sort on
    /// Order or sum Load.
    /// </summary>
    public int? Order { get; set; }

    public decimal? Load { get; set; }
}
