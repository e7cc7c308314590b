/*
 * Logs task creation or edit in the background. Intercept enqueues InterceptJob with Hangfire. The
 * job builds the change text through the inherited LoggingPmAfterSaved and tracks it under the new
 * task's id. Unlike the project version, no extra segments are appended.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Hangfire;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Framework.Logging;
using GALREVAN.Framework.Logging.Models.Enums;
using GALREVAN.ProjectManagement.Business;
using GALREVAN.ProjectManagement.Entities;

namespace GALREVAN.ProjectManagement.LoggingPlugins
{
    public class LoggingTaskAfterSavedInterceptor : LoggingPmAfterSavedInterceptor, ITaskAfterSavedInterceptor
    {
        private readonly ILoggingService _loggingService;

        public LoggingTaskAfterSavedInterceptor(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public virtual Task Intercept(Guid applicationId, PmTask oldTask, PmTask newTask, RequestUser actor)
        {
            // Both tasks are serialized into the job at enqueue time, so the diff uses those
            // stored copies.
            BackgroundJob.Enqueue(() => InterceptJob(applicationId, oldTask, newTask, actor));
            return Task.CompletedTask;
        }

        [DisableMultipleQueuedItemsFilter]
        public virtual async Task InterceptJob(Guid applicationId, PmTask oldTask, PmTask newTask, RequestUser actor)
        {
            StringBuilder actionMessage = LoggingPmAfterSaved(oldTask, newTask);
            // Create|Edit is sent whether oldTask was null or not. A create produces only the
            // "CreateTask[name]" header as the message.
            await _loggingService.TrackEventAsync(applicationId, actor, "ProjectManagement", ActionEvent.Create | ActionEvent.Edit, nameof(PmTask),
                            newTask.Id.ToString(), actionMessage.ToString());
        }
    }
}
