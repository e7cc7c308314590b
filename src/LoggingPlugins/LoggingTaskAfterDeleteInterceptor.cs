/*
 * Records an audit event when a task is deleted. Intercept queues InterceptJob with Hangfire and
 * returns at once. The job later sends a Delete event keyed by the task id, with the message
 * "DeleteTask[name]".
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using GALREVAN.ProjectManagement.Business;
using GALREVAN.ProjectManagement.Entities;
using GALREVAN.Framework.Logging;
using GALREVAN.Framework.Logging.Models.Enums;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Hangfire;

namespace GALREVAN.ProjectManagement.LoggingPlugins;

public class LoggingTaskAfterDeleteInterceptor : ITaskAfterDeletedInterceptor
{
    private readonly ILoggingService _loggingService;

    public int Order => 5;

    public LoggingTaskAfterDeleteInterceptor(ILoggingService loggingService)
    {
        _loggingService = loggingService;
    }
    public virtual Task Intercept(Guid applicationId, PmTask deletedTask, RequestUser actor)
    {
        // The task is serialized into the queued job, so the job logs the values captured at
        // enqueue time.
        BackgroundJob.Enqueue(() => InterceptJob(applicationId, deletedTask, actor));
        return Task.CompletedTask;
    }

    [DisableMultipleQueuedItemsFilter]
    public virtual async Task InterceptJob(Guid applicationId, PmTask deletedTask, RequestUser actor)
    {
        // deletedTask must be non-null, because its Id and Name are read.
        await _loggingService.TrackEventAsync(applicationId, actor, "ProjectManagement", ActionEvent.Delete, nameof(PmTask),
                        deletedTask.Id.ToString(), $"DeleteTask[{deletedTask.Name}]");
    }
}
