/*
 * Declares what the main window reads: product, status and partner values, nullable
 * software-updater flags, a collection of status entries, and commands for help, URLs, scans,
 * reports and turning the AV on or off. ClosePopups is its only method. Three members are
 * settable: the sub-status and the two menu-open flags. TaskBarPosition and UnloadStatus sit
 * beside the interface; only UnloadStatus has a JSON converter.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using JalviBex.UI.Main.Corporate.ViewModel.Status;
using System.Windows.Media;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    public interface IMainWindowData
    {
        bool IsDefaultContext { get;  }

        TaskBarPosition TaskBarPosition { get; }

        string ProductName { get; }

        string FriendlyVersion { get; }

        object CurrentStatus { get; }

        string CurrentSubStatus { get; set; }

        StatusSeverity StatusSeverity { get; }

        Uri PartnerUrl { get; }

        ImageSource PartnerLogo { get; }

        /// <summary>
        /// These bool? flags allow null as a third value besides true and false, so consumers must
        /// handle it.
        /// </summary>
        bool? IsProtectionTurnedOn { get; }

        bool? IsSoftwareUpdaterActivated { get; }

        bool? IsSoftwareUpdaterEnabled { get; }

        bool? IsSoftwareUpdaterUIEnabled { get; }

        bool? CanShowSoftwareUpdaterUI { get; }

        /// <summary>
        /// Settable, unlike most members here, so callers can open or close the More and Scan menus
        /// directly.
        /// </summary>
        bool IsMoreMenuOpen { get; set; }

        bool IsScanMenuOpen { get; set; }

        bool AllowUserToUnloadProduct { get; }
        
        bool IsSampleSubmissionEnabled { get; }

        bool IsButtonPanelVisible { get; }

        UnloadStatus ComputerProtectionUnloadStatus { get; }

        ObservableCollection<StatusInfo> Statuses { get; }

        Uri SampleSubmissionUrl { get; }

        ICommand OpenHelpCommand { get; }

        ICommand OpenUiCommand { get; }

        ICommand OpenUrlCommand { get; }

        ICommand StartScanCommand { get; }

        ICommand TurnOffAvCommand { get; }

        ICommand TurnOnAvCommand { get; }

        ICommand OpenLastScanReportCommand { get; }

        void ClosePopups();
    }

    public enum TaskBarPosition
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// StringEnumConverter writes the EnumMember strings instead of numbers, so changing a Value
    /// changes the JSON text that is read and written.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UnloadStatus
    {
        [EnumMember(Value = "On")]
        On,
        [EnumMember(Value = "Off")]
        Off,
        [EnumMember(Value = "TurningOn")]
        TurningOn,
        [EnumMember(Value = "TurningOff")]
        TurningOff
    }
}
