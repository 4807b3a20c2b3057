using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;

namespace JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent
{
    /// <summary>
    /// The helper service's process; ServiceManager starts it with "/NetworkService" for the
    /// NetworkService account.
    /// </summary>
    public static class Program
    {
        static void Main(string[] args)
        {
            ServiceBase.Run(new HelperService(args.Contains(ServiceManager.NetworkServiceArgument)));
        }
    }

    /// <summary>
    /// Serves ConnectionChecker on the named pipe of its account while the service runs.
    /// </summary>
    public class HelperService : ServiceBase
    {
        private readonly bool _networkService;
        private ServiceHost _host;

        public HelperService(bool networkService)
        {
            _networkService = networkService;
            ServiceName = networkService ? ServiceManager.NetworkServiceServiceName : ServiceManager.LocalSystemServiceName;
        }

        protected override void OnStart(string[] args)
        {
            _host = new ServiceHost(new ConnectionChecker());
            _host.AddServiceEndpoint(typeof(IConnectionCheckerContract), new NetNamedPipeBinding(), ConnectionChecker.GetBindingAddress(_networkService));
            _host.Open();
        }

        protected override void OnStop()
        {
            _host?.Close();
            _host = null;
        }
    }
}
