/*
 * Sends named triggers over a CUIF connection, one announcing a new report to the main GUI and one
 * showing the action center; each trigger opens its own connection and disposes it afterward.
 */
using JalviBex.Api;

namespace JalviBex.ScanWizard
{
    public class CuifGuiNotifier
    {
        private const string _reportCreatedTrigger = @"@AntiVirus\Reports\Triggers:report_created";
        private const string _actionCenterTrigger = @"@ActionCenter\Triggers:show_ac";

        public virtual void NotifyMainGuiOfNewReport()
        {
            TriggerWithCuifApi(_reportCreatedTrigger);
        }

        public virtual void TriggerActionCenter()
        {
            TriggerWithCuifApi(_actionCenterTrigger);
        }

        protected void TriggerWithCuifApi(string triggerName)
        {
            // The using block disposes the connection even if Trigger throws.
            using (CuifApiBase cuifApi = CreateCuifApi())
            {
                cuifApi.Trigger(triggerName);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply a different API instance.
        /// </summary>
        protected virtual CuifApiBase CreateCuifApi()
        {
            return CuifApi.CreateAnonymousDataPeer(CuifApi.CuifApi_SameSession);
        }
    }
}
