namespace SelteRia.Tests;

public class SchemaTests
{
    [Fact]
    public void BothModelsCreateOnTheStandIn()
    {
        using var school = StandIn.CreateSchoolDatabase("schema");
        using var auth = StandIn.CreateAuthDatabase();
        Assert.True(school.Model.GetEntityTypes().Count() > 300);
    }
}
