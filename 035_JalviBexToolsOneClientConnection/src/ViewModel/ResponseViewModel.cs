using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using JalviBex.Tools.OneClient.ConnectionChecker.Report;
using Microsoft.Win32;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    internal class ResponseViewModel : NotifyPropertyChangedBase, IWizardPage, IBackgroundWorker
    {
        private readonly Data _data;
        private readonly Task _serviceInstallationTask;

        public ObservableCollection<ServiceResultViewModel> ServiceResults { get; } =
            new ObservableCollection<ServiceResultViewModel>();

        private CancellationTokenSource _cancellation;

        private IDictionary<UserType, IConnectionChecker> _connectionCheckers;
        private int _pendingProxyDiscoveryTasks;
        private int _elementsCount;
        private int _verifiedElementsCount;
        private bool _hasErrors;
        private UserType[] _selectedUsers;
        private bool _isWorking;
        private double? _progress;

        public ResponseViewModel(Data data, Task serviceInstallationTask)
        {
            _data = data;
            _serviceInstallationTask = serviceInstallationTask;

            SaveReportCommand = new NamedCommand("ConnectionChecker.ResponsePage.SaveReportButton", CanSaveReport,
                SaveReport);
        }

        public NamedCommand SaveReportCommand { get; }

        private bool CanSaveReport() => !IsWorking && ServiceResults.Count > 0;

        private void SaveReport()
        {
            if (CanSaveReport()) SaveReportToFile();
        }

        public int ElementsCount
        {
            get => _elementsCount;
            set => Set(ref _elementsCount, value);
        }

        public int VerifiedElementsCount
        {
            get => _verifiedElementsCount;
            set => Set(ref _verifiedElementsCount, value, () =>
            {
                Progress = ElementsCount == 0
                    ? (double?)null
                    : (HasErrors ? -1d : 1d) * VerifiedElementsCount / ElementsCount;
                IsWorking = VerifiedElementsCount < ElementsCount;
            });
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set => Set(ref _hasErrors, value);
        }

        public UserType[] SelectedUsers
        {
            get => _selectedUsers;
            protected set => Set(ref _selectedUsers, value);
        }

        public void UpdateServiceResult(string serviceName, Action<ServiceResultViewModel> actor)
        {
            var index = 0;
            for (; index < ServiceResults.Count; index++)
            {
                var comparison = string.Compare(ServiceResults[index].ServiceName, serviceName);
                if (comparison == 0)
                {
                    actor(ServiceResults[index]);
                    return;
                }

                if (comparison > 0) break;
            }

            var serviceResult = new ServiceResultViewModel(serviceName, SelectedUsers);
            actor(serviceResult);
            ServiceResults.Insert(index, serviceResult);
        }

        public void Update(
            string serviceName,
            EndPoint endPoint,
            Proxy proxy,
            UserType user,
            ConnectionStatus status,
            string error = null,
            string[] errorDetails = null)
        {
            UpdateServiceResult(serviceName, s =>
                s.UpdateEndPointResult(endPoint, e =>
                    e.UpdateProxyResult(proxy, p =>
                        p.UpdateUserResult(user, status, error, errorDetails))));
        }

        public bool CanGoNext => true;
        public bool CanSkip => false;

        public IEnumerable<NamedCommand> Commands
        {
            get { yield return SaveReportCommand; }
        }

        public async Task DoWorkAsync()
        {
            var selectedServices = _data.SelectedServices.Any()
                ? _data.SelectedServices
                : _data.Services.Concat(_data.CustomEndPoints.Select(e => new Service(null, new[] { e })));
            SelectedUsers = (_data.SelectedUsers.Any()
                ? _data.SelectedUsers
                : UserTypeExtensions.AllUsers).ToArray();
            ServiceResults.Clear();
            ElementsCount = 0;
            Progress = null;
            IsWorking = true;
            _cancellation = new CancellationTokenSource();
            await _serviceInstallationTask;

            var tuples = await Task.WhenAll(SelectedUsers.Select(user => Task.Run(
                () => new { User = user, Checker = ConnectionChecker.Create(user) })));
            _connectionCheckers = tuples.ToDictionary(x => x.User, x => x.Checker);

            // Held while the discoveries start, so one that finishes at once cannot start the checks early.
            _pendingProxyDiscoveryTasks++;
            foreach (var service in selectedServices)
            foreach (var endPoint in service.EndPoints)
            foreach (var user in _connectionCheckers.Keys)
                DiscoverProxiesAsync(service.Name, endPoint, user);
            if (--_pendingProxyDiscoveryTasks == 0) CheckConnections();
        }

        public async Task CancelAsync()
        {
            if (_cancellation != null && !_cancellation.IsCancellationRequested)
            {
                _cancellation.Cancel();
                await DisposeConnectionCheckersAsync();
            }
        }

        public async Task DisposeAsync()
        {
            if (!_cancellation.IsCancellationRequested)
                await DisposeConnectionCheckersAsync();
            _connectionCheckers = null;
            _cancellation.Dispose();
            _cancellation = null;
        }

        private async Task DisposeConnectionCheckersAsync()
        {
            // ReSharper disable once AccessToDisposedClosure
            await Task.WhenAll(_connectionCheckers.Values.Select(c => Task.Run(() => c.Dispose())));
        }

        public bool IsWorking
        {
            get => _isWorking;
            private set => Set(ref _isWorking, value, () =>
            {
                if (!IsWorking) WorkFinished?.Invoke(this, EventArgs.Empty);
            });
        }

        public event EventHandler WorkFinished;

        public double? Progress
        {
            get => _progress;
            private set => Set(ref _progress, value, () => ProgressChanged?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler ProgressChanged;

        private void SaveReportToFile()
        {
            var now = DateTime.Now;
            var dialog = new SaveFileDialog
            {
                FileName =
                    $"ConnectivityReport_{now:yyyy-MM-dd_HH.mm.ss_\"UTC\"zz}.html",
                DefaultExt = ".html"
            };

            if (dialog.ShowDialog() != true) return;

            var filename = dialog.FileName;
            try
            {
                var parameters = new ReportParameters(filename, _data, GetReportEntries(), now);
                ReportWriter.SaveReport(parameters);
            }
            catch (Exception exc)
            {
                MessageBox.Show(
                    $"Cannot save report to file '{filename}'. Reason: {exc.Message}",
                    "",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private IEnumerable<ReportEntry> GetReportEntries()
        {
            foreach (var serviceResult in ServiceResults)
                foreach (var endPointResult in serviceResult.EndPointResults)
                    foreach (var proxyResult in endPointResult.ProxyResults)
                    {
                        // ReSharper disable once PossibleInvalidOperationException
                        foreach (var userResult in proxyResult.UserResults.Where(r => r.Status != null))
                            yield return new ReportEntry(
                                serviceResult.ServiceName,
                                endPointResult.EndPoint,
                                proxyResult.Proxy,
                                userResult.Status.Value,
                                userResult.Error,
                                userResult.ErrorDetails,
                                userResult.User);
                    }
        }

        private async void DiscoverProxiesAsync(string serviceName, EndPoint endPoint, UserType user)
        {
            _pendingProxyDiscoveryTasks++;
            try
            {
                var proxies = await Task.Run(
                    () => _connectionCheckers[user].DiscoverProxies(endPoint.Uri),
                    _cancellation.Token);

                var allProxies = _data.CustomProxies
                    .Select(p => new Proxy(p, ProxySource.Custom))
                    .Concat(proxies.Select(p => new Proxy(p, ProxySource.Discovered)))
                    .DefaultIfEmpty(new Proxy(null, ProxySource.Forced));
                foreach (var proxy in allProxies)
                {
                    ElementsCount++;
                    Update(serviceName, endPoint, proxy, user, ConnectionStatus.Pending);
                }
            }
            catch (OperationCanceledException)
            {
                // ignored
            }

            // If there are more pending discovery requests ( pendingCount >= 1 ), don't check the connections just yet -
            // wait for all of them to finish
            if (--_pendingProxyDiscoveryTasks == 0) CheckConnections();
        }

        private void CheckConnections()
        {
            HasErrors = false;
            VerifiedElementsCount = 0;
            foreach (var serviceResult in ServiceResults)
                foreach (var endPointResult in serviceResult.EndPointResults)
                    foreach (var proxyResult in endPointResult.ProxyResults)
                        foreach (var user in proxyResult.UserResults
                            .Where(r => r.Status == ConnectionStatus.Pending))
                            CheckConnectionAsync(serviceResult.ServiceName, endPointResult.EndPoint, proxyResult.Proxy,
                                user.User);
        }

        private async void CheckConnectionAsync(string serviceName, EndPoint endPoint, Proxy proxy, UserType user)
        {
            ConnectionResult result;
            try
            {
                result = await Task.Run(() => _connectionCheckers[user].CheckConnection(endPoint, proxy.Uri),
                    _cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                result = new ConnectionResult { Status = ConnectionStatus.Canceled };
            }

            if (result.Status == ConnectionStatus.Failed || result.Status == ConnectionStatus.InternalError)
                HasErrors = true;

            if (result.Status == ConnectionStatus.Canceled && string.IsNullOrEmpty(result.Error))
                result.Error = LocalizationHelper.GetLocalization("ConnectionChecker.ResponsePage.Canceled");

            Update(serviceName, endPoint, proxy, user, result.Status, result.Error, result.ErrorDetails);
            VerifiedElementsCount++;
        }
    }
}
