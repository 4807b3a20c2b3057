/*
 * Periodically calls Refresh on a fixed set of refreshables from a thread-pool timer. The timer is
 * armed as one-shot and re-armed only after a round finishes, so rounds never overlap. Each delay
 * is read fresh from a setting in whole seconds. Dispose stops the timer and waits briefly for a
 * running round to end.
 */
using System;
using System.Threading;
using JalviBex.Api;
using NLog;

namespace JalviBex.UI.AppFileControl
{
    internal class RefreshablesManager : IDisposable
    {
        public RefreshablesManager(ISettings cosmosSettings, string refreshPeriodSettingName, TimeSpan defaultRefreshPeriod, params IRefreshable[] refreshables)
        {
            _cosmosSettings = cosmosSettings;
            _refreshPeriodSettingName = refreshPeriodSettingName;
            _defaultRefreshPeriod = defaultRefreshPeriod;
            _refreshables = refreshables;
            // The timer is created without a due time and first fires only after SetUpOneShotTimer
            // arms it.
            _timer = new Timer(TimerCallback);

            SetUpOneShotTimer();
        }

        public void Dispose()
        {
            using (var waitHandle = new ManualResetEvent(false))
            {
                // Dispose(WaitHandle) returns false if the timer was already disposed. Otherwise
                // the handle is signaled once pending callbacks complete, and the wait gives up
                // after three seconds.
                if (_timer.Dispose(waitHandle))
                {
                    if (!waitHandle.WaitOne(_disposeTimeout))
                        _logger.Error("Timed out waiting for timer to release");
                }
                else
                {
                    _logger.Warn("_timer.Dispose failed");
                }
            }
        }

        private void TimerCallback(object state)
        {
            try
            {
                // The loop sits inside the try, so one failing refreshable stops the rest of that
                // round; the next round is still scheduled in finally.
                foreach (var refreshable in _refreshables)
                    refreshable.Refresh();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Refresh failed");
            }
            finally
            {
                try
                {
                    // Once Dispose has run, Change throws ObjectDisposedException, which ends the
                    // cycle quietly.
                    SetUpOneShotTimer();
                }
                catch (ObjectDisposedException)
                {
                    // Skip
                }
            }
        }

        private void SetUpOneShotTimer()
        {
            _timer.Change(GetRefreshPeriod(), Timeout.InfiniteTimeSpan);
        }

        private TimeSpan GetRefreshPeriod()
        {
            // The default is truncated to whole seconds, so 90.5 seconds becomes 90. A value of 0
            // re-runs the refresh right after each round.
            var refreshPeriod = _cosmosSettings.GetValue(_refreshPeriodSettingName, (int)_defaultRefreshPeriod.TotalSeconds);
            return TimeSpan.FromSeconds(refreshPeriod);
        }

        private readonly Timer _timer;
        private readonly ISettings _cosmosSettings;
        private readonly string _refreshPeriodSettingName;
        private readonly TimeSpan _defaultRefreshPeriod;
        private readonly IRefreshable[] _refreshables;
        private readonly TimeSpan _disposeTimeout = TimeSpan.FromSeconds(3);
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
