/*
 * Backs the blocking-processes window. Every 500 ms, and whenever either watched setting changes,
 * it asks the agent which running processes block updates and refreshes the bound PendingUpdates
 * list on the UI thread. When that list is empty it starts a countdown from the configured delay.
 * When the countdown runs out, it tells the agent to install again and closes the window with
 * ExitCode.Continue through the callback from MainWindow. Dispose stops polling, and pending
 * refreshes see the nulled timer and stop.
 */
using JalviBex.Api;
using JalviBex.Tools;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses {
  using System.ComponentModel;
  using System.Security.Policy;

  internal sealed class MainViewModel : NotifyPropertyChangedBase, IDisposable {

    /// <summary>
    /// Provides localized strings from the appropriate .xaml dictionary.
    /// </summary>
    private LocalizationHelper _localizationHelper;
    private CosmosApi _cosmosApi;
    private ISettings _settings;
    private Timer _updateListTimer;
    /// <summary>
    /// Deadline of the auto-continue countdown; DateTime.MinValue means no countdown is running.
    /// </summary>
    private DateTime _timeToAutoContinueInstallation = DateTime.MinValue;
    private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    
    public ObservableCollection<PendingUpdate> PendingUpdates { get; } = new ObservableCollection<PendingUpdate>();

    /// <summary>
    /// The text depends on state, checked in this order: blocking processes listed, first poll not
    /// yet finished, nothing blocking. If a resource is missing, the fallback is a marker character
    /// followed by a name, so the gap shows in the window.
    /// </summary>
    public string Message {
      get {
        if(PendingUpdates.Count > 0) {
          return _localizationHelper.GetLocalization("Message", string.Format("{0}Message", '\u25BA'));
        }

        if (IsReady == false) {
          return _localizationHelper.GetLocalization("CollectingInformationMessage", string.Format("{0}CollectingInformationMessage", '\u25BA'));
        }

        return _localizationHelper.GetLocalization("NoPendingUpdatesMessage", string.Format("{0}NoPendingUpdates", '\u25BA'));
      }
    }

    private int _delayToContinueAutoInstallation;
    public int DelayToContinueAutoInstallation
    {
        get { return _delayToContinueAutoInstallation; }
        set
        {
            Set(ref _delayToContinueAutoInstallation, value);
        }
    }
    /// <summary>
    /// This is computed, so each refresh re-announces it by hand at the end. It is enabled only
    /// after the first poll has finished and nothing blocks.
    /// </summary>
    public bool ContinueButtonEnabled => PendingUpdates.Count == 0 && IsReady;

    private readonly Action<ExitCode> _closeWindow;
    bool _isReady;

    public bool IsReady {
      get => _isReady;
      set {
        Set(ref _isReady, value, null, nameof(IsReady));
      }
    }
    public MainViewModel(LocalizationHelper localizationHelper, Action<ExitCode> close) {
      this._cosmosApi = new CosmosApi(CosmosScope.System, "SwupBlockingProcessesUI");
      this._settings = new CachingSettingsApi(this._cosmosApi, true);

      _localizationHelper = localizationHelper;
      SubscribeToCosmos(_settings);

      // A due time of 0 makes the first poll start at once; the callback runs on a pool thread.
      _updateListTimer = new Timer(UpdatePendingUpdatesPeriodically, null, 0, 500);

      if(close == null) {
        throw new ArgumentNullException(nameof(close));
      }

      this._closeWindow = close;
    }

    private void UpdatePendingUpdatesPeriodically(Object state) {
      // Ticks arrive on a pool thread, so the refresh is queued on the dispatcher, where the bound
      // collection may be changed. After Dispose the null timer stops further queuing.
      if(_updateListTimer != null) {
        Application.Current.Dispatcher.BeginInvoke(new Action(UpdatePendingUpdates));
      }

    }

    void SubscribeToCosmos(ISettings settings) {
      // Both settings share one handler, which ignores the changed value and just queues a refresh
      // on the UI thread.
      var settingsChangedHandler = new SettingChangedHandler(_ => Application.Current.Dispatcher.BeginInvoke(new Action(UpdatePendingUpdates)));
      settings.Subscribe(Constants.Cosmos.UpdatesBlockedByRunningProcesses, settingsChangedHandler);
      settings.Subscribe(Constants.Cosmos.MissingUpdates, settingsChangedHandler);
    }

    /// <summary>
    /// Compares by position, so the same entries in another order count as a change; a difference
    /// in length counts as a change at once.
    /// </summary>
    bool IsPendingUpdatesListChanged(IEnumerable<PendingUpdate> newUpdates, IEnumerable<PendingUpdate> oldUpdates) {
      if (newUpdates.Count()!= oldUpdates.Count()) {
        return true;
      }

      for (int i = 0; i<newUpdates.Count(); i++)
      {
        var newItem = newUpdates.ElementAt(i);
        var oldItem = oldUpdates.ElementAt(i);
        if (newItem.Equals(oldItem) == false)
        {
          return true;
        }
      }

      return false;
    }

        /// <summary>
        /// Sends a control message to the SWUP-agent in order to install the updates again.
        /// </summary>
        public string ProceedWithInstallations()
        {
            // The request runs on a pool thread, and the caller blocks on Result until the agent
            // answers or the one-minute IPC timeout passes. The raw reply string is returned for
            // logging.
            var agentApi = new AgentApi();
            var t = Task.Run(async () => { 
                var response = await agentApi.InstallBlockedUpdates();
                return response; 
            });
            return t.Result;
        }


        async void UpdatePendingUpdates()
    {
      try
      {
        var agentApi = new AgentApi();
        // ConfigureAwait(true) brings the rest of the method back to the dispatcher thread, which
        // the collection and property changes below need.
        var blockingProcesses = await agentApi.GetBlockingProcesses().ConfigureAwait(true);
        // The window may have closed (and disposed this view model) while the request was pending.
        if (_updateListTimer == null)
        {
          return;
        }
        // A null reply from the agent yields an empty list here, which is handled the same as
        // having no blocking processes.
        var newPendingUpdates = CreatePendingUpdates(blockingProcesses);

        if (IsPendingUpdatesListChanged(newPendingUpdates, PendingUpdates) == true)
        {
          var oldPendingUpdates = this.PendingUpdates.ToList();

          PendingUpdates.Clear();
          foreach (var update in newPendingUpdates)
          {
            // Stored entries are clones, each with its own icon loaded afresh from the process
            // file name.
            PendingUpdates.Add(update.Clone());
          }

          RaisePropertyChanged(nameof(PendingUpdates));

          LogPendingUpdatesChanges(oldPendingUpdates, PendingUpdates);
          // Any change to the list cancels a running countdown, so it restarts from the full delay
          // the next time the list is empty.
          _timeToAutoContinueInstallation = DateTime.MinValue;
        }

        // All updates has been installed and no blocking processes remain.
        if(newPendingUpdates.Count() == 0)
        {
            if (_timeToAutoContinueInstallation == DateTime.MinValue)
            {
                // The deadline is fixed once, on the first empty poll; later polls only recompute
                // the remaining seconds. Example: with the delay setting at 300, the deadline is
                // now + 300 s, a poll 120 s later shows 180, and the first poll at or past 300 s
                // continues.
                _timeToAutoContinueInstallation =
                DateTime.Now.AddSeconds(_cosmosApi.GetValue<int>(Constants.Cosmos.DelayBeforeAutoInstall, Constants.DefaultDelayBeforeAutoInstallation));
            }

            DelayToContinueAutoInstallation = (int)(_timeToAutoContinueInstallation - DateTime.Now).TotalSeconds;
            // At zero the agent is told to install again and the window closes with Continue; the
            // displayed delay is clamped so it never goes negative.
            if (DelayToContinueAutoInstallation <= 0)
            {
                DelayToContinueAutoInstallation = 0;
                var resp = ProceedWithInstallations();
                _logger.Info("Installation of updates continued automatically, IPC response: "+resp);
                _closeWindow?.Invoke(ExitCode.Continue);
            }
        }

        // Reached only when the poll succeeded; a failed poll leaves IsReady and the messages as
        // they were.
        IsReady = true;
        RaisePropertyChanged(nameof(Message));
        RaisePropertyChanged(nameof(ContinueButtonEnabled));
      } catch(Exception ex)
      {
        // Any failure, including an agent timeout, is only logged at Debug level, and the next
        // tick tries again.
        _logger.Debug("Cannot obtain a list of pending updates. Details: "+ex.Message);
      }
      
    }

    IEnumerable<PendingUpdate> CreatePendingUpdates(BlockingProcessesIpcMessage blockingProcesses)
    {
      var pendingUpdates = new List<PendingUpdate>();
      if (blockingProcesses != null && blockingProcesses.Data != null)
      {
        foreach (var blockingProcess in blockingProcesses.Data)
        {
          // The window title is looked up live from the process id; an empty string means no
          // visible unowned window was found.
          var windowTitle = WindowHelper.GetWindowTitle(blockingProcess.ProcessId);
          pendingUpdates.Add(new PendingUpdate(blockingProcess.UpdateName, windowTitle, blockingProcess.Filename, blockingProcess.Description, blockingProcess.ProductName));
        }
      }

      return pendingUpdates;
    }

    void LogPendingUpdatesChanges(IEnumerable<PendingUpdate> oldValue, IEnumerable<PendingUpdate> newValue)
    {
      // Except relies on PendingUpdate's Equals and GetHashCode and also drops duplicates, so each
      // differing entry is logged once.
      var newUpdateProcesses = newValue.Except(oldValue);
      var staleUpdateProcesses = oldValue.Except(newValue);

      if (newUpdateProcesses.Any())
      {
        _logger.Info("New processes are blocking pending updates:");
        foreach (var newUpdateEntry in newUpdateProcesses)
        {
          _logger.Info($"Update: {newUpdateEntry.UpdateName}, process path: {newUpdateEntry.ProcessName}");
        }
      }

      if (staleUpdateProcesses.Any())
      {
        _logger.Info("Old processes which are not blocking pending updates anymore:");
        foreach (var staleEntry in staleUpdateProcesses)
        {
          _logger.Info($"Update: {staleEntry.UpdateName}, process path: {staleEntry.ProcessName}");
        }
      }
    }

    public void Dispose()
    {
      // The pending refresh and the tick handler both check for a null timer to stop working after
      // the window closes.
      if(_updateListTimer != null)
      {
        _updateListTimer.Dispose();
        _updateListTimer = null; 
      }
      if(_cosmosApi != null)
      {
        _cosmosApi.Dispose();
        _cosmosApi = null;
      }
    }
  }

  /// <summary>
  /// One row of the window: the update name, the blocking process's file, its product, description,
  /// current window title and icon.
  /// </summary>
  class PendingUpdate
  {
    public PendingUpdate(string updateName, string windowTitle, string processName, string description, string productName)
    {
      Icon = Helpers.GetIcon(processName, useSmallIcon: false);
      UpdateName = updateName;
      WindowTitle = windowTitle;
      ProcessName = processName;
      ProductName = productName;
      Description = description;
    }

    PendingUpdate() { }

    public PendingUpdate Clone()
    {
      var pendingUpdate = new PendingUpdate()
      {
        Icon = Helpers.GetIcon(ProcessName, useSmallIcon: false),
        UpdateName = UpdateName,
        WindowTitle = WindowTitle,
        ProcessName = ProcessName,
        ProductName = ProductName,
        Description = Description
      };

      return pendingUpdate;
    }

    public bool Equals(PendingUpdate p)
    {
      if (p == null) return false;
      if (System.Object.ReferenceEquals(this, p)) return true;
      if (this.GetType() != p.GetType()) return false;
      // Equality compares the five text fields and ignores Icon, so a clone equals its source.
      return (UpdateName == p.UpdateName) && (WindowTitle == p.WindowTitle) && (ProcessName == p.ProcessName) && (ProductName == p.ProductName) && (Description == p.Description);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as PendingUpdate);
    }

    public override int GetHashCode()
    {
      // Hashes only two of the fields that Equals compares, so equal entries still get equal
      // hashes.
      return (UpdateName ?? "").GetHashCode() ^ (ProcessName ?? "").GetHashCode();
    }


    public System.Windows.Media.ImageSource Icon { get; set; }
    public string UpdateName { get; set; }
    public string ProductName {get; set; }
    public string ProcessName { get; set; }
    public string Description { get; set; }
    public string WindowTitle { get; set; }

    public bool IsProductNameVisible => ProductName.Trim().Length > 0;
    public bool IsWindowTitleVisible => WindowTitle.Trim().Length > 0; 
  }
}
