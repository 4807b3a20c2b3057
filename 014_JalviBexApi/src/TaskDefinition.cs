/*
 * Plain settings for one task. Params is sent as a zero-terminated native string array, with null
 * entries sent as empty strings, and MinimalDelayBetweenRuns is sent as whole seconds.
 */
using System;
using System.Collections.Generic;

namespace JalviBex.Api
{
    public class TaskDefinition
    {
        public string Id { get; set; }
        public string CronExpression { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public IEnumerable<string> Params { get; set; }
        public TimeSpan MinimalDelayBetweenRuns { get; set; }
        public bool RandomizeStartTime { get; set; }
        public bool RemoveAfterExecution { get; set; }
        public bool StartWhenAvailable { get; set; }
        public bool IsActive { get; set; }
    }
}
