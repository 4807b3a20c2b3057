/*
 * Holds one scheduled task as read from JSON, with each property bound to a snake-case key by
 * JsonProperty. The setters are private, so the values come from Newtonsoft filling the attributed
 * members.
 */
using Newtonsoft.Json;
using System;

namespace JalviBex.RadarTools.Entities
{
    internal class ScheduledTaskEntity
    {
        [JsonProperty(PropertyName = "active")]
        internal Boolean IsActive { get; private set; }

        [JsonProperty(PropertyName = "description")]
        internal String Description { get; private set; }

        [JsonProperty(PropertyName = "id")]
        internal String Id { get; private set; }

        /// <summary>
        /// The schedule is kept as the raw string and is not parsed here.
        /// </summary>
        [JsonProperty(PropertyName = "schedule")]
        internal String ScheduleExpression { get; private set; }

        [JsonProperty(PropertyName = "start_when_available")]
        internal Boolean StartWhenAvailable { get; private set; }

        /// <summary>
        /// Without a "task" key this stays null.
        /// </summary>
        [JsonProperty(PropertyName = "task")]
        internal TaskEntity Task { get; private set; }

        internal class TaskEntity
        {
            [JsonProperty(PropertyName = "name")]
            internal String Name { get; private set; }
            /// <summary>
            /// Without a "params" key this is null, not an empty array.
            /// </summary>
            [JsonProperty(PropertyName = "params")]
            internal String[] Parameters { get; private set; }
        }
    }
}
