// Stand-in for the GALREVAN framework's Hangfire job filter, which cannot be had here.
using System;
using System.Collections.Generic;
using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Server;
using Hangfire.Storage;

namespace GALREVAN.Framework.Hangfire;

// A job whose type, method and arguments match one still queued or running is not queued again;
// the mark in Hangfire's storage is removed once the job has been performed.
public class DisableMultipleQueuedItemsFilter : JobFilterAttribute, IClientFilter, IServerFilter
{
    public void OnCreating(CreatingContext context)
    {
        string key = MarkKey(context.Job);
        using (context.Connection.AcquireDistributedLock(key, TimeSpan.FromSeconds(5)))
        {
            if (context.Connection.GetAllEntriesFromHash(key) != null)
            {
                context.Canceled = true;
                return;
            }
            context.Connection.SetRangeInHash(key, new Dictionary<string, string> { ["Queued"] = "true" });
        }
    }

    public void OnPerformed(PerformedContext context)
    {
        using var transaction = context.Connection.CreateWriteTransaction();
        transaction.RemoveHash(MarkKey(context.BackgroundJob.Job));
        transaction.Commit();
    }

    public void OnCreated(CreatedContext context)
    {
    }

    public void OnPerforming(PerformingContext context)
    {
    }

    private static string MarkKey(Job job)
    {
        return $"queued-item:{job.Type.FullName}.{job.Method.Name}:{InvocationData.SerializeJob(job).Arguments}";
    }
}
