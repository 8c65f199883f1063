/*
 * Drives the desktop app's publishing jobs against the shared in-process server, whose xUnit
 * collection keeps these tests from running in parallel with the others in it. Each test signs in
 * and runs every client call through As, so the call is made under that session's auth context.
 */
using BrataZo.Services;
using SelteRia.Business;
using SelteRia.Model;
using ZenvaFen;
using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Services.Tests;

/// <summary>
/// The desktop app's publishing jobs (006 MainWindow: LoadSchool, GetTimetableGroup, PublishedTimetables,
/// PublishDailyOrganiser), each through 001's client methods as it calls them.
/// </summary>
[Collection("Server")]
public class PublishingTests
{
    /// <summary>
    /// Runs a client call inside CallContext.CallInAuthContext for the given session and passes
    /// back the call's result.
    /// </summary>
    private static Task<T> As<T>(Guid session, Func<Task<T>> call) => CallContext.CallInAuthContext(session, call);

    [Fact]
    public async Task PublishTimetable_ThenListIt()
    {
        var session = await Server.SignIn();
        var group = await As(session, () => BrataZo.Client.TimetablesGroups.ArchiveGroup_Add(new TDS_ArchiveGroup { CampusID = Server.CampusId, TermDatesID = Server.TermDatesId, Name = "Main_publish" }));
        // The date is 3 February of the current year with UTC kind. The assertion below compares
        // only the date part, so a time of day added when it is stored cannot fail the test.
        var startDate = DateTime.SpecifyKind(new DateTime(DateTime.UtcNow.Year, 2, 3), DateTimeKind.Utc);
        byte[] data = UtilityMethods.CompressByteStream("timetable.tdf9", SystemIO.GetBlankTDF9());

        // A new group has nothing published yet, so TD_Blocked answers false for the start date
        // before the publish.
        Assert.False(await As(session, () => BrataZo.Client.TimetablesPublished.TD_Blocked(group.ID, startDate)));
        int id = await As(session, () => BrataZo.Client.TimetablesPublished.TD_Publish(group.ID, data, "timetable.tdf9", FileVersion.V9, startDate, ""));
        // The list is asked for from 0 with a limit of 5000, which is plenty for the single
        // archive this group holds.
        var published = await As(session, () => BrataZo.Client.TimetablesPublished.TD_ListForGroup(group.ID, 0, 5000));

        var archive = Assert.Single(published);
        Assert.Equal(id, archive.ID);
        Assert.Equal(startDate.Date, archive.StartDate.Date);
    }

    [Fact]
    public async Task AddDailyOrganiserFile_UnderATakenName_IsRefused()
    {
        var session = await Server.SignIn();
        await As(session, () => BrataZo.Client.SystemIO.AddDOF(Server.DailyOrganiserFolderId, SystemIO.GetBlankDOF9(), "twice.dof9", FileVersion.V9));

        // The same name in the same folder a second time throws an ApiException, and the test
        // checks its Response text.
        var refused = await Assert.ThrowsAsync<ZenvaFen.Security.Errors.ApiException>(() => As(session, () => BrataZo.Client.SystemIO.AddDOF(Server.DailyOrganiserFolderId, SystemIO.GetBlankDOF9(), "twice.dof9", FileVersion.V9)));

        Assert.Contains("A file with the same name (twice.dof9) already exists", refused.Response);
    }
}
