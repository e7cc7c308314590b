/*
 * Drives each interceptor end to end. The static constructor points Hangfire's in-memory storage
 * at a logging service that writes into one shared StringWriter. AssertLogged clears that writer,
 * awaits Intercept, runs the server until the queue is empty, and compares the whole output with a
 * single expected line. The metadata test calls Helper directly and needs neither Hangfire nor the
 * writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Logging;
using GALREVAN.ProjectManagement.Entities;
using GALREVAN.ProjectManagement.Host;
using GALREVAN.ProjectManagement.LoggingPlugins;
using GALREVAN.ProjectManagement.LoggingPlugins.Helpers;
using Xunit;

namespace LoggingPlugins.Tests;

// Each job as the host runs it: Intercept, Hangfire's queue and server, InterceptJob, the logging service.
// Hangfire's configuration is static, so every test that uses it stays in this class and none runs in parallel.
public class JobTests
{
    /// <summary>
    /// One random id per run, so each expected string interpolates it instead of a fixed value.
    /// </summary>
    private static readonly Guid App = Guid.NewGuid();
    /// <summary>
    /// TextWriterLoggingService prints only UserName for the actor, which is why "ann" is the
    /// second word of every expected line.
    /// </summary>
    private static readonly RequestUser Ann = new RequestUser { Id = Guid.NewGuid(), UserName = "ann" };
    /// <summary>
    /// Every job's line lands in this one buffer, so its contents from one test would leak into the
    /// next without the Clear in AssertLogged.
    /// </summary>
    private static readonly StringWriter Output = new StringWriter();
    private static readonly ILoggingService Logging = new TextWriterLoggingService(Output);

    /// <summary>
    /// Runs once, before any test touches the class, which meets UseInMemoryStorage's need to be
    /// called before the first job is queued.
    /// </summary>
    static JobTests()
    {
        HangfireHost.UseInMemoryStorage(Logging);
    }

    /// <summary>
    /// The comparison covers the whole output plus one newline, so a job that is performed twice or
    /// writes an extra line fails the test. The interceptor is awaited before PerformQueuedJobs so
    /// its job is already enqueued when the server starts counting.
    /// </summary>
    private static void AssertLogged(string expected, Func<Task> intercept)
    {
        Output.GetStringBuilder().Clear();
        intercept().Wait();
        HangfireHost.PerformQueuedJobs();
        Assert.Equal(expected + Environment.NewLine, Output.ToString());
    }

    [Fact]
    public void ProjectSaveLogsItsChanges()
    {
        var old = new PmProject { Id = Guid.NewGuid(), Name = "Site", Owner = "[\"ann\"]", ProjectTemplateId = Guid.NewGuid() };
        var updated = new PmProject { Id = old.Id, Name = "Web", Owner = "[\"ann\",\"bo\"]", ProjectTemplateId = Guid.NewGuid() };
        // "Create, Edit" is how the flags enum ActionEvent formats the value 3. The message starts
        // with the old name, then adds one Change<Field>[old][new] for each field that differs.
        // Owner's JSON arrays are shown joined by commas, and the template ids differ because each
        // project got a new Guid.
        AssertLogged($"{App} ann ProjectManagement Create, Edit PmProject {old.Id} UpdateProject[Site]ChangeName[Site][Web]" +
            $"ChangeOwner[ann][ann,bo]ChangeProjectTemplate[{old.ProjectTemplateId}][{updated.ProjectTemplateId}]",
            () => new LoggingProjectAfterSavedInterceptor(Logging).Intercept(App, old, updated, Ann));
    }

    [Fact]
    public void TaskSaveLogsItsChanges()
    {
        // Name and RootCause match, so the message holds only the header and the one Solution
        // change.
        var old = new PmTask { Id = Guid.NewGuid(), Name = "Crash", Solution = "none", RootCause = "null id" };
        var updated = new PmTask { Id = old.Id, Name = "Crash", Solution = "check id", RootCause = "null id" };
        AssertLogged($"{App} ann ProjectManagement Create, Edit PmTask {old.Id} UpdateTask[Crash]ChangeSolution[none][check id]",
            () => new LoggingTaskAfterSavedInterceptor(Logging).Intercept(App, old, updated, Ann));
    }

    [Fact]
    public void ProjectDeleteIsLogged()
    {
        // A delete logs the Delete action and just the deleted entity's name, with no field
        // comparison.
        var project = new PmProject { Id = Guid.NewGuid(), Name = "Site" };
        AssertLogged($"{App} ann ProjectManagement Delete PmProject {project.Id} DeleteProject[Site]",
            () => new LoggingProjectAfterDeleteInterceptor(Logging).Intercept(App, project, Ann));
    }

    [Fact]
    public void TaskDeleteIsLogged()
    {
        var task = new PmTask { Id = Guid.NewGuid(), Name = "Crash" };
        AssertLogged($"{App} ann ProjectManagement Delete PmTask {task.Id} DeleteTask[Crash]",
            () => new LoggingTaskAfterDeleteInterceptor(Logging).Intercept(App, task, Ann));
    }

    [Fact]
    public void MetadataMessagesListChangedFieldsOnly()
    {
        // Color is plain text and Tags is a JSON array, so both ways of showing FieldValues are
        // covered. Size is unchanged, and Area exists only in the updated list.
        var old = new List<MetaField>
        {
            new MetaField { FieldName = "Color", FieldValues = "red" },
            new MetaField { FieldName = "Tags", FieldValues = "[\"a\",\"b\"]" },
            new MetaField { FieldName = "Size", FieldValues = "1" }
        };
        var updated = new List<MetaField>
        {
            new MetaField { FieldName = "Color", FieldValues = "blue" },
            new MetaField { FieldName = "Tags", FieldValues = "[\"a\",\"c\"]" },
            new MetaField { FieldName = "Size", FieldValues = "1" },
            new MetaField { FieldName = "Area", FieldValues = "north" }
        };
        // Fields are matched by FieldName. Tags is shown without quotes. Unchanged Size is
        // omitted, and Area, which has no old entry, gets empty old brackets.
        Assert.Equal("ChangeColor[red][blue]ChangeTags[a,b][a,c]ChangeArea[][north]", Helper.BuildLoggingMessageMetadata(old, updated).ToString());
        // With no old metadata, nothing is reported, not even the added fields.
        Assert.Equal("", Helper.BuildLoggingMessageMetadata(null, updated).ToString());
    }
}
