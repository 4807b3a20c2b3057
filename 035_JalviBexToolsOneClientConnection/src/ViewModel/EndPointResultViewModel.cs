/*
 * Groups the check results for one endpoint by proxy. It keeps ProxyResults sorted by
 * Proxy.CompareTo and creates a per-proxy row on first use. Every row gets the same set of user
 * types.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System;
using System.Collections.ObjectModel;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    class EndPointResultViewModel
    {
        private readonly UserType[] _users;

        public ObservableCollection<ProxyResultViewModel> ProxyResults { get; } = new ObservableCollection<ProxyResultViewModel>();

        public EndPointResultViewModel(EndPoint endPoint, UserType[] users)
        {
            EndPoint = endPoint;
            _users = users;
        }

        /// <summary>
        /// Scans linearly and applies the actor to the matching row, or inserts a new row before
        /// the first greater proxy. With rows A and C, updating B stops at C (i = 1) and inserts
        /// there. The actor runs before insertion, so the new row is populated when the collection
        /// announces it.
        /// </summary>
        public void UpdateProxyResult(Proxy proxy, Action<ProxyResultViewModel> actor)
        {
            var i = 0;
            for (; i < ProxyResults.Count; i++)
            {
                int compareResult = ProxyResults[i].Proxy.CompareTo(proxy);
                if (compareResult == 0)
                {
                    actor(ProxyResults[i]);
                    return;
                }
                if (compareResult > 0)
                {
                    break;
                }
            }

            var result = new ProxyResultViewModel(proxy, _users);
            actor(result);
            ProxyResults.Insert(i, result);
        }

        public EndPoint EndPoint { get; }
    }
}
