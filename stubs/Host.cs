// Stand-in for the project-management application's Hangfire set-up, which cannot be had here:
// its container creates each interceptor with the logging service, and its server performs the queued jobs.
using System;
using System.Threading;
using GALREVAN.Framework.Logging;
using Hangfire;

namespace GALREVAN.ProjectManagement.Host;

public class InterceptorJobActivator : JobActivator
{
    private readonly ILoggingService _loggingService;

    public InterceptorJobActivator(ILoggingService loggingService)
    {
        _loggingService = loggingService;
    }

    public override object ActivateJob(Type jobType)
    {
        return Activator.CreateInstance(jobType, _loggingService);
    }
}

public static class HangfireHost
{
    // Hangfire keeps its storage for good once a job is queued: call this once, before the first.
    public static void UseInMemoryStorage(ILoggingService loggingService)
    {
        GlobalConfiguration.Configuration.UseInMemoryStorage().UseActivator(new InterceptorJobActivator(loggingService));
    }

    // Runs a server, one worker so that jobs are performed in the order queued, until none is queued or running.
    public static void PerformQueuedJobs()
    {
        using (new BackgroundJobServer(new BackgroundJobServerOptions { WorkerCount = 1 }))
        {
            var monitoring = JobStorage.Current.GetMonitoringApi();
            for (var statistics = monitoring.GetStatistics(); statistics.Enqueued + statistics.Processing > 0; statistics = monitoring.GetStatistics())
            {
                Thread.Sleep(10);
            }
        }
    }
}
