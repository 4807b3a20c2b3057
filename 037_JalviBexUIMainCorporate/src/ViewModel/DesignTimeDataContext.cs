/*
 * Supplies fixed sample values for the main window contract so a designer can render the window
 * without product settings. Every value is constant or set once at construction, except the two
 * popup flags, which are plain auto-properties that raise no change notification. All seven
 * commands are never assigned and stay null. The image style is looked up in the running
 * application's resources when the instance is created; the `as Style` cast gives null if that key
 * is missing or holds another type.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    /// <summary>
    /// Data context for product design time.
    /// </summary>
    public class DesignTimeDataContext : IMainWindowData
    {
        #region Not implemented
        /// <summary>
        /// Returns false, the opposite of the default view model's true.
        /// </summary>
        public bool IsDefaultContext => false;
        #endregion

        public TaskBarPosition TaskBarPosition => TaskBarPosition.Bottom;
        public string ProductName => "JalviBex Elements EDR and EPP for Computers Premium";
        public string FriendlyVersion => "20.1";
        public string CurrentSubStatus { get; set; } = "";
        public object CurrentStatus => ProductStatus.OK;           // Can be ProductStatus or string
        public Style StatusImageStyle { get; } = Application.Current.FindResource("Style.Control.Image.Tick") as Style;
        public string StatusMessage { get; } = "Your computer is protected";
        public StatusSeverity StatusSeverity { get; }
        public Uri PartnerUrl => new Uri("https://www.google.com");
        public ImageSource PartnerLogo => null;
        public bool? IsProtectionTurnedOn => true;
        public bool? IsSoftwareUpdaterActivated => true;
        public bool? IsSoftwareUpdaterEnabled => true;
        public bool? IsSoftwareUpdaterUIEnabled => true;
        public bool? CanShowSoftwareUpdaterUI => true;
        public bool IsMoreMenuOpen { get; set; }
        public bool IsScanMenuOpen { get; set; }
        public bool AllowUserToUnloadProduct { get; } = true;
        public bool IsSampleSubmissionEnabled { get; } = true;
        public bool IsButtonPanelVisible { get; } = true;
        public Uri SampleSubmissionUrl { get; } = new Uri("https://www.google.com");
        public ObservableCollection<StatusInfo> Statuses { get; } = new ObservableCollection<StatusInfo>();
        public UnloadStatus ComputerProtectionUnloadStatus { get; }

        /// <summary>
        /// None of these get-only command properties is assigned, so each stays null.
        /// </summary>
        public ICommand OpenHelpCommand { get; }
        public ICommand OpenUiCommand { get; }
        public ICommand OpenUrlCommand { get; }
        public ICommand StartScanCommand { get; }
        public ICommand TurnOffAvCommand { get; }
        public ICommand TurnOnAvCommand { get; }
        public ICommand OpenLastScanReportCommand { get; }

        /// <summary>
        /// Only resets the two auto-properties; with no notification, bound views keep showing the
        /// old popup state.
        /// </summary>
        public void ClosePopups()
        {
            IsMoreMenuOpen = false;
            IsScanMenuOpen = false;
        }
    }

}
