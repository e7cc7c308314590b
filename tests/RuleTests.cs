/*
 * Checks the message rules by calling InterceptJob directly with a fresh TextWriterLoggingService
 * per call. No Hangfire storage or server is involved, so these tests share no state with
 * JobTests. Saved reduces each logged line to its message, so every assertion compares message
 * text only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging;
using GALREVAN.ProjectManagement.Entities;
using GALREVAN.ProjectManagement.LoggingPlugins;
using GALREVAN.ProjectManagement.LoggingPlugins.Helpers;
using Xunit;

namespace LoggingPlugins.Tests;

// The rules the jobs rest on, through InterceptJob as Hangfire's server calls it.
public class RuleTests
{
    private static readonly RequestUser Ann = new RequestUser { Id = Guid.NewGuid(), UserName = "ann" };

    // The message that a save job writes: what follows the application id, actor, module, "Create, Edit", object type and object id.
    private static string Saved(Func<ILoggingService, Task> job)
    {
        // Each call writes into its own writer, so the captured output holds exactly the one line
        // this job logged.
        var output = new StringWriter();
        job(new TextWriterLoggingService(output)).Wait();
        // "Create, Edit" holds a space and takes two parts, which leaves the message at index 7.
        // Capping the split at eight parts keeps a message with spaces, such as "[check id]",
        // whole. TrimEnd drops the newline that WriteLine adds.
        return output.ToString().Split(' ', 8)[7].TrimEnd();
    }

    private static string SavedTask(PmTask oldTask, PmTask newTask)
    {
        // The application id is Guid.Empty because Saved discards everything ahead of the message.
        return Saved(logging => new LoggingTaskAfterSavedInterceptor(logging).InterceptJob(Guid.Empty, oldTask, newTask, Ann));
    }

    private static string SavedProject(PmProject oldProject, PmProject newProject)
    {
        return Saved(logging => new LoggingProjectAfterSavedInterceptor(logging).InterceptJob(Guid.Empty, oldProject, newProject, Ann));
    }

    [Fact]
    public void SaveWithoutOldEntityLogsCreate()
    {
        // With no old entity the message is Create plus the name only, even though the project
        // carries a template id.
        Assert.Equal("CreateTask[Crash]", SavedTask(null, new PmTask { Name = "Crash" }));
        Assert.Equal("CreateProject[Site]", SavedProject(null, new PmProject { Name = "Site", ProjectTemplateId = Guid.NewGuid() }));
    }

    [Fact]
    public void EveryComparedFieldThatChangedIsLogged()
    {
        // This test also pins the order of the Change entries. A null date on either side shows as
        // empty brackets, as ToDate and FinishDate do. The dates are interpolated because the
        // expected text uses DateTime's default formatting.
        var from = new DateTime(2026, 1, 2);
        var old = new PmTask
        {
            Code = "T-1", Name = "Crash", Description = "d1", Solution = "s1", RootCause = "r1", Labels = "[{\"ObjectCode\":\"bug\"}]",
            Weight = 1, Rank = 1, Order = 1, EstimateTime = 1, ActualTime = 1, FromDate = from, ToDate = from, Priority = 1, Status = 1,
            Management = "[\"m1\"]", Owner = "[\"o1\"]", Supervisor = "[\"s1\"]", Coordinator = "[\"c1\"]", Assignee = "[\"a1\"]", Viewer = "[\"v1\"]",
            MetadataContent = "[{\"FieldName\":\"Color\",\"FieldValues\":\"red\"}]"
        };
        // Owner set to null and Assignee set to an empty array both show as empty new brackets.
        // Labels are named by ObjectCode, and the metadata change comes last.
        var updated = new PmTask
        {
            Code = "T-2", Name = "Bug", Description = "d2", Solution = "s2", RootCause = "r2", Labels = "[{\"ObjectCode\":\"bug\"},{\"ObjectCode\":\"ui\"}]",
            Weight = 2, Rank = 2, Order = 2, EstimateTime = 2, ActualTime = 2, FromDate = from.AddDays(1), FinishDate = from, Priority = 2, Status = 2,
            Management = "[\"m2\"]", Owner = null, Supervisor = "[\"s1\",\"s2\"]", Coordinator = "[\"c2\"]", Assignee = "[]", Viewer = "[\"v2\"]",
            MetadataContent = "[{\"FieldName\":\"Color\",\"FieldValues\":\"blue\"}]"
        };
        Assert.Equal("UpdateTask[Crash]ChangeCode[T-1][T-2]ChangeName[Crash][Bug]ChangeDescription[d1][d2]ChangeSolution[s1][s2]ChangeRootCause[r1][r2]" +
            "ChangeLabels[bug][bug,ui]ChangeWeight[1][2]ChangeRank[1][2]ChangeOrder[1][2]ChangeEstimateTime[1][2]ChangeActualTime[1][2]" +
            $"ChangeFromDate[{from}][{from.AddDays(1)}]ChangeToDate[{from}][]ChangeFinishDate[][{from}]ChangePriority[1][2]ChangeStatus[1][2]" +
            "ChangeManagement[m1][m2]ChangeOwner[o1][]ChangeSupervisor[s1][s1,s2]ChangeCoordinator[c1][c2]ChangeAssignee[a1][]ChangeViewer[v1][v2]" +
            "ChangeColor[red][blue]", SavedTask(old, updated));
    }

    [Fact]
    public void UnchangedFieldsAreNotLogged()
    {
        // The factory builds two separate but equal tasks, so an Update with no changes proves
        // that fields are compared by value and not by reference.
        Func<PmTask> task = () => new PmTask
        {
            Name = "Crash", Labels = "[{\"ObjectCode\":\"bug\"}]", Owner = "[\"ann\"]", MetadataContent = "[{\"FieldName\":\"Color\",\"FieldValues\":\"red\"}]"
        };
        Assert.Equal("UpdateTask[Crash]", SavedTask(task(), task()));
    }

    /// <summary>
    /// A template change is logged when the new id is null but not when the old one is, and never
    /// when both ids match.
    /// </summary>
    [Theory]
    [InlineData(null, "11111111-1111-1111-1111-111111111111", "")]
    [InlineData("11111111-1111-1111-1111-111111111111", "11111111-1111-1111-1111-111111111111", "")]
    [InlineData("11111111-1111-1111-1111-111111111111", null, "ChangeProjectTemplate[11111111-1111-1111-1111-111111111111][]")]
    public void TemplateChangeIsLoggedOnlyWhenTheOldProjectHadOne(string oldTemplate, string newTemplate, string expected)
    {
        // The inline data holds strings because attribute arguments cannot be Guid constants.
        var old = new PmProject { Name = "Site", ProjectTemplateId = oldTemplate == null ? null : Guid.Parse(oldTemplate) };
        var updated = new PmProject { Name = "Site", ProjectTemplateId = newTemplate == null ? null : Guid.Parse(newTemplate) };
        Assert.Equal("UpdateProject[Site]" + expected, SavedProject(old, updated));
    }

    [Fact]
    public void ListMessagesNameItemsByCompareFieldElseByText()
    {
        var labels = new List<PmLabel> { new PmLabel { ObjectCode = "bug" }, new PmLabel { ObjectCode = "ui" } };
        // Given a compare field name, items are shown by that property, so PmLabel appears as its
        // ObjectCode. An empty new list gives empty brackets.
        Assert.Equal("ChangeLabels[bug,ui][]", Helper.BuildLoggingMessageFromList("ChangeLabels[", labels, new List<PmLabel>(), "ObjectCode").ToString());
        // Without a compare field, string items are shown as they are. A null old list is treated
        // as empty.
        Assert.Equal("ChangeOwner[][ann,bo]", Helper.BuildLoggingMessageFromList("ChangeOwner[", null, new List<string> { "ann", "bo" }).ToString());
    }
}
