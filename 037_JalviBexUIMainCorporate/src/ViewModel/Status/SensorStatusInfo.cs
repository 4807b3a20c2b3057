/*
 * Sensor status entry that is hidden while the product status is Expired or ExpiredAndDisabled, or
 * while the sensor is configured off, and otherwise defers to RdrSensorStatusInfo. The early
 * returns set only Visibility, so the other display values stay as last set.
 */
using JalviBex.Api;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public sealed class SensorStatusInfo: RdrSensorStatusInfo
    {
        private ProductStatus? Status
        {
            get
            {
                return Tools.GetProductStatus(Settings);
            }
        }

        public SensorStatusInfo(ISettings settings) : base(settings)
        {
            SubscribeForChanges("status.windows.av.computer_security_protection_status");
        }

        protected override void UpdateStatus()
        {
            if (Status == ProductStatus.Expired || Status == ProductStatus.ExpiredAndDisabled)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            // Because of this check, the base class's configured-off warning branch never runs
            // through this subclass.
            if (!Activated || !Enabled)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            base.UpdateStatus();
        }
    }
}
