/*
 * Polls the machine's running process names on a WPF dispatcher timer and raises
 * OnProcessListChanged whenever the set of names differs from the previous poll. Each poll reduces
 * processes to distinct, trimmed, upper-case names, so only names starting or stopping matter, not
 * instance counts. Processes holds the last snapshot and is null until the first tick. That first
 * tick always raises the event, with a null OldProcessList.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using NLog;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses
{
    public class ProcessListWatcher
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public class ProcessListEventArgs : EventArgs
        {
            public IEnumerable<string> OldProcessList { get; set; }
            public IEnumerable<string> NewProcessList { get; set; }
        }

        public delegate void ProcessListChanged(object sender, ProcessListEventArgs e);

        public event ProcessListChanged OnProcessListChanged;
        public IEnumerable<string> Processes { get; private set; }
        private DispatcherTimer _timer;
        /// <summary>
        /// Binds the timer to Application.Current's dispatcher, so a WPF application must exist,
        /// and ticks and event handlers run on its UI thread.
        /// </summary>
        public ProcessListWatcher(TimeSpan period)
        {
            _timer = new DispatcherTimer(period, DispatcherPriority.Normal,
                (sender, args) => { UpdateProcesses(); },
                Application.Current.Dispatcher
            );
        }
        private void UpdateProcesses()
        {
            // ToUpper plus Distinct mean two instances of one program, or names differing only in
            // case, count once.
            var currentProcesses = Process.GetProcesses().OrderBy(process => process.ProcessName).Select(process => process.ProcessName.Trim().ToUpper()).Distinct().ToList();

            // are the process lists different? only notify about listchanges if previous list has been already queried.
            IEnumerable<string> deltaOldMinusNew = null, deltaNewMinusOld = null;
            if (Processes != null)
            {
                deltaOldMinusNew = currentProcesses.Except(Processes);
                deltaNewMinusOld = Processes.Except(currentProcesses);
            }
            // Except is lazy; Count runs it here. Example: previous {A,B}, current {B,C} gives one
            // name each way, so the event fires.
            if (Processes == null || (deltaOldMinusNew != null && deltaOldMinusNew.Count() > 0) ||
                (deltaNewMinusOld != null && deltaNewMinusOld.Count() > 0))
            {
                // Raise an event about the change
                OnProcessListChanged?.Invoke(this, new ProcessListEventArgs() 
                    {
                        OldProcessList = Processes,
                        NewProcessList = currentProcesses
                    });
            }
            // Update process list
            Processes = currentProcesses;
        }
    }

}
