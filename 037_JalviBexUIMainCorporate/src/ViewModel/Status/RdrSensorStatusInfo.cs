/*
 * Reports whether the sensor is operational by comparing its configured activated and enabled
 * flags with the status values reported back, plus a reported connected flag. UpdateStatus is a
 * decision chain. A sensor configured off is a warning, and a sensor whose reported flags match
 * its configuration is judged by its connection state. Any mismatch or missing report is shown as
 * not yet available. Each branch sets severity, image, message and the overall product status. The
 * protected Activated and Enabled flags are reused by SensorStatusInfo.
 */
using JalviBex.Api;
using System;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public class RdrSensorStatusInfo : SettingBasedStatusInfo
    {
        public static readonly MessageId Operational = MessageId.Operational;
        public static readonly MessageId NotOperational = MessageId.NotOperational;        
        public static readonly MessageId NotAvailable = MessageId.NotAvailable;
        private const string _sensorSettingName = "windows.sensor";
        private const string _sensorStatusSettingName = "status.windows.sensor";
        private const string _automationId = "MainUI.StatusDetails.SensorStatus";
        private static readonly string _activatedSettingName = "windows.sensor.activated";
        private static readonly string _enabledSettingName = "windows.sensor.enabled";
        private static readonly string _activatedStatusSettingName = "status.windows.sensor.activated";
        private static readonly string _enabledStatusSettingName = "status.windows.sensor.enabled";
        private static readonly string _connectedStatusSettingName = "status.windows.sensor.connected";

        public RdrSensorStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
            // Registers the sensor configuration and sensor status names, which are the prefixes
            // of each setting read below.
            SubscribeForChanges(_sensorSettingName);
            SubscribeForChanges(_sensorStatusSettingName);
        }

        protected bool Activated
        {
            get { return Settings.GetValue<bool>(_activatedSettingName); }
        }

        protected bool Enabled
        {
            get { return Settings.GetValue<bool>(_enabledSettingName); }
        }

        /// <summary>
        /// Nullable, so a missing report is null; null never equals the configured bool, and so it
        /// leads to the not-available branch.
        /// </summary>
        private bool? ActivatedStatus
        {
            get { return Settings.GetValue<bool?>(_activatedStatusSettingName); }
        }

        private bool? EnabledStatus
        {
            get { return Settings.GetValue<bool?>(_enabledStatusSettingName); }
        }

        private bool? ConnectedStatus
        {
            get { return Settings.GetValue<bool?>(_connectedStatusSettingName); }
        }

        protected override void UpdateStatus()
        {
            Visibility = Visibility.Visible;            
            // Configuration is checked first: if either flag is off, the sensor is reported as
            // disconnected without looking at any reported status.
            if (!Activated || !Enabled) 
            {
                Severity = StatusSeverity.Warning;
                Image = AquireImage(StatusImage.Warning);
                Message = GetMessage(NotOperational);
                MainStatus = RdrProductStatus.SensorsDisconnected;
            }
            else if(Activated == ActivatedStatus && Enabled == EnabledStatus)
            {
                if (EnabledStatus == false)
                {
                    Severity = StatusSeverity.Warning;
                    Image = AquireImage(StatusImage.Warning);
                    Message = GetMessage(NotOperational);
                    MainStatus = RdrProductStatus.SensorsDisconnected;
                }
                else
                {
                    // Reached when both flags are configured on and reported on. For example,
                    // activated true/true and enabled true/true with connected null gives
                    // NotAvailable and an Unknown product status.
                    if (ConnectedStatus == null)
                    {
                        Severity = StatusSeverity.Information;
                        Image = AquireImage(StatusImage.Progress);
                        Message = GetMessage(NotAvailable);
                        MainStatus = RdrProductStatus.Unknown;
                    }
                    else
                    {
                        // A reported false connection gives a warning with SensorsDisconnected;
                        // only a reported true gives Operational and OK.
                        if (ConnectedStatus == false)
                        {
                            Severity = StatusSeverity.Warning;
                            Image = AquireImage(StatusImage.Warning);
                            Message = GetMessage(NotOperational);
                            MainStatus = RdrProductStatus.SensorsDisconnected;
                        }
                        else
                        {
                            Severity = StatusSeverity.Success;
                            Image = AquireImage(StatusImage.Success);
                            Message = GetMessage(Operational);
                            MainStatus = RdrProductStatus.OK;
                        }
                    }
                }
            }
            else
            {
                // Reached when a reported flag differs from its configured value or is missing,
                // for example configured enabled true but reported enabled null. That state is
                // shown as pending, with the progress image.
                Severity = StatusSeverity.Information;
                Image = AquireImage(StatusImage.Progress);
                Message = GetMessage(NotAvailable);
                MainStatus = RdrProductStatus.Unknown;
            }   
        }

        public enum MessageId
        {
            Operational,
            NotOperational,
            NotAvailable
        }
    }
}
