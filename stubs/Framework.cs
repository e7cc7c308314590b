// Stand-in for the GALREVAN framework, which cannot be had here: only the types and members that the plug-in uses.
using System;
using System.IO;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging.Models.Enums;

namespace GALREVAN.Framework.Common.Extensions
{
    public static class ObjectExtensions
    {
        public static object GetPropValue(this object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName).GetValue(obj);
        }
    }
}

namespace GALREVAN.Framework.Entities.Metadata
{
    public class MetaField
    {
        public string FieldName { get; set; }

        // Plain text, or a JSON array of values.
        public string FieldValues { get; set; }
    }
}

namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
    }
}

namespace GALREVAN.Framework.Logging.Models.Enums
{
    [Flags]
    public enum ActionEvent
    {
        Create = 1,
        Edit = 2,
        Delete = 4
    }
}

namespace GALREVAN.Framework.Logging
{
    public interface ILoggingService
    {
        Task TrackEventAsync(Guid applicationId, RequestUser actor, string module, ActionEvent actionEvent, string objectType,
            string objectId, string message);
    }

    // Writes each event as one line: application id, actor, module, action, object type, object id, message.
    public class TextWriterLoggingService : ILoggingService
    {
        private readonly TextWriter _writer;

        public TextWriterLoggingService(TextWriter writer)
        {
            _writer = writer;
        }

        public Task TrackEventAsync(Guid applicationId, RequestUser actor, string module, ActionEvent actionEvent, string objectType,
            string objectId, string message)
        {
            lock (_writer)
            {
                _writer.WriteLine($"{applicationId} {actor.UserName} {module} {actionEvent} {objectType} {objectId} {message}");
            }
            return Task.CompletedTask;
        }
    }
}
