/*
 * Holds one service's endpoint results in an ObservableCollection kept sorted by
 * EndPoint.CompareTo. Callers reach an endpoint only through UpdateEndPointResult, which updates
 * an existing entry or creates, fills and inserts a new one that shares this service's user list.
 */
using System;
using System.Collections.ObjectModel;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    internal class ServiceResultViewModel
    {
        private readonly UserType[] _users;

        public ObservableCollection<EndPointResultViewModel> EndPointResults { get; } =
            new ObservableCollection<EndPointResultViewModel>();

        public ServiceResultViewModel(string serviceName, UserType[] users)
        {
            ServiceName = serviceName;
            _users = users;
        }

        public void UpdateEndPointResult(EndPoint endPoint, Action<EndPointResultViewModel> actor)
        {
            var index = 0;
            // Linear scan: stops at an equal endpoint to update it, or at the first greater one to
            // mark the insert point; for existing A, C and a new B, it breaks at index 1 and B
            // lands between them.
            for (; index < EndPointResults.Count; index++)
            {
                var comparison = EndPointResults[index].EndPoint.CompareTo(endPoint);
                if (comparison == 0)
                {
                    actor(EndPointResults[index]);
                    return;
                }

                if (comparison > 0) break;
            }

            var endPointResult = new EndPointResultViewModel(endPoint, _users);
            // The actor fills the new result before Insert, so the collection never shows an
            // unpopulated entry.
            actor(endPointResult);
            EndPointResults.Insert(index, endPointResult);
        }

        public string ServiceName { get; }
    }
}
