/*
 * Property-only type holding one Date with seven int counts, from TeacherAbsences to
 * StudentMovements. None of the counts is nullable.
 */
using System;

namespace SelteRia.DBData.Primary.SPModels;

public partial class OrganiserSummaryResult
{
    public DateTime Date { get; set; }

    public int TeacherAbsences { get; set; }

    public int LessonCancellations { get; set; }

    public int TeacherActivities { get; set; }

    public int StudentActivities { get; set; }

    public int TeacherReplacements { get; set; }

    public int RoomChanges { get; set; }

    public int StudentMovements { get; set; }
}
