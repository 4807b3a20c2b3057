using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent
{
    /// <summary>
    /// The checks the helper service runs under its own account, reached over a named pipe; the
    /// UI also calls it in process for the current user.
    /// </summary>
    [ServiceContract]
    public interface IConnectionCheckerContract
    {
        [OperationContract]
        long CreateSession();

        [OperationContract]
        IEnumerable<Uri> DiscoverProxies(Uri endPoint);

        [OperationContract]
        ConnectionResult CheckConnection(long sessionCookie, ConnectionRequest request);

        [OperationContract]
        void CloseSession(long sessionCookie);
    }
}
