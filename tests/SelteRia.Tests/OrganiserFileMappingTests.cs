/*
 * Checks three organiser-file mappings: RoomReplacement.Map pairing duplicate room replacements
 * with the right day's availability, Daily_TeacherArchive.Map skipping archive rows whose teacher
 * is not listed, and Daily_Date.Map carrying a room edit's date through.
 */
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.Tests;

public class OrganiserFileMappingTests
{
    [Fact]
    public void OrganiserFileRoomReplacements_WithADuplicateOnEachDay_KeepEachDuplicateUnderItsOwnDaysReplacement()
    {
        DateTime first = new(2026, 2, 3), second = new(2026, 2, 4);
        var availabilities = new[] { first, second }.Select(d => new DO_RoomAvailability { Date = d, TimeframeOrderNo = 1, RoomCode = "R1" }).ToArray();
        RoomReplacement Row(string timetabled) => new() { TimetabledRoomCode = timetabled, ReplacementRoomCode = "R2", TimeframeOrderNo = 1, ClassGroupRowID = "7A A (1)" };
        // Each day holds two rows at timeframe 1 for the same class group, timetabled in R1 and R2
        // and both replaced by R2, with the date stored as an OLE Automation value.
        var dates = new[] { first, second }.Select(d => new Daily_Date { Date = d.ToOADate(), RoomReplacements = [Row("R1"), Row("R2")] });

        var duplicates = RoomReplacement.Map(dates, availabilities, 1, 1).Where(r => r.DuplicateRoomReplacement != null).ToArray();

        // The duplicates, in day order, point at the first day's availability and then the second
        // day's, so neither takes the other day's availability.
        Assert.Equal(new[] { first, second }, duplicates.Select(r => r.DuplicateRoomReplacement.RoomAvailability.Date));
        Assert.All(duplicates, r => Assert.Same(r.DuplicateRoomReplacement.RoomAvailability, r.RoomAvailability));
    }

    [Fact]
    public void TeacherArchives_WithARowWhoseTeacherIsNotInTheList_MapTheOtherRows()
    {
        var rows = new[] { new Archive_Teacher { TeacherID = 1 }, new Archive_Teacher { TeacherID = 2 } };

        // Teacher 1 is not in the list, so its row is dropped and teacher 2's row maps with code
        // T2.
        var mapped = Daily_TeacherArchive.Map(rows, new[] { new SelteRia.Model.TDS_Teacher { TeacherID = 2, Code = "T2" } });

        Assert.Equal("T2", Assert.Single(mapped).Code);
    }

    [Fact]
    public void DailyDate_WithARoomEdit_KeepsTheEditsDate()
    {
        DateTime day = new(2026, 2, 3);
        var data = new TDS_DailyDate
        {
            Date = day, DayCode = "Tue", LessionCancellations = [], YardDutyCancellations = [], LoadAdjustments = [], AttendanceChanges = [],
            EmergencyTeacherAvailables = [], EmergencyTeacherYardDutyAvailable = [], RoomAvailabilities = [], TeacherAbsences = [],
            PeriodReplacements = [], YardDutyReplacements = [], RoomReplacements = [], RoomEdits = [new RoomEdit { Date = day, TimeframeOrderNo = 1 }]
        };

        // Every other list is empty, so only the room edit is mapped.
        var mapped = Daily_Date.Map(data, [], [], [], [], [], [], [], [], [], [], [], [], [], [], SelteRia.Model.TDS_SystemFileDetails.FileVersion.V10);

        Assert.Equal(day, Assert.Single(mapped.RoomEdits).Date);
    }
}
