/*
 * Builds the live main window state from product settings. Most getters recompute from `Settings`
 * on every read instead of caching. The constructor subscribes to the keys each getter depends on
 * and raises PropertyChanged so that bindings read the getters again. Status, severity and
 * protection-on are chained: unload status overrides the stored product status, and severity and
 * protection-on are both derived from that result. The constructor also fills `Statuses` with ten
 * status items, which `Dispose` releases. Turning protection on works by incrementing a counter
 * setting through a separately opened settings session.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JalviBex.Api;
using JalviBex.Latebound;
using JalviBex.Wpf.Commands;
using NLog;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    /// <summary>
    /// Base main window data context.
    /// </summary>
    internal sealed class MainWindowViewModel : BaseMainWindowViewModel
    {
        #region Variables and properties

        private const string _partnerSettingsSettingName = @"common.partner_settings";
        private const string _allowUserToUnloadProductSettingName = @"windows.general_settings.allow_user_to_unload_products";
        private const string _sampleSumbmissionEnabledSettingName = @"windows.submit_sample.enabled";
        private const string _sampleSumbmissionUrlSettingName = @"windows.submit_sample.url";
        private const string _softwareUpdaterActivatedlSettingName = @"windows.software_updater.activated";
        private const string _softwareUpdaterEnabledSettingName = @"windows.software_updater.enabled";
        private const string _softwareUpdaterUIEnabledSettingName = @"windows.software_updater.patch_management_ui.enabled";
        /// <summary>
        /// Counter key written only by `TriggerTurnOnProtection`, never read by a getter.
        /// </summary>
        private const string _computerSecurityTurnOnProtectionTriggerName = @"windows.computer_security.internal.triggers.protection_turn_on";
        private const string _computerSecurityUnloadStatusSettingName = @"windows.computer_security.internal.unload_status";
        private const string _subscriptionsDisableNagging = @"windows.secl.subscriptions.disable_nagging";
        private const string _subscriptionsRemindPeriod = @"windows.secl.subscriptions.remind_period";
        private const string _subscriptionsExpirationDate = @"status.windows.secl.subscription.expiration";
        /// <summary>
        /// Prefix that marks the partner logo value as inline base64 PNG data; any other value is
        /// treated as an absolute URL.
        /// </summary>
        private const string _imageMarker = @"data:image/png;base64,";

        /// <summary>
        /// Created on first read of `TurnOnAvCommand` and reused afterwards.
        /// </summary>
        private ICommand _turnOnAvCommand;
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor.

        /// <summary>
        /// Initializes an instance from <see cref="ISettings"/>.
        /// </summary>
        public MainWindowViewModel(ISettings settings) : base(settings)
        {
            // These three getters compute from settings and have no backing field, so they are
            // re-notified whenever the protection status key changes.
            SubscribeForSettingChanges(@"status.windows.av.computer_security_protection_status", (setting) =>
            {
                RaisePropertyChanged("IsProtectionTurnedOn");
                RaisePropertyChanged("CurrentStatus");
                RaisePropertyChanged("StatusSeverity");
            });

            // Logo and URL both come from one JSON value, so one change re-notifies both.
            SubscribeForSettingChanges(_partnerSettingsSettingName, (setting) =>
            {
                RaisePropertyChanged("PartnerLogo");
                RaisePropertyChanged("PartnerUrl");
            });

            SubscribeForSettingChanges(_allowUserToUnloadProductSettingName, (setting) =>
            {
                RaisePropertyChanged("AllowUserToUnloadProduct");
            });

            SubscribeForSettingChanges(_sampleSumbmissionEnabledSettingName, (setting) =>
            {
                RaisePropertyChanged("IsSampleSubmissionEnabled");
            });

            SubscribeForSettingChanges(_sampleSumbmissionUrlSettingName, (setting) =>
            {
                RaisePropertyChanged("SampleSubmissionUrl");
            });

            SubscribeForSettingChanges(_softwareUpdaterActivatedlSettingName, (setting) =>
            {
                RaisePropertyChanged("IsSoftwareUpdaterActivated");
            });

            SubscribeForSettingChanges(_softwareUpdaterEnabledSettingName, (setting) =>
            {
                RaisePropertyChanged("IsSoftwareUpdaterEnabled");
            });

            SubscribeForSettingChanges(_softwareUpdaterUIEnabledSettingName, (setting) =>
            {
                RaisePropertyChanged("IsSoftwareUpdaterUIEnabled");
            });

            // Unload status is always re-notified, but the status properties are raised only
            // during a transition or when the status is not one of the two disabled states. For
            // example, with unload status On and CurrentStatus ProtectionDisabled, the condition
            // is false and nothing else is raised.
            SubscribeForSettingChanges(_computerSecurityUnloadStatusSettingName, (setting) =>
            {
                RaisePropertyChanged("ComputerProtectionUnloadStatus");
                if (ComputerProtectionUnloadStatus == UnloadStatus.TurningOff 
                    || ComputerProtectionUnloadStatus == UnloadStatus.TurningOn
                    || ((ProductStatus?)CurrentStatus != ProductStatus.ExpiredAndDisabled
                        && (ProductStatus?)CurrentStatus != ProductStatus.ProtectionDisabled))
                {
                    // Product status must be refreshed unless protection stays disabled
                    RaisePropertyChanged("IsProtectionTurnedOn");
                    RaisePropertyChanged("CurrentStatus");
                    RaisePropertyChanged("StatusSeverity");
                }
            });

            // One handler is shared by the three subscription keys, because each of them feeds the
            // sub-status calculation.
            var subStatusChangedHandler = new SettingChangedHandler(setting =>
            {
                UpdateSubStatus();
            });
            SubscribeForSettingChanges(_subscriptionsDisableNagging, subStatusChangedHandler);
            SubscribeForSettingChanges(_subscriptionsRemindPeriod, subStatusChangedHandler);
            SubscribeForSettingChanges(_subscriptionsExpirationDate, subStatusChangedHandler);

            // Computed once here so the sub-status is set before any of the three keys changes.
            UpdateSubStatus();

            // The order of these adds is the order of items in `Statuses`.
            Statuses.Add(new Status.CentrallyManagedStatusInfo(settings));
            Statuses.Add(new Status.MalwareProtectionStatusInfo(settings));
            Statuses.Add(new Status.BrowsingProtectionStatusInfo(settings));
            Statuses.Add(new Status.SensorStatusInfo(settings));
            Statuses.Add(new Status.UpdatesStatusInfo(settings));
            Statuses.Add(new Status.LicenseStatusInfo(settings));
            Statuses.Add(new Status.RadarStatusInfo(settings));
            // This item is built with the isolation-only flag set, unlike the other nine.
            Statuses.Add(new Status.NetworkIsolationStatusInfo(settings, showOnlyOnIsolation: true));
            Statuses.Add(new Status.NetworkLocationStatusInfo(settings));
            Statuses.Add(new Status.LicenseNotifierStatusInfo(settings));
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal: each status that implements IDisposable is disposed, then
            // the list is emptied before the base releases its own resources.
            if (disposing)
            {
                foreach (var status in Statuses)
                {
                    (status as IDisposable)?.Dispose();
                }

                Statuses.Clear();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Non-public members

        /// <summary>
        /// Read again from settings on every access; the default is null when the key has no value.
        /// </summary>
        private PartnerSettingsData PartnerSettings
        {
            get
            {
                return Settings.GetValue<PartnerSettingsData>(_partnerSettingsSettingName, null);
            }
        }

        #region JSON data stuff

        /// <summary>
        /// The JsonProperty attributes map the JSON field names onto these two properties.
        /// </summary>
        private class PartnerSettingsData
        {
            [Newtonsoft.Json.JsonProperty("icon_click_url")]
            public string Url { get; set; }

            [Newtonsoft.Json.JsonProperty("icon_png_data")]
            public string PngData { get; set; }
        }


        #endregion

        #endregion

        #region IMainWindowData implementation.

        /// <summary>
        /// Always <c>false</c>.
        /// </summary>
        public override bool IsDefaultContext => false;

        /// <summary>
        /// See <see cref="IMainWindowData.CurrentStatus"/>.
        /// </summary>
        public override object CurrentStatus
        {
            get 
            {
                // A transition in the unload status takes priority over the stored product status.
                // For example, TurningOn returns ProtectionTurningOn whatever the stored status
                // is.
                if (ComputerProtectionUnloadStatus == UnloadStatus.TurningOff)
                    return ProductStatus.ProtectionTurningOff;
                else if (ComputerProtectionUnloadStatus == UnloadStatus.TurningOn)
                    return ProductStatus.ProtectionTurningOn;
                else
                    return Tools.GetProductStatus(Settings);
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.StatusSeverity"/>.
        /// </summary>
        public override StatusSeverity StatusSeverity
        {
            get
            {
                // CurrentStatus is read once, so the switch sees one consistent value.
                object curStatus = CurrentStatus;

                if (curStatus is ProductStatus)
                {
                    switch ((ProductStatus)curStatus)
                    {
                        case ProductStatus.OK:
                            return StatusSeverity.Success;
                        case ProductStatus.Expired:
                            return StatusSeverity.Danger;
                        case ProductStatus.ExpiredAndDisabled:
                            // ExpiredAndDisabled maps to Unknown, not Danger, unlike
                            // ProtectionDisabled.
                            return StatusSeverity.Unknown;
                        case ProductStatus.RealTimeScanningDisabled:
                            return StatusSeverity.Danger;
                        case ProductStatus.FirewallDisabled:
                            return StatusSeverity.Warning;
                        case ProductStatus.Updating:
                            return StatusSeverity.Information;
                        case ProductStatus.UpdatesOld:
                            return StatusSeverity.Danger;
                        case ProductStatus.UpdatesVeryOld:
                            return StatusSeverity.Danger;
                        case ProductStatus.ProductMalfunction:
                            return StatusSeverity.Danger;
                        case ProductStatus.OsaMalfuction:
                            return StatusSeverity.Danger;
                        case ProductStatus.ProtectionDisabled:
                            return StatusSeverity.Danger;
                        case ProductStatus.BrowsingProtectionDisabled:
                            return StatusSeverity.Attention;
                        case ProductStatus.ProtectionTurningOn:
                            return StatusSeverity.Information;
                        case ProductStatus.ProtectionTurningOff:
                            return StatusSeverity.Information;
                    }
                }

                // Reached by any non-ProductStatus value, such as a string, and by any enum value
                // not listed above.
                return StatusSeverity.Information;
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.PartnerUrl"/>.
        /// </summary>
        public override Uri PartnerUrl
        {
            get
            {
                // A relative or malformed URL makes the Uri constructor throw; the exception is
                // logged and null is returned.
                try
                {
                    var partnerSettings = PartnerSettings;

                    if (partnerSettings == null || string.IsNullOrEmpty(partnerSettings.Url))
                        return null;

                    return new Uri(partnerSettings.Url, UriKind.Absolute);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to read partner url");

                    return null;
                }
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.IsProtectionTurnedOn"/>.
        /// </summary>
        public override bool? IsProtectionTurnedOn
        {
            get
            {
                // Both transition states count as off, so TurnOnAvCommand can execute during a
                // transition; a status that is not a ProductStatus counts as on.
                var status = CurrentStatus;
                if (status is ProductStatus)
                {
                    ProductStatus prodStatus = (ProductStatus)status;
                    return prodStatus != ProductStatus.ProtectionDisabled
                            && prodStatus != ProductStatus.ExpiredAndDisabled
                            && prodStatus != ProductStatus.ProtectionTurningOff
                            && prodStatus != ProductStatus.ProtectionTurningOn;
                }

                return true;
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.ComputerProtectionUnloadStatus"/>.
        /// </summary>
        public override UnloadStatus ComputerProtectionUnloadStatus
        {
            get
            {
                // Falls back to On when the setting has no value, which leaves the stored product
                // status in effect.
                return Settings.GetValue<UnloadStatus>(_computerSecurityUnloadStatusSettingName, UnloadStatus.On);
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.TurnOnAvCommand"/>.
        /// </summary>
        public override ICommand TurnOnAvCommand
        {
            get
            {
                // CanExecute is true when protection is off or unknown (null). The trigger's bool
                // result is ignored, so popups close even if the trigger fails.
                if (_turnOnAvCommand == null)
                {
                    _turnOnAvCommand = new RelayCommand(
                        (parameter) =>
                        {
                            TriggerTurnOnProtection();
                            ClosePopups();
                        },
                        (parameter) => !(IsProtectionTurnedOn == true));
                }

                return _turnOnAvCommand;
            }
        }

        /// <summary>
        /// Opens its own current-user settings session, named after the entry assembly, instead of
        /// using `Settings`. It reads the counter (0 if absent), writes back one more, and returns
        /// true. For example, a stored value of 4 becomes 5. Any exception is logged and false is
        /// returned.
        /// </summary>
        private static bool TriggerTurnOnProtection()
        {
            try
            {
                using (var cosmosApi = new CosmosApi(CosmosScope.CurrentUser, System.Reflection.Assembly.GetEntryAssembly().GetName().Name))
                {
                    SettingsApi settings = new SettingsApi(cosmosApi);
                    int triggerCounter = settings.GetValue<int>(_computerSecurityTurnOnProtectionTriggerName, 0);
                    triggerCounter++;
                    settings.SetValue<int>(_computerSecurityTurnOnProtectionTriggerName, triggerCounter);
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to trigger protection turning on");
            }

            return false;
        }

        /// <summary>
        /// See <see cref="IMainWindowData.IsSoftwareUpdaterActivated"/>.
        /// </summary>
        public override bool? IsSoftwareUpdaterActivated
        {
            // Null when the setting is absent; `CanShowSoftwareUpdaterUI` depends on that null.
            get { return Settings.GetValue<bool?>(_softwareUpdaterActivatedlSettingName, null); }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.IsSoftwareUpdaterEnabled"/>.
        /// </summary>
        public override bool? IsSoftwareUpdaterEnabled
        {
            get { return Settings.GetValue<bool?>(_softwareUpdaterEnabledSettingName, null); }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.IsSoftwareUpdaterUIEnabled"/>.
        /// </summary>
        public override bool? IsSoftwareUpdaterUIEnabled
        {
            get { return Settings.GetValue<bool?>(_softwareUpdaterUIEnabledSettingName, null); }
        }

        /// <summary>
        /// Returns <c>true</c> if software updater UI can be shown.
        /// </summary>
        public override bool? CanShowSoftwareUpdaterUI
        {
            get
            {
                // Unknown if either input is unknown; otherwise both must be true. For example, UI
                // enabled true with activated null gives null, and true with false gives false.
                if (!IsSoftwareUpdaterUIEnabled.HasValue || !IsSoftwareUpdaterActivated.HasValue)
                    return null;

                return (IsSoftwareUpdaterUIEnabled.Value && IsSoftwareUpdaterActivated.Value);
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.AllowUserToUnloadProduct"/>.
        /// </summary>
        public override bool AllowUserToUnloadProduct
        {
            // Defaults to false, so users cannot unload the product unless the setting allows it.
            get { return Settings.GetValue<bool>(_allowUserToUnloadProductSettingName, false); }
        }

        /// <summary>
        /// Returns <c>true</c> when sample submission is enabled.
        /// </summary>
        public override bool IsSampleSubmissionEnabled
        {
            // Defaults to false when the setting is absent.
            get { return Settings.GetValue<bool>(_sampleSumbmissionEnabledSettingName, false); }
        }

        /// <summary>
        /// Always <c>true</c>.
        /// </summary>
        public override bool IsButtonPanelVisible => true;

        /// <summary>
        /// Returns UI to which user arrives after clicking 'Send a sample...' command.
        /// </summary>
        public override Uri SampleSubmissionUrl
        {
            get
            {
                // Null unless the read and parse succeed; any exception is logged instead of
                // propagating to the binding.
                Uri result = null;

                try
                {
                    // The single-argument Uri constructor accepts only absolute URIs or file
                    // paths, so a relative value throws and yields null.
                    result = new Uri(Settings.GetValue<string>(_sampleSumbmissionUrlSettingName));
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Cannot read setting 'windows.submit_sample.url'");
                }

                return result;
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.PartnerLogo"/>.
        /// </summary>
        public override ImageSource PartnerLogo
        {
            get
            {
                // One of three outcomes: inline PNG data, an https image URL, or null. Invalid
                // base64 or a malformed URL throws, which the catch below logs before returning
                // null.
                try
                {
                    var partnerSettings = PartnerSettings;

                    if (partnerSettings == null || string.IsNullOrEmpty(partnerSettings.PngData))
                        return null;

                    // Ordinal match, so the prefix must be exact, including case; the prefix is
                    // stripped before decoding.
                    if (partnerSettings.PngData.StartsWith(_imageMarker, StringComparison.Ordinal))
                        return CreateImageSourceFromData(Convert.FromBase64String(partnerSettings.PngData.Remove(0, _imageMarker.Length)));

                    Uri imageUrl = new Uri(partnerSettings.PngData, UriKind.Absolute);
                    // The scheme check is case-insensitive through ToUpperInvariant; http and any
                    // other scheme are refused with a warning.
                    if (imageUrl.Scheme.ToUpperInvariant() != "HTTPS")
                    {
                        _logger.Warn(string.Format("Only https scheme is supported in partner logo URLs. So the '{0}' cannot be used.", imageUrl));
                        return null;
                    }

                    return CreateImageSourceFromUrl(imageUrl);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to read partner logo");
                    return null;
                }
            }
        }

        /// <summary>
        /// An empty or null byte array gives null instead of an empty bitmap.
        /// </summary>
        private static ImageSource CreateImageSourceFromData(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
                return null;

            var bitmap = new BitmapImage();

            using (var stream = new System.IO.MemoryStream(imageData))
            {
                bitmap.BeginInit();
                bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad makes EndInit read the whole stream, which is needed because the stream
                // is disposed when the using block ends.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }

            // Freezing makes the bitmap immutable, which WPF requires before an image can be used
            // from threads other than its creator's.
            bitmap.Freeze();

            return bitmap;
        }

        /// <summary>
        /// Unlike the data variant, this bitmap is not frozen.
        /// </summary>
        private static ImageSource CreateImageSourceFromUrl(Uri imageUrl)
        {
            if (imageUrl == null)
                return null;

            var bitmap = new BitmapImage();

            bitmap.BeginInit();
            bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = imageUrl;
            bitmap.EndInit();

            return bitmap;
        }

        private void UpdateSubStatus()
        {
            // Reset first so the sub-status is cleared when the product is no longer expiring or
            // nagging has been turned off.
            CurrentSubStatus = "";

            if (Settings != null)
            {
                // Defaults to true, so a missing setting suppresses the expiring message. For
                // example, disable_nagging false with an expiring product shows the localized
                // string.
                bool licenseNaggingDisabled = Settings.GetValue<bool>(_subscriptionsDisableNagging, true);
                if (!licenseNaggingDisabled && Tools.IsProductExpiring(Settings))
                {
                    // Select a localized string that suites current language and is shorter than 35 characters.
                    CurrentSubStatus = Application.Current?.TryFindResource("String.MainUi.SubStatus.LicenseIsExpiring") as string;
                }
            }

            // Raised explicitly so bindings read the value again after every recalculation,
            // including the initial call from the constructor.
            RaisePropertyChanged("CurrentSubStatus");
        }

        #endregion
    }
}
