using JalmeTo;

// AngularJsReports fills one static script engine: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalmeTo.Tests;

public class NgClassTests
{
    [Fact]
    public void NgClass_AppliesTheOperatorTheTemplateWrites()
    {
        // As WaitListedSubjectsReport marks every section after the first.
        var template = "<div><p ng-repeat=\"s in model.rows\" ng-class=\"{'rest':$index!=0,'first':$index==0}\">{{s.Name}}</p></div>";
        var scope = new { model = new { rows = new List<object> { new { Name = "Ava" }, new { Name = "Ben" } } } };

        var html = AngularJsReports.ParseReportTemplate(template, scope);

        Assert.Matches("<p[^>]* class=\"first\">Ava</p>", html);
        Assert.Matches("<p[^>]* class=\"rest\">Ben</p>", html);
    }
}
