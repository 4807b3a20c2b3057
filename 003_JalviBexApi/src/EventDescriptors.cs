using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.Api
{
    /// <summary>
    /// How events of one name are shown: title and action text resource ids, an optional icon
    /// resource, and the details table.
    /// </summary>
    public class EventDescriptor
    {
        public string Title { get; set; }

        public string ActionText { get; set; }

        public string Icon { get; set; }

        public EventTable Table { get; set; }
    }

    /// <summary>
    /// Type "horizontal" shows all fields on one line.
    /// </summary>
    public class EventTable
    {
        public string Type { get; set; }

        public IEnumerable<EventTableField> Fields { get; set; }
    }

    public class EventTableField
    {
        public string Header { get; set; }

        public string Field { get; set; }

        public string LocalizationId { get; set; }
    }

    /// <summary>
    /// The descriptors by event name, read from EventDescriptors.json beside this assembly, a JSON
    /// object { "eventName": descriptor }. A missing or broken file leaves the dictionary empty.
    /// </summary>
    internal class EventDescriptors
    {
        private const string FileName = "EventDescriptors.json";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public Dictionary<string, EventDescriptor> Descriptors { get; private set; } = new Dictionary<string, EventDescriptor>();

        public void LoadDescriptors()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(EventDescriptors).Assembly.Location), FileName);
            try
            {
                Descriptors = JsonConvert.DeserializeObject<Dictionary<string, EventDescriptor>>(File.ReadAllText(path))
                    ?? new Dictionary<string, EventDescriptor>();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to load event descriptors from " + path);
                Descriptors = new Dictionary<string, EventDescriptor>();
            }
        }
    }
}
