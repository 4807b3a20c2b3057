/*
 * Sends JSON commands to the update agent over a named IPC channel and logs any failure. Scan and
 * AddToDeploymentQueue each build a request string and hand it to Request, which serialises it as
 * UTF-8, waits up to one minute for a reply and parses the reply's success flag and message.
 * Request is async void, so both public methods return as soon as the send is under way, and
 * callers never see the outcome. Errors, whether an unsuccessful reply or an exception, appear
 * only in the log.
 */
using JalviBex.Api;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JalviBex.SwupUI
{
    /// <summary>
    /// Reply shape expected from the agent; Message defaults to empty when the reply omits it.
    /// </summary>
    class AgentApiResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; } = "";
    }

    public sealed class AgentApi : IAgentApi, IDisposable
    {
        private readonly TimeSpan _defaultTimeout = TimeSpan.FromMinutes(1);

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private IpcClient _client = new IpcClient(@"swupAgentApi\IPC\B3A47EB6-1AA0-4095-A893-DCA6BAF8B834");

        public void Scan()
        {
            const string scanRequest = @"{""command"":""scan""}";
            Request(scanRequest, _defaultTimeout);
        }

        public void AddToDeploymentQueue(IReadOnlyCollection<string> updatesToInstall)
        {
            // An empty collection sends nothing at all.
            if (!updatesToInstall.Any())
            {
                return;
            }

            // For updates "A" and "B" this gives "ID=A&B", and the operation sent is
            // "ID=A&B;ALLOW_UNSIGNED".
            var queryParams = "ID=" + string.Join("&", updatesToInstall);
            string addTaskRequest = JsonConvert.SerializeObject(new { command = "add_task", operation = queryParams + ";ALLOW_UNSIGNED", installation_type = "LocalUI" });

            Request(addTaskRequest, _defaultTimeout);
        }

        /// <summary>
        /// Exceptions from sending, from a timeout or from parsing are caught here and logged along
        /// with the request text, so none reach the caller.
        /// </summary>
        async private void Request(string request, TimeSpan timeout)
        {
            try
            {
                var response = await _client.SendMessageAsync(0, Encoding.UTF8.GetBytes(request), timeout).ConfigureAwait(false);
                var apiResponse = JsonConvert.DeserializeObject<AgentApiResponse>(Encoding.ASCII.GetString(response.Data));
                if (!apiResponse.Success)
                {
                    _logger.Error($"Failed to process request: {request}. Reponse message: {apiResponse.Message}.");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to process request: {request}.");
            }
        }

        public void Dispose()
        {
            // The null check lets Dispose run more than once.
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }
    }
}
