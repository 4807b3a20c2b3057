/*
 * Asks the user through a modal popup whether to exclude the scan's findings and runs an Excluder
 * when they agree. When HandleInfections returns true, raising Done is left to the excluder's
 * ExcludeDone event; otherwise Done is raised at once with Result false. A true result makes the
 * serialised exclusions go to the scan API's removal results.
 */
using Newtonsoft.Json;
using JalviBex.ScanWizard.View;
using System;
using System.Windows;

namespace JalviBex.ScanWizard
{
    public class ExclusionHandler
    {
        static private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public event EventHandler<ExcludeEventArgs> Done;

        private static ScanningTaskData ScanTaskData { get { return ((App)Application.Current).ScanTaskData; } }

        public void Execute()
        {
            bool dooneexclusion = false;

            if (ScanTaskData.Exclusions != null)
            {
                var showPopup = ShowPopup();
                // A null dialog result is treated like acceptance; only an explicit false skips
                // the exclusion.
                if (showPopup ?? true)
                {
                    using (var excluder = CreateExcluder())
                    {
                        excluder.ExcludeDone += Excluder_ExcludeDone;
                        var handling = excluder.HandleInfections();
                        if (handling)
                            dooneexclusion = true;
                    }
                }
            }
            if (dooneexclusion == false)
            {
                FinalizeExclusion(false);
                Done?.Invoke(this, new ExcludeEventArgs() { Result = false });
            }
        }

        protected virtual Excluder CreateExcluder()
        {
            return new Excluder();
        }

        protected virtual bool? ShowPopup()
        {
            var popup = new ExclusionPopup
            {
                Owner = Application.Current.MainWindow
            };
            return popup.ShowDialog();
        }

        private void Excluder_ExcludeDone(object sender, ExcludeEventArgs e)
        {
            _logger.Info($"Exclude done is {e.Result}");
            FinalizeExclusion(e.Result);
            Done?.Invoke(this, e);
        }

        /// <summary>
        /// Only a successful result with existing exclusions sends the JSON of
        /// ScanTaskData.Exclusions, so a false result leaves the removal results unchanged.
        /// </summary>
        private void FinalizeExclusion(bool result)
        {
            if (result && ScanTaskData.Exclusions != null)
            {
                var infections = JsonConvert.SerializeObject(ScanTaskData.Exclusions);
                UpdateRemovalResults(infections);
            }
        }
        /// <summary>
        /// Virtual, so a subclass can replace the call into the app's scan API.
        /// </summary>
        protected virtual void UpdateRemovalResults(string infections)
        {
            _logger.Debug("Updated exclusions: " + infections);
            ((App)Application.Current).ScanAPI.UpdateRemovalResults(infections);
        }
    }
}
