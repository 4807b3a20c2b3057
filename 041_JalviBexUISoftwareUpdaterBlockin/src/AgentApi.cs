/*
 * Talks to the updater agent over named IPC channels. Each public call builds a fixed JSON
 * command, and Request sends it as UTF-8 over a new IpcClient with a one-minute timeout and
 * returns the reply as text. GetBlockingProcesses turns the reply into a
 * BlockingProcessesIpcMessage, whose entries map the agent's snake_case fields onto
 * BlockingProcessData, while InstallBlockedUpdates hands back the raw reply.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses
{
    internal class BlockingProcessData
    {
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("filename")]
        public string Filename { get; set; }
        [JsonProperty("product_name")]
        public string ProductName { get; set; }
        [JsonProperty("update_name")]
        public string UpdateName { get; set; }
        [JsonProperty("process_id")]
        public uint ProcessId { get; set; }
    }

    internal class BlockingProcessesIpcMessage
    {
        /// <summary>
        /// Starts as an empty list, so a reply that has no "data" field still gives a list to
        /// iterate.
        /// </summary>
        [JsonProperty("data")]
        public List<BlockingProcessData> Data { get; set; } = new List<BlockingProcessData>();
    }

    internal sealed class AgentApi
    {
        private readonly TimeSpan _timeout = TimeSpan.FromMinutes(1);
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        public async Task<string> InstallBlockedUpdates()
        {
            _logger.Info("Requesting to install blocked updates one more time");
            string request = "{\"command\":\"install_updates_blocked_by_running_processes\"}";
            var response = await Request(Constants.Ipc.UserSoftwareUpdaterIpcName, Api.IpcChannelOwner.User, request).ConfigureAwait(false);
            return response;
        }

        public async Task<BlockingProcessesIpcMessage> GetBlockingProcesses()
        {
            var request = "{\"command\":\"get\"}";
            var pendingUpdates = await Request(Constants.Ipc.PendingUpdates, Api.IpcChannelOwner.User, request).ConfigureAwait(false);
            // A null reply means the agent sent no payload at all; it is passed on as null, and
            // the view model then treats it like an empty list.
            if (pendingUpdates == null)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<BlockingProcessesIpcMessage>(pendingUpdates);
        }

        private async Task<String> Request(string channelName, Api.IpcChannelOwner owner, string request)
        {
            // A fresh client is opened for every request and disposed when it returns, so calls
            // share no connection.
            using (var client = new Api.IpcClient(channelName, owner))
            {
                var response = await client.SendMessageAsync(0, Encoding.UTF8.GetBytes(request), _timeout).ConfigureAwait(false);

                // There are three outcomes: no payload gives null, an empty payload gives an empty
                // string, and anything else is decoded to text.
                if (response.Data == null)
                {
                    return null;
                }

                if (response.Data.Length == 0)
                {
                    return "";
                }

                return Encoding.ASCII.GetString(response.Data);
            }
        }
    }
}
