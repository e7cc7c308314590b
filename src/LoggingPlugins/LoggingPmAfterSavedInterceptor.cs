/*
 * Turns an old/new pair of project or task entities into a compact change description that the
 * project and task after-saved interceptors inherit. A null old entity means a create: the message
 * is then only a "Create…" header. Otherwise an "Update…" header is followed by one
 * "ChangeField[old][new]" segment for each differing field, with no separators between segments.
 * List-valued and metadata fields are rendered through Helper.
 */
using System.Text;
using GALREVAN.ProjectManagement.Entities;

namespace GALREVAN.ProjectManagement.LoggingPlugins;

public class LoggingPmAfterSavedInterceptor
{
    public int Order => 5;

    /// <summary>
    /// The header is chosen by the runtime types. For example, a null old entity and a new
    /// PmProject named "Alpha" give "CreateProject[Alpha]". If the two entities are different
    /// types, no header is written. newEntity is dereferenced whenever oldEntity is non-null.
    /// </summary>
    protected virtual StringBuilder LoggingPmAfterSaved(PmBaseEntity oldEntity, PmBaseEntity newEntity)
    {
        StringBuilder actionMessage = new StringBuilder();
        if (oldEntity == null && newEntity is PmProject)
        {
            actionMessage.Append($"CreateProject[{newEntity.Name}]");
        }
        else if (oldEntity == null && newEntity is PmTask)
        {
            actionMessage.Append($"CreateTask[{newEntity.Name}]");
        }
        else if (oldEntity is PmProject && newEntity is PmProject)
        {
            // The update header uses the old name, so a rename shows the old name here and both
            // names in the later ChangeName segment.
            actionMessage.Append($"UpdateProject[{oldEntity.Name}]");
        }
        else if (oldEntity is PmTask && newEntity is PmTask)
        {
            actionMessage.Append($"UpdateTask[{oldEntity.Name}]");
        }
        // For a create, the header is the whole message.
        if (oldEntity != null)
        {
            if (oldEntity.Code != newEntity.Code)
            {
                actionMessage.Append($"ChangeCode[{oldEntity.Code}][{newEntity.Code}]");
            }
            if (oldEntity.Name != newEntity.Name)
            {
                actionMessage.Append($"ChangeName[{oldEntity.Name}][{newEntity.Name}]");
            }
            if (oldEntity.Description != newEntity.Description)
            {
                actionMessage.Append($"ChangeDescription[{oldEntity.Description}][{newEntity.Description}]");
            }
            // These task-only checks require newEntity to also be a PmTask whenever oldEntity is
            // one.
            if (oldEntity is PmTask && (oldEntity as PmTask).Solution != (newEntity as PmTask).Solution)
            {
                actionMessage.Append($"ChangeSolution[{(oldEntity as PmTask).Solution}][{(newEntity as PmTask).Solution}]");
            }
            if (oldEntity is PmTask && (oldEntity as PmTask).RootCause != (newEntity as PmTask).RootCause)
            {
                actionMessage.Append($"ChangeRootCause[{(oldEntity as PmTask).RootCause}][{(newEntity as PmTask).RootCause}]");
            }
            //Labels
            if (oldEntity.Labels != newEntity.Labels)
            {
                // The raw Labels values decide whether anything changed, but the text comes from
                // LabelsObjs, using each label's ObjectCode property. For example:
                // "ChangeLabels[A,B][A]".
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageFromList("ChangeLabels[", oldEntity.LabelsObjs,
                    newEntity.LabelsObjs, "ObjectCode"));
            }
            if (oldEntity.Weight != newEntity.Weight)
            {
                actionMessage.Append($"ChangeWeight[{oldEntity.Weight}][{newEntity.Weight}]");
            }
            if (oldEntity.Rank != newEntity.Rank)
            {
                actionMessage.Append($"ChangeRank[{oldEntity.Rank}][{newEntity.Rank}]");
            }
            if (oldEntity.Order != newEntity.Order)
            {
                actionMessage.Append($"ChangeOrder[{oldEntity.Order}][{newEntity.Order}]");
            }
            if (oldEntity.EstimateTime != newEntity.EstimateTime)
            {
                actionMessage.Append($"ChangeEstimateTime[{oldEntity.EstimateTime}][{newEntity.EstimateTime}]");
            }
            if (oldEntity.ActualTime != newEntity.ActualTime)
            {
                actionMessage.Append($"ChangeActualTime[{oldEntity.ActualTime}][{newEntity.ActualTime}]");
            }
            if (oldEntity.FromDate != newEntity.FromDate)
            {
                actionMessage.Append($"ChangeFromDate[{oldEntity.FromDate}][{newEntity.FromDate}]");
            }
            if (oldEntity.ToDate != newEntity.ToDate)
            {
                actionMessage.Append($"ChangeToDate[{oldEntity.ToDate}][{newEntity.ToDate}]");
            }
            if (oldEntity.FinishDate != newEntity.FinishDate)
            {
                actionMessage.Append($"ChangeFinishDate[{oldEntity.FinishDate}][{newEntity.FinishDate}]");
            }
            if (oldEntity.PriorityObj != newEntity.PriorityObj)
            {
                // The change test uses PriorityObj. The old side prints Priority and the new side
                // prints PriorityObj cast to int.
                actionMessage.Append($"ChangePriority[{oldEntity.Priority}][{(int)newEntity.PriorityObj}]");
            }
            if (oldEntity.StatusObj != newEntity.StatusObj)
            {
                // This follows the same pattern as priority: StatusObj is compared, the old side
                // prints Status and the new side prints the int value of StatusObj.
                actionMessage.Append($"ChangeStatus[{oldEntity.Status}][{(int)newEntity.StatusObj}]");
            }
            if (oldEntity.Management != newEntity.Management)
            {
                // This and the following people fields compare raw values, then list the *Obj
                // items through ToString because no compare field is passed.
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageFromList("ChangeManagement[", oldEntity.ManagementObj, newEntity.ManagementObj));
            }

            if (oldEntity.Owner != newEntity.Owner)
            {
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageFromList("ChangeOwner[", oldEntity.OwnerObj, newEntity.OwnerObj));
            }

            if (oldEntity.Supervisor != newEntity.Supervisor)
            {
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageFromList("ChangeSupervisor[", oldEntity.SupervisorObj, newEntity.SupervisorObj));
            }

            if (oldEntity.Coordinator != newEntity.Coordinator)
            {
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageFromList("ChangeCoordinator[", oldEntity.CoordinatorObj, newEntity.CoordinatorObj));
            }

            if (oldEntity.Assignee != newEntity.Assignee)
            {
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageFromList("ChangeAssignee[", oldEntity.AssigneeObj, newEntity.AssigneeObj));
            }

            if (oldEntity.Viewer != newEntity.Viewer)
            {
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageFromList("ChangeViewer[", oldEntity.ViewerObj, newEntity.ViewerObj));
            }
            if(oldEntity.MetadataContent != newEntity.MetadataContent)
            {
                // Metadata is compared as raw content first. The per-field detail comes from the
                // parsed MetadataContentObjs.
                actionMessage.Append(Helpers.Helper.BuildLoggingMessageMetadata(oldEntity.MetadataContentObjs, newEntity.MetadataContentObjs));
            }
        }
        // The builder is returned open, so derived interceptors can append type-specific segments
        // before logging.
        return actionMessage;
    }
}
