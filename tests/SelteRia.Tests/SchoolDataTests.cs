/*
 * Calls CampusData, TermDateData and ReportShareData as the server does, as the seeded user of one
 * shared SchoolDataSchool. Each term-date test adds its own campus, then deletes every campus in
 * finally, so the next test starts with none. Report shares are written straight to the database
 * by AddShare and removed through ReportShareData.Delete.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Security.Errors;

namespace SelteRia.Tests;

public class SchoolDataSchool() : SeededSchool("schooldata");

/// <summary>Term dates and report shares as the server calls them, on one seeded school.</summary>
public class SchoolDataTests : IClassFixture<SchoolDataSchool>
{
    private const int School = SeededSchool.SchoolID, User = SeededSchool.UserID;
    /// <summary>
    /// Read from the clock so term dates fall in the current year; Year + 1 and Year + 2 give other
    /// years for the same campus.
    /// </summary>
    private static readonly int Year = DateTime.UtcNow.Year;

    public SchoolDataTests(SchoolDataSchool school) => school.SignIn();

    /// <summary>
    /// One definition for a campus and year, holding a single range named Term 1.
    /// </summary>
    private static TermDates Term(int year, int campusId) => new()
    {
        Year = year, CampusID = campusId,
        Ranges = { new TermDateRange { Name = "Term 1", StartDate = new DateTime(year, 2, 1), EndDate = new DateTime(year, 4, 5) } }
    };

    private static async Task<Campus> AddCampus(string name)
    {
        var campus = new Campus { Name = name, Address = new Address { Line1 = "1 Main St", City = "Geelong", Postcode = "3220" } };
        // AddCampus takes and returns a list; the single returned campus carries its new ID.
        return (await CampusData.AddCampus([campus], School, User)).Single();
    }

    private static async Task RemoveCampuses()
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        // Deletes every campus in the database, not only the one the test added.
        await CampusData.DeleteCampus(await db.Campuses.Select(a => a.ID).ToArrayAsync(), School, User);
    }

    [Fact]
    public async Task ASecondTermDefinitionForACampusYearIsRefused()
    {
        var campus = await AddCampus("West");
        try
        {
            await TermDateData.AddTermDates([Term(Year, campus.ID)], School, User);
            // The same campus and year a second time is refused with InvalidInputException. The
            // next year is accepted, giving two definitions.
            await Assert.ThrowsAsync<InvalidInputException>(() => TermDateData.AddTermDates([Term(Year, campus.ID)], School, User));
            await TermDateData.AddTermDates([Term(Year + 1, campus.ID)], School, User);
            Assert.Equal(2, await TermDateData.CountTermDates(School, User));
        }
        finally
        {
            await RemoveCampuses();
        }
    }

    /// <summary>
    /// Runs from the 1st to the 20th of the given month, so ranges in different months never
    /// overlap.
    /// </summary>
    private static TermDateRange Range(string name, int month) => new() { Name = name, StartDate = new DateTime(Year, month, 1), EndDate = new DateTime(Year, month, 20) };

    [Fact]
    public async Task AnUpdateKeepsEveryNewRangeAndRefusesTwoTermsForOneYear()
    {
        var campus = await AddCampus("North");
        try
        {
            // terms[0] is the current year and terms[1] the next, in the order they were given.
            var terms = (await TermDateData.AddTermDates([Term(Year, campus.ID), Term(Year + 1, campus.ID)], School, User)).ToArray();
            terms[0].Ranges.Add(Range("Term 2", 5));
            terms[0].Ranges.Add(Range("Term 3", 8));
            // Both new ranges must be stored beside the existing Term 1; the check reads names
            // straight from the table.
            await TermDateData.UpdateTermDates([terms[0]], School, User);
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
                Assert.Equal(["Term 1", "Term 2", "Term 3"], await db.TermDateRanges.Where(a => a.ParentTermDates.ID == terms[0].ID).Select(a => a.Name).OrderBy(a => a).ToArrayAsync());

            // Moving both definitions to the same year makes one update carry two terms for one
            // campus-year, which is refused.
            terms[0].Year = terms[1].Year = Year + 2;
            await Assert.ThrowsAsync<InvalidInputException>(() => TermDateData.UpdateTermDates(terms, School, User));
        }
        finally
        {
            await RemoveCampuses();
        }
    }

    [Fact]
    public async Task ACampusUpdateKeepsEveryNewRange()
    {
        var added = await AddCampus("East");
        try
        {
            await TermDateData.AddTermDates([Term(Year, added.ID)], School, User);
            var campus = await CampusData.GetCampus(added.ID, User);
            // Ranges are added through the campus that GetCampus returned, so UpdateCampus must
            // store them as UpdateTermDates does.
            campus.Terms.Single().Ranges.Add(Range("Term 2", 5));
            campus.Terms.Single().Ranges.Add(Range("Term 3", 8));
            await CampusData.UpdateCampus([campus], School, User);
            Assert.Equal(3, (await CampusData.GetCampus(added.ID, User)).Terms.Single().Ranges.Count);
        }
        finally
        {
            await RemoveCampuses();
        }
    }

    /// <summary>
    /// ExpireAfter 7 with a creation date eight days back gives a share that the test below treats
    /// as expired.
    /// </summary>
    private static async Task<ReportShare> AddShare(int expireAfter, DateTime createdOn, params int[] userIds)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        // Add stores the report in Azure blob storage after saving; the record is written here as Add writes it.
        var share = new ReportShare { ID = Guid.NewGuid(), SchoolID = School, CreatedByID = User, CreatedOnDate = createdOn, Name = "Roll report", Title = "Roll report", Mime = "application/pdf", ExpireAfter = expireAfter, CanPrint = true };
        // With no user IDs, as in the test below, the share is given to no users.
        share.Users = await db.Users.Where(a => userIds.AsEnumerable().Contains(a.UserID)).ToListAsync();
        db.ReportShares.Add(share);
        await db.SaveChangesAsync();
        return share;
    }

    [Fact]
    public async Task AnExpiredShareIsNeitherListedNorGiven()
    {
        var share = await AddShare(7, DateTime.UtcNow.AddDays(-8));
        try
        {
            Assert.Empty(await ReportShareData.List(School, User));
            // Get refuses the expired share with UnauthorizedAccessException, while Expired still
            // returns it.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => ReportShareData.Get(share.ID, School, User));
            Assert.Equal(share.ID, (await ReportShareData.Expired()).Single().ID);
        }
        finally
        {
            // Deleted in finally, so the share never shows up in another test's list.
            await ReportShareData.Delete(share.ID, User);
        }
    }
}
