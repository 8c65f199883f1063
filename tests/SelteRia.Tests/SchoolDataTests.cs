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
    private static readonly int Year = DateTime.UtcNow.Year;

    public SchoolDataTests(SchoolDataSchool school) => school.SignIn();

    private static TermDates Term(int year, int campusId) => new()
    {
        Year = year, CampusID = campusId,
        Ranges = { new TermDateRange { Name = "Term 1", StartDate = new DateTime(year, 2, 1), EndDate = new DateTime(year, 4, 5) } }
    };

    private static async Task<Campus> AddCampus(string name)
    {
        var campus = new Campus { Name = name, Address = new Address { Line1 = "1 Main St", City = "Geelong", Postcode = "3220" } };
        return (await CampusData.AddCampus([campus], School, User)).Single();
    }

    private static async Task RemoveCampuses()
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        await CampusData.DeleteCampus(await db.Campuses.Select(a => a.ID).ToArrayAsync(), School, User);
    }

    [Fact]
    public async Task ASecondTermDefinitionForACampusYearIsRefused()
    {
        var campus = await AddCampus("West");
        try
        {
            await TermDateData.AddTermDates([Term(Year, campus.ID)], School, User);
            await Assert.ThrowsAsync<InvalidInputException>(() => TermDateData.AddTermDates([Term(Year, campus.ID)], School, User));
            await TermDateData.AddTermDates([Term(Year + 1, campus.ID)], School, User);
            Assert.Equal(2, await TermDateData.CountTermDates(School, User));
        }
        finally
        {
            await RemoveCampuses();
        }
    }

    private static async Task<ReportShare> AddShare(int expireAfter, DateTime createdOn, params int[] userIds)
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        // Add stores the report in Azure blob storage after saving; the record is written here as Add writes it.
        var share = new ReportShare { ID = Guid.NewGuid(), SchoolID = School, CreatedByID = User, CreatedOnDate = createdOn, Name = "Roll report", Title = "Roll report", Mime = "application/pdf", ExpireAfter = expireAfter, CanPrint = true };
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
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => ReportShareData.Get(share.ID, School, User));
            Assert.Equal(share.ID, (await ReportShareData.Expired()).Single().ID);
        }
        finally
        {
            await ReportShareData.Delete(share.ID, User);
        }
    }
}
