using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.IOMapping;

/// <summary>
/// Represents the TDS settings used for import/export mapping.
/// </summary>
public class TDSettings
{
    /// <summary>
    /// Gets or sets the number of consecutive periods allowed.
    /// </summary>
    public int ConsecutivePeriods { get; set; }

    /// <summary>
    /// Gets or sets the proposed teacher load.
    /// </summary>
    public double ProposedTeacherLoad { get; set; }

    /// <summary>
    /// Gets or sets whether the schedule is lopsided.
    /// </summary>
    public bool Lopsided { get; set; }

    /// <summary>
    /// Gets or sets the number of periods teachers are off.
    /// </summary>
    public int PeriodsTeachersOff { get; set; }

    /// <summary>
    /// Gets or sets the load minutes.
    /// </summary>
    public int LoadMinutes { get; set; }

    /// <summary>
    /// Gets or sets the default suffix length.
    /// </summary>
    public int DefaultSuffixLength { get; set; }

    /// <summary>
    /// Gets or sets whether moving between sites is allowed.
    /// </summary>
    public bool MoveBetweenSites { get; set; }

    /// <summary>
    /// Gets or sets whether maximum day spread is enforced.
    /// </summary>
    public bool MaxDaySpread { get; set; }

    /// <summary>
    /// Gets or sets whether successive 2 periods are allowed.
    /// </summary>
    public bool Successive2Periods { get; set; }

    /// <summary>
    /// Gets or sets whether successive 3 periods are allowed.
    /// </summary>
    public bool Successive3Periods { get; set; }

    /// <summary>
    /// Gets or sets the allocation value.
    /// </summary>
    public double Allocation { get; set; }

    /// <summary>
    /// Gets or sets the blocking value.
    /// </summary>
    public double Blocking { get; set; }

    /// <summary>
    /// Gets or sets the date modified value.
    /// </summary>
    public double DateModified { get; set; }

    /// <summary>
    /// Gets or sets the site number.
    /// </summary>
    public int SiteNo { get; set; }

    /// <summary>
    /// Gets or sets the student spare field 1.
    /// </summary>
    public string StudentSparefield1 { get; set; } = null!;

    /// <summary>
    /// Gets or sets the student spare field 2.
    /// </summary>
    public string StudentSparefield2 { get; set; } = null!;

    /// <summary>
    /// Gets or sets the student spare field 3.
    /// </summary>
    public string StudentSparefield3 { get; set; } = null!;

    /// <summary>
    /// Gets or sets the teacher spare field 1.
    /// </summary>
    public string TeacherSparefield1 { get; set; } = null!;

    /// <summary>
    /// Gets or sets the teacher spare field 2.
    /// </summary>
    public string TeacherSparefield2 { get; set; } = null!;

    /// <summary>
    /// Gets or sets the teacher spare field 3.
    /// </summary>
    public string TeacherSparefield3 { get; set; } = null!;

    /// <summary>
    /// Gets or sets the option spare field.
    /// </summary>
    public string OptionSpareField { get; set; } = null!;

    /// <summary>
    /// Gets or sets the daily organisation start date.
    /// </summary>
    public double DOStartDate { get; set; }

    /// <summary>
    /// Gets or sets the timetable notice.
    /// </summary>
    public string TimetableNotice { get; set; } = null!;

    /// <summary>
    /// Gets or sets the daily organisation last publish folder.
    /// </summary>
    public string DOLastPublishFolder { get; set; } = null!;

    /// <summary>
    /// Gets or sets the LISS start date.
    /// </summary>
    public DateTime? LISSStartDate { get; set; }

    /// <summary>
    /// Gets or sets the LISS end date.
    /// </summary>
    public DateTime? LISSEndDate { get; set; }
}
