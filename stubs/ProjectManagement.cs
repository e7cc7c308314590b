// Stand-in for the project-management application's entities and interceptor contracts, which cannot be had here:
// only the members that the plug-in uses. A list member holds the JSON text the host stores; its ...Obj is parsed from it.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.ProjectManagement.Entities;

namespace GALREVAN.ProjectManagement.Entities
{
    public enum PmPriority
    {
    }

    public enum PmStatus
    {
    }

    public class PmLabel
    {
        public string ObjectCode { get; set; }
    }

    public class PmBaseEntity
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Labels { get; set; }
        public double Weight { get; set; }
        public int Rank { get; set; }
        public int Order { get; set; }
        public double EstimateTime { get; set; }
        public double ActualTime { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public DateTime? FinishDate { get; set; }
        public int Priority { get; set; }
        public int Status { get; set; }
        public string Management { get; set; }
        public string Owner { get; set; }
        public string Supervisor { get; set; }
        public string Coordinator { get; set; }
        public string Assignee { get; set; }
        public string Viewer { get; set; }
        public string MetadataContent { get; set; }

        public List<PmLabel> LabelsObjs => Parse<PmLabel>(Labels);
        public PmPriority PriorityObj => (PmPriority)Priority;
        public PmStatus StatusObj => (PmStatus)Status;
        public List<string> ManagementObj => Parse<string>(Management);
        public List<string> OwnerObj => Parse<string>(Owner);
        public List<string> SupervisorObj => Parse<string>(Supervisor);
        public List<string> CoordinatorObj => Parse<string>(Coordinator);
        public List<string> AssigneeObj => Parse<string>(Assignee);
        public List<string> ViewerObj => Parse<string>(Viewer);
        public List<MetaField> MetadataContentObjs => Parse<MetaField>(MetadataContent);

        private static List<T> Parse<T>(string text)
        {
            return text == null ? null : JsonSerializer.Deserialize<List<T>>(text);
        }
    }

    public class PmProject : PmBaseEntity
    {
        public Guid? ProjectTemplateId { get; set; }
    }

    public class PmTask : PmBaseEntity
    {
        public string Solution { get; set; }
        public string RootCause { get; set; }
    }
}

namespace GALREVAN.ProjectManagement.Business
{
    public interface IProjectAfterSavedInterceptor
    {
        int Order { get; }
        Task Intercept(Guid applicationId, PmProject oldProject, PmProject updatedProject, RequestUser actor);
    }

    public interface IProjectAfterDeleteInterceptor
    {
        int Order { get; }
        Task Intercept(Guid applicationId, PmProject deletedProject, RequestUser actor);
    }

    public interface ITaskAfterSavedInterceptor
    {
        int Order { get; }
        Task Intercept(Guid applicationId, PmTask oldTask, PmTask newTask, RequestUser actor);
    }

    public interface ITaskAfterDeletedInterceptor
    {
        int Order { get; }
        Task Intercept(Guid applicationId, PmTask deletedTask, RequestUser actor);
    }
}
