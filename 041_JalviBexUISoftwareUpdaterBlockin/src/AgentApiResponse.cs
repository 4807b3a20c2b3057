/*
 * Deserialized agent reply holding a success flag and a message; Message defaults to empty rather
 * than null when absent.
 */
using JalviBex.UI.SoftwareUpdater.BlockingProcesses.Model;
using Newtonsoft.Json;
using NLog;
using System.Windows;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses
{
    internal class AgentApiResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; } = "";
    }
}
