/*
 * Facade for the update agent: scan and queue requests are forwarded to an AgentApi that this
 * runner creates itself, and the busy state is read from the settings.
 */
using System.Collections.Generic;

namespace JalviBex.SwupUI
{
    class SwupAgentRunner : ISwupAgentRunner
    {
        private readonly ISwupMiscSettings _swupMiscSettings;
        private readonly IErrorReporter _errorReporter;
        /// <summary>
        /// Each runner owns a separate AgentApi and therefore a separate IPC client.
        /// </summary>
        private readonly IAgentApi _agentApi = new AgentApi();

        public SwupAgentRunner(ISwupMiscSettings swupMiscSettings, IErrorReporter errorReporter)
        {
            _swupMiscSettings = swupMiscSettings;
            _errorReporter = errorReporter;
        }

        public void RunScan()
        {
            _agentApi.Scan();
        }

        public void AddToDeploymentQueue(IReadOnlyCollection<string> updatesToInstall)
        {
            _agentApi.AddToDeploymentQueue(updatesToInstall);
        }

        /// <summary>
        /// Busy means the agent's current operation is anything other than "no_operation".
        /// </summary>
        public bool IsRunning() => _swupMiscSettings.IsSwupEngineBusy();
    }
}
