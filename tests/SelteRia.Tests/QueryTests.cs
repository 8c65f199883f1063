/*
 * Runs the task list's paging, sorting and filtering through TasksData against QuerySchool's three
 * tasks with known action counts and next runs. It then checks Configuration.Filter parsing and
 * DynamicQuery conditions on the same data. Filter and Sort each build single-column criteria.
 * Names returns the first page's names, so one assertion checks both which tasks come back and
 * their order. The tests only read the shared fixture database, so they do not disturb one
 * another.
 */
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DynamicQuery;
using SelteRia.SortingAndFiltering;

namespace SelteRia.Tests;

/// <summary>The seeded school with three scheduled tasks: "Publish timetable" (two publish actions, next run tomorrow),
/// "Publish organiser" (one, next run in a week) and "Clean up" (none, no run pending).</summary>
public class QuerySchool : SeededSchool
{
    public QuerySchool() : base("query")
    {
        using var db = new TDSContext(Database, noRetry: true);
        var now = DateTime.UtcNow;
        Tasks_Task Task(string name, int actions, DateTime? next)
        {
            var task = new Tasks_Task { SchoolID = SchoolID, Name = name, Description = name, CreatedBy = UserID, EditedBy = UserID, CreatedOn = now, EditedOn = now };
            for (int i = 0; i < actions; i++)
                task.Tasks_PublishActions.Add(new Tasks_PublishAction { Type = 0, FileID = i + 1, CreatedBy = UserID, EditedBy = UserID, CreatedOn = now, EditedOn = now });
            // Yesterday's completed execution lies before now, so only the pending runs of the
            // first two tasks pass the later-than-now NextExecution filter below.
            task.Tasks_Executions.Add(new Tasks_Execution { Date = now.AddDays(-1), Complete = true, CreatedBy = UserID, EditedBy = UserID, CreatedOn = now, EditedOn = now });
            if (next != null)
                task.Tasks_Executions.Add(new Tasks_Execution { Date = next.Value, CreatedBy = UserID, EditedBy = UserID, CreatedOn = now, EditedOn = now });
            return task;
        }
        // Added in this order on a fresh database, the tasks get IDs 1, 2 and 3, which
        // ConditionsAreJoinedAndTranslated relies on.
        db.Tasks_Tasks.AddRange(Task("Publish timetable", 2, now.AddDays(1)), Task("Publish organiser", 1, now.AddDays(7)), Task("Clean up", 0, null));
        db.SaveChanges();
    }
}

/// <summary>Sorting and filtering as the task list pages use them, and DynamicQuery's conditions on the stand-in.</summary>
public class QueryTests : IClassFixture<QuerySchool>
{
    private const int School = SeededSchool.SchoolID, User = SeededSchool.UserID;

    public QueryTests(QuerySchool school) => school.SignIn();

    private static TaskFilter Filter(TaskColumns column, ColumnFilter.FilterTypes type, object value)
    {
        var filter = new TaskFilter();
        filter.AddSortedColumn(column, type);
        filter.FilterColumns[0].FilterValue = value;
        return filter;
    }

    private static TaskSort Sort(TaskColumns column, ColumnSort.Direction direction)
    {
        var sort = new TaskSort();
        sort.AddSortedColumn(column, direction);
        return sort;
    }

    /// <summary>
    /// Page 0 of size 10 covers all three tasks.
    /// </summary>
    private static async Task<string[]> Names(TaskSort sort, TaskFilter filter)
        => (await TasksData.GetTaskListPaged(School, true, 0, 10, sort, filter, User)).Select(a => a.Name).ToArray();

    [Fact]
    public async Task TasksAreFilteredSortedAndCounted()
    {
        var publishing = Filter(TaskColumns.Name, ColumnFilter.FilterTypes.BeginsWith, "Publish");

        // Descending by name puts timetable before organiser, since t sorts after o.
        Assert.Equal(["Publish timetable", "Publish organiser"], await Names(Sort(TaskColumns.Name, ColumnSort.Direction.Descending), publishing));
        Assert.Equal(2, await TasksData.GetTaskCount(School, true, publishing, User));
    }

