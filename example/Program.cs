// Does the host application's part: calls the interceptor for each step of the JSON file named as the one argument,
// then performs the queued jobs. The logging stand-in prints one line for each event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging;
using GALREVAN.ProjectManagement.Entities;
using GALREVAN.ProjectManagement.Host;
using GALREVAN.ProjectManagement.LoggingPlugins;

var logging = new TextWriterLoggingService(Console.Out);
HangfireHost.UseInMemoryStorage(logging);
// File.ReadAllText(args[0]) fails when no argument is given. Default options match JSON names
// case-sensitively, so keys must read "ApplicationId", "Actor" and "Steps".
var input = JsonSerializer.Deserialize<Input>(File.ReadAllText(args[0]));
foreach (var step in input.Steps)
{
    // An unknown event throws here and ends the run, so jobs queued by earlier steps are never
    // performed.
    await (step.Event switch
    {
        "ProjectSaved" => new LoggingProjectAfterSavedInterceptor(logging).Intercept(input.ApplicationId,
            step.Old.Deserialize<PmProject>(), step.New.Deserialize<PmProject>(), input.Actor),
        "ProjectDeleted" => new LoggingProjectAfterDeleteInterceptor(logging).Intercept(input.ApplicationId, step.Old.Deserialize<PmProject>(), input.Actor),
        "TaskSaved" => new LoggingTaskAfterSavedInterceptor(logging).Intercept(input.ApplicationId,
            step.Old.Deserialize<PmTask>(), step.New.Deserialize<PmTask>(), input.Actor),
        "TaskDeleted" => new LoggingTaskAfterDeleteInterceptor(logging).Intercept(input.ApplicationId, step.Old.Deserialize<PmTask>(), input.Actor),
        _ => throw new ArgumentException($"Unknown event {step.Event}")
    });
}
// Intercept only queues a job, so nothing is logged until this runs.
HangfireHost.PerformQueuedJobs();

record Input(Guid ApplicationId, RequestUser Actor, List<Step> Steps);

record Step(string Event, JsonElement Old, JsonElement New);
