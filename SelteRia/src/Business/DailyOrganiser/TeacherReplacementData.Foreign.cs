/*
 * Two routines that work on a day's teacher replacements. UpdateReplacementCode puts a replacement
 * teacher code on the replacement rows for one timeframe. It looks on the given calendar and on a
 * calendar that shares its DOFID and date. When the calendar is an original with nothing at that
 * timeframe, it passes the timeframe on to a sibling calendar. SetReplacementCounts rebuilds one
 * teacher's AM/PM counts and loads on the TeacherDetail rows. It also adds placeholder replacement
 * rows to that day's absences. Neither method calls SaveChangesAsync, so every entity edit stays
 * in the db context passed in until the caller saves it.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Daily;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.DailyOrganiser;

public partial class TeacherReplacementData
{
    /// <summary>
    /// Works in three stages. First it updates replacements on this calendar and its first
    /// same-DOFID sibling at the matching timeframe. Failing that, an original calendar hands the
    /// work to the sibling that holds the timeframe. Otherwise it falls back to this calendar's
    /// absences only.
    /// </summary>
    public static async Task UpdateReplacementCode(int calendarId, DateTime date, int timeframeOrderNo, string replacementCode, int requestorId, TDSContext? db)
    {
        // this is because to split a yard duty, we get the calendar to create one new calendar with a modified settings
        // then a second calendar exactly the same as the original but without the timeframe, so this assignment needs to work on both of them.
        var calendar2 = await db.DO_Calendars.Where(a => a.Id == calendarId)
            .FirstOrDefaultAsync();

        // Takes the first other calendar with the same DOFID and date; if there are several, only
        // the one the query returns first is used here.
        var related = await db.DO_Calendars.Where(a => a.DOFID == calendar2.DOFID && a.Id != calendarId && a.Date == date)
            .FirstOrDefaultAsync();

        // The order number is converted once per calendar because the conversion takes the
        // calendar as input, so tfi and tfii can differ.
        var tfi = TimeframeUtility.ToTimeframeIndexAbsolute(calendar2, timeframeOrderNo);
        var tfii = TimeframeUtility.ToTimeframeIndexAbsolute(related, timeframeOrderNo);

        // Still an IQueryable at this point; it matches absences on either calendar at either
        // converted index and is only run by Any below.
        var teacherAbsenceQry = db.DO_TeacherAbsences.Where(a => a.Date == date &&
                                                                 (a.Calendar.Id == calendarId ||
                                                                  a.Calendar.Id == related.Id)
                                                                 && (a.TimeframeIndexes == tfi || a.TimeframeIndexes == tfii));

        // Any sends a synchronous query to the database, although the method is otherwise async.
        if (teacherAbsenceQry.Any())
        {
            
            // The absence query is nested as a subquery, so a single SQL statement finds the
            // replacements whose absence matched and whose own timeframe is tfi or tfii.
            var teacherReplacementQry = db.DO_TeacherReplacements.Where(a =>
                teacherAbsenceQry.Any(t => t.Id == a.TeacherAbsenceID) &&
                (a.TimeframeIndexes == tfi || a.TimeframeIndexes == tfii));

            var teacherReplacements = await teacherReplacementQry.ToArrayAsync();

            foreach (var replacement in teacherReplacements)
            {
                if (replacement != null)
                {
                    // Every matching replacement gets the same code and a fresh DateAssigned,
                    // whether or not it already had a code.
                    replacement.ReplacementTeacherCode = replacementCode;
                    replacement.DateAssigned = DatesAndTimes.Now;
                }
            }

            

            // Ends here after updating both calendars' rows, without trying the original-calendar
            // or fallback paths.
            return;
        }
        else if (calendar2.IsOriginal)
        {

            // On an original calendar with no matching absences, the order number is looked up
            // across the other calendars with the same DOFID and date.
            var others = await db.DO_Calendars
                .Where(a => a.DOFID == calendar2.DOFID && a.Date == date && a.Id != calendar2.Id).ToArrayAsync();

            foreach (var other in others)
            {
                // Siblings are walked in the order the query returns them, each consuming its
                // TimeframesCount. For example, order 5 against counts 3 and 4 becomes 2 after the
                // first sibling, then falls within the second. That second sibling then gets the
                // recursive call with order 2.
                if (timeframeOrderNo <= other.TimeframesCount)
                {
                    // The recursive call repeats the whole lookup with the sibling as the starting
                    // calendar, and the return stops after the first sibling that holds the
                    // number.
                    await UpdateReplacementCode(other.Id, date, timeframeOrderNo, replacementCode, requestorId, db);
                    return;
                }
                else
                {
                    timeframeOrderNo -= other.TimeframesCount;
                }
            }

            // When no sibling holds the number, nothing is changed.
            return;
        }

        // Fallback for a calendar that is not original. Absences on this calendar at any timeframe
        // are taken, and replacements are narrowed to tfi alone.
        teacherAbsenceQry = db.DO_TeacherAbsences.Where(a => a.Date == date && (a.Calendar.Id == calendarId));
        if (teacherAbsenceQry.Any())
        {
            var teacherReplacementQry = db.DO_TeacherReplacements.Where(a =>
                teacherAbsenceQry.Any(t => t.Id == a.TeacherAbsenceID) &&
                (a.TimeframeIndexes == tfi));

            var teacherReplacements = await teacherReplacementQry.ToArrayAsync();

            foreach (var replacement in teacherReplacements)
            {
                if (replacement != null)
                {
                    replacement.ReplacementTeacherCode = replacementCode;
                    replacement.DateAssigned = DatesAndTimes.Now;
                }
            }
        }

        return;
    }

    /// <summary>
    /// Loads the calendar with its School for the cycle info. All the real work is skipped unless
    /// teacherCode is non-empty, because null?.Length &gt; 0 is false.
    /// </summary>
    public static async Task SetReplacementCounts(int calendarId, DateTime date, string? teacherCode, TDSContext db)
    {
        var calendar = await db.DO_Calendars.Include(a => a.School).FirstOrDefaultAsync(a => a.Id == calendarId);
        var cycleInfo = CalendarData.GetCycleInfo(calendar, date, calendar.School);

        if (teacherCode?.Length > 0)
        {
            // The teacher list is made sure to contain the requested code with every figure zero,
            // so the loops below still process a teacher who has nothing assigned that day.
            var teachers = (await GetTeacherDetails(calendarId, date)).ToList();
            if (teachers.FirstOrDefault(a => a.Code == teacherCode) == null)
            {
                // the teacher on this date does not have anything assigned, but needs to remain on the list

                teachers.Add(new Model.Daily.TeacherDetail()
                {
                    Code = teacherCode,
                    Absent = 0,
                    Alternative_Count = 0,
                    AM_Alternative_Count = 0,
                    AM_Alternative_Load = 0,
                    AM_Flexible_Count = 0,
                    AM_Flexible_Load = 0,
                    AM_Replacement_Count = 0,
                    AM_Replacement_Load = 0,
                    AM_Scheduled_Count = 0,
                    AM_Scheduled_Load = 0,
                    AM_Teacher_Count = 0,
                    AM_Teacher_Load = 0,
                    AM_Timetabled_Count = 0,
                    AM_Timetabled_Load = 0,
                    AM_Untimetabled_Count = 0,
                    AM_Untimetabled_Load = 0,
                    Code_Letters2 = 0,
                    MR_Absent_Count = 0,
                    MR_Alternative_Count = 0,
                    MR_Flexible_Count = 0,
                    MR_ReplaceBy_Count = 0,
                    MR_ReplaceBy_CountNotRequired = 0,
                    MR_Scheduled_Count = 0,
                    MR_Timetabled_Count = 0,
                    MR_Untimetabled_Count = 0,
                    Non_Timetabled = 0,
                    PM_Alternative_Count = 0,
                    PM_Alternative_Load = 0,
                    PM_Flexible_Count = 0,
                    PM_Flexible_Load = 0,
                    PM_Replacement_Count = 0,
                    PM_Replacement_Load = 0,
                    PM_Scheduled_Count = 0,
                    PM_Scheduled_Load = 0,
                    PM_Teacher_Count = 0,
                    PM_Teacher_Load = 0,
                    PM_Timetabled_Count = 0,
                    PM_Timetabled_Load = 0,
                    PM_Untimetabled_Count = 0,
                    PM_Untimetabled_Load = 0,
                    Replacement_Count = 0,
                    Scheduled = 0,
                    Spare = 0,
                    Untimetabled = 0,
                    Total = 0,
                    Timetabled = 0,
                    Uncounted = 0,
                    YD_AM_Count = 0,
                    YD_MR_Count = 0,
                    YD_PM_Count = 0,
                    YD_Total = 0

                });
            }

            // Fetches this teacher's uncounted rows with a positive Uncounted on every date; the
            // date filter is applied later, in the un-counts loop.
            var uncounts = await db.DO_TeacherUncounteds.Where(a => a.Calendar_TeacherID == teacherCode && a.Uncounted > 0.00M)
                .ToArrayAsync();

            // Takes every calendar on the date, not just those sharing this calendar's DOFID.
            var calendars = await db.DO_Calendars.Where(c => c.Date == date)
                .ToArrayAsync();

            int[] calendarIds = calendars.Select(a => a.Id).ToArray();

            // Absences on those calendars are kept unless their master teacher is flagged
            // AbsenceTeacher.
            var absences = await db.DO_TeacherAbsences.Where(t => t.Date == date && !t.MasterTeacher.AbsenceTeacher && calendarIds.Contains(t.Calendar.Id))
                .ToArrayAsync();

            // Keeps this teacher's still-assigned replacements on the date whose Count is not -1.
            // A row must also meet one of three conditions: it is not a duplicate; it is a
            // duplicate on another DOFID's calendar that day; or its calendar's assignment
            // strategy is All or All2FirstContacts.
            var replaceBys = await db.DO_TeacherReplacements.Where(t =>
                    t.TeacherAbsence.Calendar.Date == date && t.ReplacementTeacherCode == teacherCode && t.Count != -1 &&
                    (
                    (t.DuplicateTeacherReplacementID == null
                     ||
                     (
                        calendarIds.Contains(t.TeacherAbsence.CalendarID)
                        &&
                        t.TeacherAbsence.Calendar.DOFID != calendar.DOFID
                        )
                     )
                        ||
                    (
                        t.TeacherAbsence.Calendar.TeacherAssignmentsStrategy == Model.Interface.TeacherAssignmentsStrategy.All 
                        ||
                        t.TeacherAbsence.Calendar.TeacherAssignmentsStrategy == Model.Interface.TeacherAssignmentsStrategy.All2FirstContacts
                        )
                     )    
                    
                    && t.UnassignedOn == null)
                .ToArrayAsync();


            foreach (var teacher in teachers)
            {
                if (teacher.Code == teacherCode)
                {

                    // Additional classes for the teacher on any calendar of the date; their Count
                    // is added below to the AM or PM teacher count by the AM flag.
                    var calAdd = await db.DO_CalendarAdditionalClasses
                        .Where(p => calendarIds.Contains(p.CalendarID) && p.TeacherCode == teacher.Code)
                        .ToArrayAsync();

                    // The stored procedure's row for this teacher supplies the loading when it
                    // exists.
                    var detail = await db.DO_GetTeacherDetails(calendarId, date, false);
                    SelteRia.DBData.Primary.SPModels.DO_GetTeacherDetailResult detail2 = null;
                    if(detail != null)
                        detail2 = detail.Where(a => a.Code == teacherCode).FirstOrDefault();
                    
                    if (detail2 != null)
                    {
                        // Loading is Total1 floored at zero and used as both AM and PM teacher
                        // load, with half of it as each replacement load. For example, Total1 = 6
                        // gives teacher loads of 6 and replacement loads of 3, while Total1 = -2
                        // gives all zeros.
                        var loading = Math.Max(detail2.Total1.Value, 0);
                        teacher.AM_Teacher_Load = teacher.PM_Teacher_Load = loading;

                         teacher.AM_Replacement_Load = decimal.Divide(loading,2);
                        teacher.PM_Replacement_Load = teacher.AM_Replacement_Load;


                    }

                    // Replacement counts restart at zero and are rebuilt from replaceBys below;
                    // the alternative counts stay zero in this method apart from the clamping
                    // later.
                    teacher.AM_Replacement_Count = 0;
                    teacher.PM_Replacement_Count = 0;

                    teacher.AM_Alternative_Count = 0;
                    teacher.PM_Alternative_Count = 0;

                    foreach (var c in calAdd)
                    {
                        if (c.AM)
                        {
                            teacher.AM_Teacher_Count += c.Count;
                        }
                        else
                        {
                            teacher.PM_Teacher_Count += c.Count;
                        }
                    }

                }
            }

            // Yard duty and usage groups for the calendar and date, filtered per teacher inside
            // the loop.
            var dofYds = (await GetCalendarYardDutyGroupsForDisplay(calendarId, date)).ToArray();
            var dofUses = (await GetCalendarUsageGroupsForDisplay(calendarId, date)).ToArray();

            foreach (var teacher in teachers)
            {

                var useYds = dofYds.Where(a => a.TeacherCode == teacher.Code).ToArray();
                var useUses = dofUses.Where(a => a.TeacherCode == teacher.Code).ToArray();

                if (teacher.Code == teacherCode)
                {

                    // Per date, holds the group codes that make an absence be skipped.
                    Dictionary<DateTime, List<string?>> lastChecked = new Dictionary<DateTime, List<string?>>();
                    foreach (var item in absences)
                    {
                        if (!lastChecked.ContainsKey(item.Date))
                            lastChecked.Add(item.Date, new List<string?>());


                        // An absence is skipped when it has a GroupAssigned already listed for its
                        // date.
                        if (item.GroupAssigned?.Length > 0 && lastChecked[item.Date].Any(a => a == item.GroupAssigned))
                            continue;

                        // Loads the absence's still-assigned replacements; each one with a code
                        // gets its InitialLoad set from its timeframe flag.
                        var import = await db.DO_TeacherReplacements
                            .Where(a => a.TeacherAbsenceID == item.Id && a.UnassignedOn == null)
                            .ToArrayAsync();

                        foreach (var code in import)
                        {
                            if (code.ReplacementTeacherCode?.Length > 0)
                            {
                                code.InitialLoad = TimeframeIndexesNum.FromTFIFlag(code.TimeframeIndexes);
                            }
                        }


                        var itemsONAM = item.TimeframeIndexesNum.Any(a => (Timeframe.TF1_INDEX_ABSOLUTE | Timeframe.TF2_INDEX_ABSOLUTE) == 0);
                        var itemsReplacements =
                            import.Where(a => a.TimeframeIndexesNum.Any(b => (Timeframe.TF1_INDEX_ABSOLUTE | Timeframe.TF2_INDEX_ABSOLUTE) == 0) != itemsONAM);

                        // A composite absence spans TF1 to TF4. Otherwise the range starts at the
                        // absence's lowest index, and its end depends on itemsONAM and on whether
                        // itemsReplacements has any rows.
                        var scheduledMin = item.AllInComposite ? Timeframe.TF1_INDEX_ABSOLUTE : item.TimeframeIndexesNum.Min();
                        var scheduledMax = item.AllInComposite ? Timeframe.TF4_INDEX_ABSOLUTE : itemsONAM ? (itemsReplacements.Any() ? Timeframe.TF0_INDEX_ABSOLUTE : item.TimeframeIndexesNum.Max()) : Timeframe.TF4_INDEX_ABSOLUTE;

                        // True when ORing every selected replacement's TimeframeIndexes gives the
                        // same value as ORing the four TF index constants.
                        var isFrequent = (Timeframe.TF1_INDEX_ABSOLUTE | Timeframe.TF2_INDEX_ABSOLUTE | Timeframe.TF3_INDEX_ABSOLUTE | Timeframe.TF4_INDEX_ABSOLUTE) == itemsReplacements.Select(a => a.TimeframeIndexes).Aggregate(0L, (a, b) => a | b);

                        // Split points are the highest index of each replacement that passes the
                        // filter; with no replacements the only split point is scheduledMax.
                        var curSplit = itemsReplacements.Any() ? itemsReplacements.Where(t=>UsingNonCombinedTimeframesOnly(calendar, t) || (calendar.IsRDOF) || ((isFrequent && calendar.IsOriginal) && t.TimeframeIndexesNum.Max() == Timeframe.TF4_INDEX_ABSOLUTE))
                            .Select(t => t.TimeframeIndexesNum.Max()).ToArray() : new[] { scheduledMax };

                        // The start moves down to TF1 when the smallest split point is TF2 and the
                        // range is not empty.
                        int scheduledMin1 = itemsReplacements.Any() ? (curSplit.Min() == Timeframe.TF2_INDEX_ABSOLUTE && scheduledMax > scheduledMin ? Timeframe.TF1_INDEX_ABSOLUTE : scheduledMin) : scheduledMin;
                        int max = curSplit.Any() ? Math.Max(curSplit.Max(), scheduledMin) : scheduledMax;

                        // With a frequent pattern on an original calendar, an empty split list or
                        // one starting at TF4 is cleared, so the loop below adds a placeholder at
                        // every index.
                        if ((!curSplit.Any() || curSplit.First() == Timeframe.TF4_INDEX_ABSOLUTE) && isFrequent && calendar.IsOriginal)
                        {
                            curSplit = Array.Empty<int>();
                        }

                        // When the start moved to TF1, one placeholder covering TF1 (or TF1 and
                        // TF2 for a composite absence) is added, unless TF2 is a split point.
                        if (scheduledMin != scheduledMin1)
                        {
                            if (!curSplit.Contains(Timeframe.TF2_INDEX_ABSOLUTE))
                            { 
                                item.TeacherReplacements.Add(new DO_TeacherReplacement()
                                {
                                    Count = itemsONAM ? 1 : 0.50M,
                                    EditedOn = DatesAndTimes.Now,
                                    Editted = false,
                                    Id = 0,
                                    ReplacementTeacherCode = null,
                                    TimeframeIndexes = item.AllInComposite ? TimeframeIndexesNum.FromSingle(Timeframe.TF1_INDEX_ABSOLUTE, Timeframe.TF2_INDEX_ABSOLUTE) : Timeframe.TF1_INDEX_ABSOLUTE.ToTFIArrayAbsolute(),
                                    NotRequired = false,
                                    UnassignedOn = null,
                                    UnassignedBy = null
                                });
                            }
                        }

                        // Walks every integer index from the start up to max inclusive. Each index
                        // that is not a split point gets an unassigned placeholder row with Id 0,
                        // a null code and a Count of 1 or 0.50. The placeholder goes into the
                        // absence's TeacherReplacements collection.
                        while (scheduledMin1 <= max)
                        {

                            
                            if (!curSplit.Contains(scheduledMin1))
                            {
                                item.TeacherReplacements.Add(new DO_TeacherReplacement()
                                {
                                    Count = itemsONAM ? 1 : 0.50M,
                                    EditedOn = DatesAndTimes.Now,
                                    Editted = false,
                                    Id = 0,
                                    ReplacementTeacherCode = null,
                                    TimeframeIndexes = scheduledMin1.ToTFIArrayAbsolute(),
                                    NotRequired = false,
                                    UnassignedOn = null,
                                    UnassignedBy = null
                                });
                            }

                            scheduledMin1++;
                        }
                        }

                    List<DO_TeacherReplacement> reps = new List<DO_TeacherReplacement>();
                    // A replacement on TF3 alone adds its full Count to AM, and one on TF4 alone
                    // adds it to PM. Multi-index rows add 0.50 per TF3 or TF4 index. For example,
                    // {TF3, TF4} adds 0.50 to each and is kept in reps, while {TF2, TF3} adds 0.50
                    // to AM but is not kept.
                    foreach (DO_TeacherReplacement rep in replaceBys.Where(a => a.ReplacementTeacherCode == teacher.Code))
                    {
                        var tfis = PresenterTimeframeIndexes.OnAbsolutes(rep.TimeframeIndexes);
                        if (tfis.Length == 1 && tfis[0] == Timeframe.TF3_INDEX_ABSOLUTE)
                        {
                            teacher.AM_Replacement_Count += rep.Count;
                            reps.Add(rep);
                        }
                        else if (tfis.Length == 1 && tfis[0] == Timeframe.TF4_INDEX_ABSOLUTE)
                        {
                            reps.Add(rep);
                            teacher.PM_Replacement_Count += rep.Count;
                        }
                        else if (tfis.Length > 0)
                        {

                            short match = 0;
                            short others = 0;

                            foreach (short tfiAbsolute in tfis)
                            {

                                if (tfiAbsolute == Timeframe.TF3_INDEX_ABSOLUTE)
                                {
                                    teacher.AM_Replacement_Count += 0.50M;
                                    match++;
                                }
                                else if (tfiAbsolute == Timeframe.TF4_INDEX_ABSOLUTE)
                                {
                                    teacher.PM_Replacement_Count += 0.50M;
                                    match++;
                                }
                                else
                                {
                                    others++;
                                }
                            }

                            if (match > 0 && others == 0)
                            {
                                reps.Add(rep);
                            }
                        }
                    }

                    // Replacement counts are held between zero and the replacement loads set from
                    // the stored procedure.
                    teacher.AM_Replacement_Count = teacher.AM_Replacement_Count.Clamp(0, teacher.AM_Replacement_Load);
                    teacher.PM_Replacement_Count = teacher.PM_Replacement_Count.Clamp(0, teacher.PM_Replacement_Load);

                    // A yard duty on TF3 but not TF4 counts toward AM, unless reps has a
                    // half-count row covering TF4. A duty not on TF3 counts toward PM. A duty on
                    // both TF3 and TF4 is not counted in either half.
                    foreach (CalendarYardDutyGroup yds in useYds)
                    {
                            if (TimeframeIndexesNum.Any(yds.TimeframeIndexesNum, Timeframe.TF3_INDEX_ABSOLUTE) && TimeframeIndexesNum.Any(yds.TimeframeIndexesNum, Timeframe.TF4_INDEX_ABSOLUTE) == false)
                            {
                                if (reps.Any(rep => rep.Count == 0.5M && TimeframeIndexesNum.Any(rep.TimeframeIndexes, Timeframe.TF4_INDEX_ABSOLUTE))
                                == false)
                                {
                                    teacher.AM_Flexible_Count += yds.IsScheduled ? yds.Count : 0;
                                    teacher.AM_Scheduled_Count += yds.IsScheduled ? 0 : yds.Count;
                                    teacher.YD_AM_Count += yds.Count;

                                    teacher.AM_Flexible_Load += yds.IsScheduled ? yds.Count : 0;
                                }

                            
                        }
                            else if(yds.TimeframeIndexesNum.Any(a=> a == Timeframe.TF3_INDEX_ABSOLUTE) == false)
                        {
                            teacher.PM_Flexible_Count += yds.IsScheduled ? yds.Count : 0;
                            teacher.PM_Scheduled_Count += yds.IsScheduled ? 0 : yds.Count;
                            teacher.YD_PM_Count += yds.Count;

                            teacher.PM_Flexible_Load += yds.IsScheduled ? yds.Count : 0;
                        }
                        

                    }

                    // Every usage group adds its Count to YD_MR_Count.
                    foreach (CalendarUsageGroup uses in useUses)
                    {
                        teacher.YD_MR_Count += uses.Count;
                    }
                }



                // From here on, each teacher in the list is clamped and has its derived totals
                // recomputed, not only the requested one.
                teacher.AM_Teacher_Count = teacher.AM_Teacher_Count.Clamp(0, teacher.AM_Teacher_Load);
                teacher.PM_Teacher_Count = teacher.PM_Teacher_Count.Clamp(0, teacher.PM_Teacher_Load);

                teacher.AM_Replacement_Count = teacher.AM_Replacement_Count.Clamp(0, teacher.AM_Replacement_Load);
                teacher.PM_Replacement_Count = teacher.PM_Replacement_Count.Clamp(0, teacher.PM_Replacement_Load);

                teacher.AM_Alternative_Count = teacher.AM_Alternative_Count.Clamp(0, teacher.AM_Teacher_Load);
                teacher.PM_Alternative_Count = teacher.PM_Alternative_Count.Clamp(0, teacher.PM_Teacher_Load);

                teacher.AM_Flexible_Count = teacher.AM_Flexible_Count.Clamp(0, teacher.AM_Flexible_Load);
                teacher.PM_Flexible_Count = teacher.PM_Flexible_Count.Clamp(0, teacher.PM_Flexible_Load);

                teacher.Replacement_Count = teacher.AM_Replacement_Count + teacher.PM_Replacement_Count;

                teacher.AM_Timetabled_Count = teacher.AM_Timetabled_Count.Clamp(0, teacher.AM_Teacher_Load);
                teacher.PM_Timetabled_Count = teacher.PM_Timetabled_Count.Clamp(0, teacher.PM_Teacher_Load);

                // Untimetabled is load minus the larger of (teacher + absent − replacement) and
                // timetabled, minus scheduled and flexible. For example, load 6, teacher 2, absent
                // 0, replacement 1, timetabled 0, scheduled 1 and flexible 1 gives untimetabled 3.
                teacher.AM_Untimetabled_Count = teacher.AM_Teacher_Load - Math.Max(teacher.AM_Teacher_Count + (teacher.AM_Absent_Count - teacher.AM_Replacement_Count), teacher.AM_Timetabled_Count)
                    - teacher.AM_Scheduled_Count - teacher.AM_Flexible_Count;
                teacher.PM_Untimetabled_Count = teacher.PM_Teacher_Load - Math.Max(teacher.PM_Teacher_Count + (teacher.PM_Absent_Count - teacher.PM_Replacement_Count), teacher.PM_Timetabled_Count)
                        - teacher.PM_Scheduled_Count - teacher.PM_Flexible_Count;

                // Timetabled is rederived so that the four parts add up to the load. The example
                // above gives 6 − 3 − 1 − 1 = 1.
                teacher.AM_Timetabled_Count = teacher.AM_Teacher_Load - teacher.AM_Untimetabled_Count - teacher.AM_Scheduled_Count - teacher.AM_Flexible_Count;
                teacher.PM_Timetabled_Count = teacher.PM_Teacher_Load - teacher.PM_Untimetabled_Count - teacher.PM_Scheduled_Count - teacher.PM_Flexible_Count;

                teacher.Untimetabled = teacher.AM_Untimetabled_Count + teacher.PM_Untimetabled_Count;
                // Total is twice the cycle length in days, one AM and one PM unit per day.
                teacher.Total = 2 * cycleInfo.LengthDays;



                teacher.Absent = teacher.AM_Absent_Count + teacher.PM_Absent_Count;

                if (teacher.Code == teacherCode)
                {
                    teacher.AM_Scheduled_Load = cycleInfo.AMScheduledLoad;
                    teacher.PM_Scheduled_Load = cycleInfo.PMScheduledLoad;
                    teacher.Scheduled = teacher.AM_Scheduled_Count + teacher.PM_Scheduled_Count;

                    // Flexible time is the school's FlexibleEnd minus the cycle's type-4 end time,
                    // both parsed to decimal hours and floored at zero.
                    decimal flex = Math.Max(DecimalHours.Parse(calendar.School.FlexibleEnd)  - DecimalHours.Parse(cycleInfo.PortionPeriodTimeEndArriveType4), 0.00M);

                    teacher.AMU_Count = 0;
                    teacher.PMU_Count = 0;
                    teacher.FlexCount = flex;
                    
                    // These defaults come from the school's times and are narrowed by the
                    // un-counts below, so the .Value reads there have a value.
                    teacher.AMU_Before = DecimalHours.Parse(calendar.School.CheckinEnd);
                    teacher.PMUAfter = DecimalHours.Parse(calendar.School.AfternoonStart);
                    teacher.FlexBefore = DecimalHours.Parse(calendar.School.FlexibleEnd);





                    // un-counts
                    foreach (var uncount in uncounts.Where(a => a.Calendar_TeacherID == teacherCode && a.Date == date))
                    {
                        

                        var tfis = PresenterTimeframeIndexes.OnAbsolutes(uncount.TimeframeIndexes);
                        // Any index from TF1 to TF2 adds the Uncounted amount to PM untimetabled
                        // and PM absent, each capped at the PM teacher load.
                        if (tfis.Count(a => a >= Timeframe.TF1_INDEX_ABSOLUTE && a <= Timeframe.TF2_INDEX_ABSOLUTE) > 0)
                        {
                            teacher.PM_Untimetabled_Count = Math.Min(teacher.PM_Untimetabled_Count + uncount.Uncounted, teacher.PM_Teacher_Load);
                            teacher.PM_Absent_Count = Math.Min(teacher.PM_Absent_Count + uncount.Uncounted, teacher.PM_Teacher_Load);
                        }
                        if (tfis.Count(a => a == Timeframe.TF3_INDEX_ABSOLUTE) > 0)
                        {
                            // WasCollege on the timetable date picks which period end time is
                            // parsed. That time is added to AMU_Count and also raises AMU_Before
                            // to at least it.
                            var loading = teacher.WasCollege( uncount.TimetableDate) ? DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeEndArriveType4)
                                    : DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeEndArriveType1);
                            teacher.AMU_Count += loading;
                            teacher.AMU_Before = Math.Max(teacher.AMU_Before.Value, loading);
                        }

                        if (tfis.Count(a => a == Timeframe.TF4_INDEX_ABSOLUTE) > 0)
                        {
                            // Likewise for TF4, using a start time; it adds to PMU_Count and
                            // lowers PMUAfter to at most that time.
                            var loading = teacher.WasCollege(uncount.TimetableDate) ? DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeStartArriveType4)
                                    : DecimalHours.Parse(uncount.DayPatternPeriods.PortionPeriodTimeStartArriveType2);

                            teacher.PMU_Count += loading;
                            teacher.PMUAfter = Math.Min(teacher.PMUAfter.Value, loading);
                        }
                    }
                }
            }
        }
    }
}