    [Fact]
    public async Task TasksAreSortedAndFilteredOnTheirActionsAndNextRun()
    {
        // Ascending by action count: 0, 1, then 2.
        Assert.Equal(["Clean up", "Publish organiser", "Publish timetable"], await Names(Sort(TaskColumns.ActionCount, ColumnSort.Direction.Ascending), new TaskFilter()));
        // Only Publish timetable has more than one action (2).
        Assert.Equal(["Publish timetable"], await Names(new TaskSort(), Filter(TaskColumns.ActionCount, ColumnFilter.FilterTypes.GreaterThan, 1)));
        // The next-run filter takes a date-time string. Both pending runs are later than now, and
        // sorted descending the one a week out comes before tomorrow's.
        Assert.Equal(["Publish organiser", "Publish timetable"], await Names(Sort(TaskColumns.NextExecution, ColumnSort.Direction.Descending), Filter(TaskColumns.NextExecution, ColumnFilter.FilterTypes.GreaterThan, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"))));
    }

    [Fact]
    public async Task TasksAreSortedOnSeveralColumnsAndFilteredOnTheirType()
    {
        var sort = Sort(TaskColumns.ActionCount, ColumnSort.Direction.Descending);
        // The name key only breaks ties, and the action counts 2, 1 and 0 are all distinct, so the
        // first key alone fixes the order.
        sort.AddSortedColumn(TaskColumns.Name, ColumnSort.Direction.Ascending);

        Assert.Equal(["Publish timetable", "Publish organiser", "Clean up"], await Names(sort, new TaskFilter()));
        // None of the tasks has days of the week set: each is a "This date only" task (type 1).
        Assert.Equal(3, await TasksData.GetTaskCount(School, true, Filter(TaskColumns.Type, ColumnFilter.FilterTypes.Equals, 1), User));
    }

    [Fact]
    public void AFilterReadsPastABracketedGroupAndKeepsBracketsInText()
    {
        // The first clause is a bracketed group and the second literal has brackets inside its
        // quotes; the brackets inside the quotes must be read as text, not as grouping.
        var filter = new SelteRia.Configuration.Filter("([Name] = 'Clean up') or [Name] = 'Publish (all)'");

        // Matches the second clause exactly.
        Assert.True(filter.Evaluate(new Tasks_Task { Name = "Publish (all)" }));
        // Matches neither clause.
        Assert.False(filter.Evaluate(new Tasks_Task { Name = "Publish" }));
    }

    [Fact]
    public void ConditionsAreJoinedAndTranslated()
    {
        using var db = new TDSContext(TDSContext.ConnectionType.Primary);
        var tasks = db.Tasks_Tasks;

        // The | operator joins conditions with or and & joins them with and; each condition is
        // built from a property name, a comparison and a value.
        var cleanUpOrLater = tasks.CreateCondition("Name", Condition.Compare.Equal, "Clean up") | tasks.CreateCondition("ID", Condition.Compare.GreaterThan, 1);
        var notFirst = tasks.CreateCondition("ID", Condition.Compare.NotEqual, 1) & tasks.CreateCondition("Name", Condition.Compare.NotEqual, "Clean up");

        // Name Clean up (ID 3) or ID above 1 (IDs 2 and 3), ordered by ID.
        Assert.Equal(["Publish organiser", "Clean up"], tasks.Where(cleanUpOrLater).OrderBy(a => a.ID).Select(a => a.Name).ToArray());
        // ID not 1 and name not Clean up leaves only task 2.
        Assert.Equal(["Publish organiser"], tasks.Where(notFirst).Select(a => a.Name).ToArray());
        // Matches evaluates the same condition on a loaded entity and agrees with the database
        // query.
        Assert.True(notFirst.Matches(tasks.Single(a => a.ID == 2)));
    }
}
