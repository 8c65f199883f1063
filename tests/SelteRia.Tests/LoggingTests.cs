/*
 * Writes change-log entries through Log (AddLog for one change, MultiLog for a file's list of
 * items) and reads them back through LogData's paged getters and counters and through LogSummary;
 * LogChangeSet's comparison is also tested. Every test in the class shares the fixture and its
 * database, so each test logs under a data type, file ID or record ID that no other test here
 * uses, which keeps Single and count assertions from seeing another test's rows.
 */
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.SortingAndFiltering;
using static SelteRia.Business.ImportExport;

namespace SelteRia.Tests;

public class LoggingSchool() : SeededSchool("logging");

/// <summary>The change log as the business layer writes it (Log) and the log pages read it (LogData).</summary>
public class LoggingTests : IClassFixture<LoggingSchool>
{
    private const int School = SeededSchool.SchoolID, User = SeededSchool.UserID;

    /// <summary>
    /// Signs in again before each test because the session's database, user and school are
    /// process-wide, and another fixture may have pointed them at its own database.
    /// </summary>
    public LoggingTests(LoggingSchool school) => school.SignIn();

    [Fact]
    public async Task AChangeIsLoggedAndReadBack()
    {
        await Log.AddLog(Log.Operation.Edit, Log.DataType.Campus, 5, "North", "N", "Name", "North", "North Campus", User);

        var entries = await LogData.GetLogData(School, Log.DataType.Campus, 0, 10, new ChangeLogSort(), new ChangeLogFilter(), User);

        var entry = Assert.Single(entries);
        Assert.Equal("seed.user", entry.Username);
        // The message is built from the type name, the item's name with its code in brackets, the
        // field, and the old and new values in quotes.
        Assert.Equal("Campus North (N) had its value for Name changed from \"North\" to \"North Campus\"", entry.Message);
        Assert.Equal(1, await LogData.CountLogData(School, [Log.DataType.Campus], new ChangeLogFilter(), User));
    }

    [Fact]
    public async Task AFilesLogIsCountedAndReadForThatFile()
    {
        // Two items logged under file type TDF and file ID 7 give two entries in that file's
        // summary.
        await Log.MultiLog(Log.Operation.Add, Log.DataType.TTRoom, FileType.TDF, 7, "ID", "Name", "Name", "Name", [new { ID = 1, Name = "A1" }, new { ID = 2, Name = "A2" }], User);

        Assert.Equal(2, await LogData.CountSystemLogSummaryData(School, FileType.TDF, 7, new ChangeLogFilter()));
        var entries = await LogData.GetSystemLogSummaryData(School, FileType.TDF, 7, 0, 10, new ChangeLogSort(), new ChangeLogFilter(), User);
        Assert.Equal(2, entries.Count());
        // File ID 8 has no entries, so the count depends on the file ID and not only on the file
        // type.
        Assert.Equal(0, await LogData.CountSystemLogSummaryData(School, FileType.TDF, 8, new ChangeLogFilter()));
    }

    [Fact]
    public async Task AMultiLogOfAnItemWithNoCodeIsWritten()
    {
        // Code is null on the only item, and the entry is still written, as the count of one
        // shows.
        await Log.MultiLog(Log.Operation.Add, Log.DataType.TTRoom, FileType.TDF, 9, "ID", "Name", "Code", "Name", [new { ID = 3, Name = "B1", Code = (string?)null }], User);

        Assert.Equal(1, await LogData.CountSystemLogSummaryData(School, FileType.TDF, 9, new ChangeLogFilter()));
    }

    private sealed class Stored { public int? Order { get; set; } = 3; }
    /// <summary>
    /// Stored holds an int? that starts at 3 and Given holds a long?, so the compared values differ
    /// in type.
    /// </summary>
    private sealed class Given { public long? Order { get; set; } }

    [Fact]
    public void AChangeBetweenPropertiesOfDifferentTypesIsComparedAfterConversion()
    {
        var stored = new Stored();
        var changes = new LogChangeSet();

        // A long 3 against the stored int 3 counts as no change: false is returned and nothing is
        // added.
        Assert.False(changes.LoggedChange(stored, new Given { Order = 3 }, "Order"));
        Assert.Empty(changes);
        // A null counts as a change: true is returned, null is copied onto the stored object and
        // one change is recorded.
        Assert.True(changes.LoggedChange(stored, new Given { Order = null }, "Order"));
        Assert.Null(stored.Order);
        Assert.Single(changes);
    }

