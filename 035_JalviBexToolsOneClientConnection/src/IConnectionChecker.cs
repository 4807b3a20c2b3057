/*
 * Contract for finding the proxies for a target address and for testing an endpoint through a
 * given proxy; implementations are disposable.
 */
using System;
using System.Collections.Generic;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    interface IConnectionChecker : IDisposable
    {
        IEnumerable<Uri> DiscoverProxies(Uri endPoint);
        ConnectionResult CheckConnection(EndPoint endPoint, Uri proxy);
    }
}
