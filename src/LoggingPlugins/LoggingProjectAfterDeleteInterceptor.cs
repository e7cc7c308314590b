/*
 * Records an audit event when a project is deleted. Intercept only queues InterceptJob with
 * Hangfire and returns a completed task, so the caller never waits on logging. The background job
 * later sends a Delete event keyed by the project id, with the message "DeleteProject[name]".
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Framework.Logging;
using GALREVAN.Framework.Logging.Models.Enums;
using GALREVAN.ProjectManagement.Business;
using GALREVAN.ProjectManagement.Entities;

namespace GALREVAN.ProjectManagement.LoggingPlugins;

public class LoggingProjectAfterDeleteInterceptor : IProjectAfterDeleteInterceptor
{
    private readonly ILoggingService _loggingService;

    public int Order => 5;

    public LoggingProjectAfterDeleteInterceptor(ILoggingService loggingService)
    {
        _loggingService = loggingService;
    }
    public virtual Task Intercept(Guid applicationId, PmProject deletedProject, RequestUser actor)
    {
        // Hangfire serializes the lambda's arguments when the job is enqueued. The job therefore
        // works from a stored copy of deletedProject, not the live object.
        BackgroundJob.Enqueue(() => InterceptJob(applicationId, deletedProject, actor));
        return Task.CompletedTask;
    }

    [DisableMultipleQueuedItemsFilter]
    public virtual async Task InterceptJob(Guid applicationId, PmProject deletedProject, RequestUser actor)
    {
        // deletedProject must be non-null here, because its Id and Name are read.
        await _loggingService.TrackEventAsync(applicationId, actor, "ProjectManagement", ActionEvent.Delete, nameof(PmProject),
                        deletedProject.Id.ToString(), $"DeleteProject[{deletedProject.Name}]");
    }
}