    [Fact]
    public async Task TheLogIsFilteredByUserAndDay()
    {
        await Log.AddLog(Log.Operation.Add, Log.DataType.Area, 3, "Gym", "G", "Name", null, "Gym", User);
        var types = new[] { Log.DataType.Area };

        // Builds a filter on a single column; the column just added sits at index 0, which is
        // where the value is set.
        ChangeLogFilter Filter(ChangeLogColumns column, ColumnFilter.FilterTypes type, object value)
        {
            var filter = new ChangeLogFilter();
            filter.AddSortedColumn(column, type);
            filter.FilterColumns[0].FilterValue = value;
            return filter;
        }

        // BeginsWith "seed" matches the username seed.user, while Equals "seed" does not.
        Assert.Equal(1, await LogData.CountLogData(School, types, Filter(ChangeLogColumns.User, ColumnFilter.FilterTypes.BeginsWith, "seed"), User));
        Assert.Equal(0, await LogData.CountLogData(School, types, Filter(ChangeLogColumns.User, ColumnFilter.FilterTypes.Equals, "seed"), User));
        // The date is compared as today's UTC date in yyyy-MM-dd form: Equals finds the entry just
        // logged, and LessThan finds none.
        Assert.Single(await LogData.GetMultiLogData(School, types, 0, 10, new ChangeLogSort(), Filter(ChangeLogColumns.Date, ColumnFilter.FilterTypes.Equals, DateTime.UtcNow.ToString("yyyy-MM-dd")), User));
        Assert.Empty(await LogData.GetMultiLogData(School, types, 0, 10, new ChangeLogSort(), Filter(ChangeLogColumns.Date, ColumnFilter.FilterTypes.LessThan, DateTime.UtcNow.ToString("yyyy-MM-dd")), User));
    }

    [Fact]
    public async Task AnOptionsLineIsNotLoggedAsAnArea()
    {
        // A student options line is logged under a type of its own: the areas' log holds no line, and an area is named so.
        await Log.AddLog(Log.Operation.Add, Log.DataType.SOLine, 6, "Senior", "SN", "Name", null, "Senior", User);

        Assert.DoesNotContain(await LogData.GetLogData(School, Log.DataType.Area, 0, 10, new ChangeLogSort(), new ChangeLogFilter(), User), a => a.Message.Contains("Senior"));
        Assert.Equal("Area", Log.GetTypeName(Log.DataType.Area));
    }

    [Fact]
    public async Task ARecordsLoggedStatesAreCountedForThatRecord()
    {
        // AddLog returns the new entry's ID, which the link row below points at.
        long logId = await Log.AddLog(Log.Operation.Edit, Log.DataType.Room, 4, "Lab", "L1", "Name", "Lab", "Science Lab", User);
        using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            var now = DateTime.UtcNow;
            var state = new SystemLog_Room { Room_ID = 4, Room_SchoolID = School, Room_Code = "L1", Room_Name = "Lab", Room_Notes = "", Room_CreatedOn = now, Room_EditedOn = now };
            db.SystemLog_Rooms.Add(state);
            // Saved first so that the state row's ID is assigned before the link row uses it.
            await db.SaveChangesAsync();
            db.SystemLog_RoomLinks.Add(new SystemLog_RoomLink { SystemLogID = logId, RoomLogID = state.ID });
            await db.SaveChangesAsync();
        }

        Assert.Equal(1, await LogData.GetRoomLogEntryCount(4, User));
        Assert.Equal("L1", Assert.Single(await LogData.GetRoomLogEntries(4, 0, 10, User)).Code);
    }

    [Fact]
    public async Task TheSummaryHoldsTheLatestTeacherAndOrganiserChanges()
    {
        await Log.AddLog(Log.Operation.Edit, Log.DataType.Teacher, 9, "Smith", "SMI", "LastName", "Smith", "Smyth", User);
        await Log.AddLog(Log.Operation.Add, Log.DataType.Calendar, 2, "Term 1", "T1", "Name", null, "Term 1", User);

        var summary = LogSummary.GetLogSummary(School, User);

        // A teacher change reads as the field with its old and new values, and a calendar addition
        // goes under DOMessages, named by its code T1 rather than its name.
        Assert.Equal("Changed LastName Smith to Smyth", Assert.Single(summary.TeacherMessages).Message);
        Assert.Equal("Calendar T1 was added", Assert.Single(summary.DOMessages).Message);
    }
}
