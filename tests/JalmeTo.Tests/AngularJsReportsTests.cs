/*
 * Checks AngularJsReports.ParseReportTemplate, which renders an AngularJS-style template against a
 * plain .NET object. Bindings come out HTML-escaped. ng-repeat copies its element once per list
 * item. ng-if keeps only the branch whose condition holds.
 */
using JalmeTo;

namespace JalmeTo.Tests;

public class AngularJsReportsTests
{
    [Fact]
    public void ParseReportTemplate_FillsBindingsRepeatsAndConditions()
    {
        var template = "<div><h1>{{model.title}}</h1>" +
                       "<p ng-repeat=\"s in model.students\">{{s.Name}}:{{s.Score}}</p>" +
                       "<span ng-if=\"model.showNote\">note</span><em ng-if=\"!model.showNote\">none</em></div>";
        var scope = new
        {
            model = new
            {
                title = "Year 10 <Options>",
                students = new List<object> { new { Name = "Ava", Score = 3 }, new { Name = "Ben", Score = 5 } },
                showNote = false
            }
        };

        var html = AngularJsReports.ParseReportTemplate(template, scope);

        Assert.Contains("<h1>Year 10 &lt;Options&gt;</h1>", html);
        // The ng-repeat attribute stays on each copy, so it is stripped before comparing. The two
        // list items then give two paragraphs in list order.
        Assert.Contains("<p>Ava:3</p><p>Ben:5</p>", html.Replace(" ng-repeat=\"s in model.students\"", ""));
        Assert.DoesNotContain("note</span>", html);
        Assert.Contains("none</em>", html);
        Assert.DoesNotContain("{{", html);
    }

    [Fact]
    public void ParseReportTemplate_RootListPropertyReadsAsArray()
    {
        var scope = new { students = new List<object> { new { Name = "Ava" }, new { Name = "Ben" } }, codes = new List<string> { "A", "B" } };

        // Using .length and [1] on List properties shows that lists, of objects and of strings
        // alike, read as arrays on the script side.
        var html = AngularJsReports.ParseReportTemplate("<p>{{students.length}}:{{students[1].Name}}:{{codes[1]}}</p>", scope);

        Assert.Equal("<p>2:Ben:B</p>", html);
    }
}
