/*
 * Logs project creation or edit in the background. Intercept enqueues InterceptJob with Hangfire
 * and returns immediately. The job builds the message through the inherited LoggingPmAfterSaved,
 * appends any project-template change, and tracks the event under the updated project's id.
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
    public class LoggingProjectAfterSavedInterceptor : LoggingPmAfterSavedInterceptor, IProjectAfterSavedInterceptor
    {
        private readonly ILoggingService _loggingService;

        public LoggingProjectAfterSavedInterceptor(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public virtual Task Intercept(Guid applicationId, PmProject oldProject, PmProject updatedProject,
            RequestUser actor)
        {
            // The old and new projects are serialized into the job at enqueue time, so the
            // comparison runs on those stored copies.
            BackgroundJob.Enqueue(() => InterceptJob(applicationId, oldProject, updatedProject, actor));
            return Task.CompletedTask;
        }

        [DisableMultipleQueuedItemsFilter]
        public virtual async Task InterceptJob(Guid applicationId, PmProject oldProject, PmProject updatedProject,
           RequestUser actor)
        {
            StringBuilder actionMessage = LoggingPmAfterSaved(oldProject, updatedProject);
            if (oldProject != null)
            {
                // A template change is reported only when the old template id is non-null. For
                // example, old X and new null give "ChangeProjectTemplate[X][]", while null to Y
                // writes nothing.
                if (oldProject.ProjectTemplateId != null && oldProject.ProjectTemplateId != updatedProject.ProjectTemplateId)
                {
                    actionMessage.Append($"ChangeProjectTemplate[{oldProject.ProjectTemplateId}][{updatedProject.ProjectTemplateId}]");
                }
            }
            // The combined Create|Edit flag is sent for both creates and edits. updatedProject
            // must be non-null because its Id keys the event.
            await _loggingService.TrackEventAsync(applicationId, actor, "ProjectManagement", ActionEvent.Create | ActionEvent.Edit, nameof(PmProject),
                            updatedProject.Id.ToString(), actionMessage.ToString());
        }
    }
}
