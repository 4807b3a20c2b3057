/*
 * Keeps the shared state of one scan-and-clean run: progress percentages, counters, the infection
 * list and the exclusions split off from it. Setting ScanningPercentage, CleaningPercentage or
 * ScanningStoppedByUser stores the value and then raises the matching handler, so pages learn of
 * changes by subscribing. Setting CleaningProgress copies its counts into the Cleaning* counters
 * at once. PrepareExclusions turns "exclude" actions into "none", so it must run before
 * IsCleaningNeeded for that check to ignore excluded items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Newtonsoft.Json;
using NLog;


namespace JalviBex.ScanWizard
{
    /// <summary>
    /// Arguments for ProgressChanged. Infections is true when InfectionsCount was non-zero at the
    /// moment the percentage was set.
    /// </summary>
    public class ScanningProgessEventArgs : EventArgs
    {
        public UInt32 Percentage { get; set; }
        public bool Infections { get; set; }
    }

    public class CleaningProgessEventArgs : EventArgs
    {
        public UInt32 Percentage { get; set; }
    }

    public class ScanningStoppedEventArgs : EventArgs
    {
        public bool Stopped { get; set; }
    }

    public class ScanningTaskData
    {
        // Counters 
        private UInt32 _scanningPercentage;
        private UInt32 _cleaningPercentage;
        private CleanProgress _cleaningProgress;
        private bool _scanningStopped;

        public bool IsCleaningNeeded()
        {
            // True when at least one infection has an action other than "exclude" or "none". For
            // example, actions {none, quarantine} give true, while {exclude, none} give false.
            return Infections.Where(c => c.DefaultAction != "exclude" && c.DefaultAction != "none").ToList().Count > 0;
        }
        public void MarkAllSkipped()
        {
            foreach (var _infectionData in Infections)
            {
                _infectionData.DefaultAction = "none";
            }
        }
        /// <summary>
        /// Static, so it works on the app-wide ScanTaskData rather than on any instance it might be
        /// reached through.
        /// </summary>
        public static void EraseExcludeActions()
        {
            foreach (Infection infection in (Application.Current as App).ScanTaskData.Infections)
            {
                infection.EraseExcludeAction();
            } //foreach
        }
        public void PrepareExclusions()
        {
            // Reset first so a repeated call never keeps exclusions from an earlier pass.
            Exclusions = null;
            var exclusionList = new List<Infection>();
            foreach (var infection in Infections)
            {
                if (infection.DefaultAction == "exclude")
                {
                    // The copy keeps its "exclude" action, and the original is then set to "none"
                    // so IsCleaningNeeded no longer counts it.
                    exclusionList.Add(infection.DeepCopy());
                    infection.DefaultAction = "none";
                }
            }
            // Exclusions stays null rather than empty when nothing was excluded, so readers must
            // check for null.
            if (exclusionList.Count > 0)
            {
                Exclusions = exclusionList;
            }
        }

        //Scanning progress percent
        public UInt32 ScanningPercentage
        {
            get { return _scanningPercentage; }
            set
            {
                _scanningPercentage = value;
                // The Infections flag reads InfectionsCount at this moment, so set the count
                // before the percentage if the flag is to be current.
                ProgressChanged?.Invoke(this, new ScanningProgessEventArgs()
                {
                    Percentage = value,
                    Infections = InfectionsCount != 0
                });
            }
        }
        // CleaningPorgress percent
        public UInt32 CleaningPercentage
        {
            get { return _cleaningPercentage; }
            set
            {
                _cleaningPercentage = value;
                CleaningChanged?.Invoke(this, new CleaningProgessEventArgs
                {
                    Percentage = value
                });
            }
        }

        //Scanning progress itmes
        public UInt32 TotalFileCount { get; set; }            // Total number of files
        public UInt32 InfectionsCount { get; set; }
        public string DisplayPercentageStr { get; set; }      // Current percentage to be displayed
        public string CurrentFileNameAndPIDStr { get; set; }  // Current file name and PID being scanned
        public List<Infection> Infections { get; set; }       // List of infections
        public List<Infection> Exclusions { get; private set; } = null; // List of exclusions
        //Cleaning progress itmes
        public CleanProgress CleaningProgress
        {
            get { return _cleaningProgress; }
            set
            {
                // Counters are refreshed inside the setter, and the update reads the value's
                // fields, so the value must not be null.
                _cleaningProgress = value;
                // Update counters
                UpdateCleaningCountersFromProgress();
            }
        }
        public CleanEnd CleaningResult { get; set; }     
        public string CleaningPercentageStr { get; set; }   
        public UInt32 CleaningCleaned { get; set; }
        public UInt32 CleaningFailed { get; set; }
        public UInt32 CleaningProcessed { get; set; }
        public UInt32 CleaningTotal { get; set; }
        public bool RebootNeeded { get; set; }
        public bool HandlingWasSkipped { get; set; }

        public void UpdateCleaningCountersFromProgress()
        {
            // Convert.ToUInt32 throws OverflowException for a negative count, such as a failed
            // value of -1.
            CleaningCleaned = Convert.ToUInt32(CleaningProgress.Cleaned);
            CleaningFailed = Convert.ToUInt32(CleaningProgress.Failed);
            CleaningProcessed = Convert.ToUInt32(CleaningProgress.Processed);
            CleaningTotal = Convert.ToUInt32(CleaningProgress.Total);
        }

        public bool ScanningStoppedByUser
        {
            get { return _scanningStopped; }
            set
            {
                _scanningStopped = value;
                ScanningStopped?.Invoke(this, new ScanningStoppedEventArgs() { Stopped = value });
            }
        }

        public bool IncompleClean { set; get; }
        public bool IncompleteScan{ set; get; }


        /// <summary>
        /// These handlers are settable delegate properties, not events: assigning with = replaces
        /// every earlier subscriber, while += adds one.
        /// </summary>
        public EventHandler<ScanningProgessEventArgs> ProgressChanged { get; set; }
        public EventHandler<CleaningProgessEventArgs> CleaningChanged { get; set; }
        public EventHandler<ScanningStoppedEventArgs> ScanningStopped { get; set; }
    }
}
