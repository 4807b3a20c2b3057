using JalviBex.Latebound;
using JalviBex.OneClient;
using JalviBex.Wpf.Commands;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Resources;
using JalviBex.Tools;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    /// <summary>
    /// Provides a base for <see cref="IMainWindowData"/> implementations. 
    /// Allows to create data context and preview and runtime.
    /// </summary>
    public class DefaultMainWindowViewModel : NotifyPropertyChangedBase, IMainWindowData
    {
        #region Static

        private static readonly OpenUICommand _openUi = new OpenUICommand();
        private static readonly OpenUrlCommand _openUrl = new OpenUrlCommand();

        /// <summary>
        /// Tries to find last html report either for on demand or scheduled scanning
        /// </summary>
        /// <returns></returns>
        private static string GetLastScanningReport()
        {
            string[] localScanningReports = new[] { GetLastScanningReportFrom(Resolvers.OnDemandScanningReportsPath),
                GetLastScanningReportFrom(Resolvers.ScheduledScanningReportsPath) };
            // Reports from both folders are merged and the one with the newest creation time wins.
            // Folders that are missing or empty give null entries, and those are dropped first. If
            // neither folder has a report, the result is null.
            return localScanningReports.Where(path => !string.IsNullOrEmpty(path)).OrderBy(path => System.IO.File.GetCreationTime(path)).LastOrDefault();
        }

        /// <summary>
        /// Tries to find last html report (by create time).
        /// </summary>
        private static string GetLastScanningReportFrom(string folderPath)
        {
            // A missing folder counts as "no report" instead of throwing, so CanExecute stays
            // cheap and never fails.
            if (!Directory.Exists(folderPath))
                return null;
            FileInfo[] files = new DirectoryInfo(folderPath).GetFiles("scan_report_*.html");
            // Sorting by creation time, not by name, means the timestamp in the file name is never
            // relied on. Files with equal times keep directory order, and the last of them wins.
            FileInfo lastFile = files.OrderBy(path => File.GetCreationTime(path.FullName)).LastOrDefault();
            return lastFile != null ? lastFile.FullName : null;
        }

        /// <summary>
        /// Finds a resource byt its key in current product's WPF resource surface.
        /// </summary>
        /// <typeparam name="T">Type of resource required.</typeparam>
        /// <param name="key">Resource key.</param>
        /// <returns>The resource or <see langword="null"/> of it was not found.</returns>
        /// <remarks><para>
        /// This method always works with Latebound resources. Latebound resources are located
        /// and registered in applicaton layer once for every product. This utility provides easy and still
        /// generic access to them.
        /// </para></remarks>
        protected static T GetResource<T>(object key) where T : class
        {
            // The owner argument is null, so the lookup uses the product-wide Latebound resources
            // and not those of any single window.
            return (Resources.FindResource(null, key) as T);
        }

        #endregion

        #region Variables and properties.

        private bool _isMoreMenuOpen;
        private bool _isScanMenuOpen;

        /// <summary>
        /// Overrude to return actual product id.
        /// </summary>
        protected virtual int ProductId => 0;

        /// <summary>
        /// Work Are position of the desktop.
        /// </summary>
        public TaskBarPosition TaskBarPosition
        {
            get
            {
                // WorkArea is the desktop minus the taskbar. A positive left edge means the bar
                // takes space on the left, and a positive top edge means it is on top.
                if (SystemParameters.WorkArea.Left > 0)
                    return TaskBarPosition.Left;
                if (SystemParameters.WorkArea.Top > 0)
                    return TaskBarPosition.Top;
                // With left at 0, a work area narrower than the primary screen can only mean the
                // bar sits on the right. Otherwise the bottom is assumed, which is also the answer
                // when the bar auto-hides.
                if (SystemParameters.WorkArea.Left == 0)
                {
                    if (SystemParameters.WorkArea.Width < SystemParameters.PrimaryScreenWidth)
                        return TaskBarPosition.Right;
                }

                return TaskBarPosition.Bottom;
            }
        }

        /// <summary>
        /// <c>True</c> when this is current context.
        /// </summary>
        public virtual bool IsDefaultContext => true;

        /// <summary>
        /// See <see cref="IMainWindowData.ProductName"/>.
        /// </summary>
        public string ProductName => GetResource<string>($"Elements.{ProductId}") ?? "Unknown";

        /// <summary>
        /// See <see cref="IMainWindowData.FriendlyVersion"/>.
        /// </summary>
        public string FriendlyVersion => GetResource<string>("Product.Version") ?? "XX.XX";

        /// <summary>
        /// See <see cref="IMainWindowData.CurrentSubStatus"/>.
        /// </summary>
        public virtual string CurrentSubStatus { get; set; }

        /// <summary>
        /// See <see cref="IMainWindowData.CurrentStatus"/>.
        /// </summary>
        public virtual object CurrentStatus { get; } = ProductStatus.Updating;

        /// <summary>
        /// See <see cref="IMainWindowData.StatusSeverity"/>.
        /// </summary>
        public virtual StatusSeverity StatusSeverity { get; } = StatusSeverity.Unknown;

        /// <summary>
        /// See <see cref="IMainWindowData.PartnerUrl"/>.
        /// </summary>
        public virtual Uri PartnerUrl => null;

        /// <summary>
        /// See <see cref="IMainWindowData.PartnerLogo"/>.
        /// </summary>
        public virtual ImageSource PartnerLogo => null;

        /// <summary>
        /// See <see cref="IMainWindowData.IsProtectionTurnedOn"/>.
        /// </summary>
        public virtual bool? IsProtectionTurnedOn => null;

        /// <summary>
        /// See <see cref="IMainWindowData.IsSoftwareUpdaterActivated"/>.
        /// </summary>
        public virtual bool? IsSoftwareUpdaterActivated => null;

        /// <summary>
        /// See <see cref="IMainWindowData.IsSoftwareUpdaterEnabled"/>.
        /// </summary>
        public virtual bool? IsSoftwareUpdaterEnabled => null;

        /// <summary>
        /// See <see cref="IMainWindowData.IsSoftwareUpdaterUIEnabled"/>.
        /// </summary>
        public virtual bool? IsSoftwareUpdaterUIEnabled => null;

        /// <summary>
        /// See <see cref="IMainWindowData.CanShowSoftwareUpdaterUI"/>.
        /// </summary>
        public virtual bool? CanShowSoftwareUpdaterUI => null;

        /// <summary>
        /// See <see cref="IMainWindowData.IsMoreMenuOpen"/>.
        /// </summary>
        public bool IsMoreMenuOpen
        {
            get
            {
                return _isMoreMenuOpen;
            }
            set
            {
                // Opening either menu always closes the other one, so at most one popup is open at
                // a time. Setting this to false also forces the scan menu shut.
                Set(ref _isMoreMenuOpen, value, null, "IsMoreMenuOpen");
                Set(ref _isScanMenuOpen, false, null, "IsScanMenuOpen");
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.IsScanMenuOpen"/>.
        /// </summary>
        public bool IsScanMenuOpen
        {
            get
            {
                return _isScanMenuOpen;
            }
            set
            {
                // This mirrors IsMoreMenuOpen: the two setters keep the menus mutually exclusive.
                Set(ref _isScanMenuOpen, value, null, "IsScanMenuOpen");
                Set(ref _isMoreMenuOpen, false, null, "IsMoreMenuOpen");
            }
        }

        /// <summary>
        /// See <see cref="IMainWindowData.AllowUserToUnloadProduct"/>.
        /// </summary>
        public virtual bool AllowUserToUnloadProduct => false;

        /// <summary>
        /// See <see cref="IMainWindowData.IsSampleSubmissionEnabled"/>.
        /// </summary>
        public virtual bool IsSampleSubmissionEnabled => true;

        /// <summary>
        /// See <see cref="IMainWindowData.IsButtonPanelVisible"/>.
        /// </summary>
        public virtual bool IsButtonPanelVisible => false;

        /// <summary>
        /// See <see cref="IMainWindowData.SampleSubmissionUrl"/>.
        /// </summary>
        public virtual Uri SampleSubmissionUrl => null;

        /// <summary>
        /// See <see cref="IMainWindowData.Statuses"/>.
        /// </summary>
        public ObservableCollection<StatusInfo> Statuses { get; } = new ObservableCollection<StatusInfo>();

        /// <summary>
        /// See <see cref="IMainWindowData.ComputerProtectionUnloadStatus"/>.
        /// </summary>
        public virtual UnloadStatus ComputerProtectionUnloadStatus => UnloadStatus.On;

        #endregion

        #region commands

        /// <summary>
        /// Command to open help.
        /// </summary>
        public ICommand OpenHelpCommand
        {
            get
            {
                if (_openHelpCommand == null)
                {
                    // The help command is built lazily, on first access, because the Latebound
                    // manager is read from the application's resources. If no Latebound dictionary
                    // is merged, it gets null.
                    _openHelpCommand = new ShowHelpCommand(GetLateboundManager());
                }

                return _openHelpCommand;
            }
        }

        /// <summary>
        /// Command to open UI.
        /// </summary>
        public ICommand OpenUiCommand
        {
            get
            {
                if (_openUiCommand == null)
                {
                    _openUiCommand = new RelayCommand(
                        (parameter) =>
                        {
                            // Popups are closed before the UI launches, so a menu does not stay
                            // open over the new window.
                            ClosePopups();
                            _openUi.Execute(parameter);
                        },
                        (parameter) => _openUi.CanExecute(parameter));
                }

                return _openUiCommand;
            }
        }

        /// <summary>
        /// Command to open quarantine UI.
        /// </summary>
        public ICommand OpenQuarantineUiCommand
        {
            get
            {
                if (_openQuarantineUiCommand == null)
                {
                    _openQuarantineUiCommand = new RelayCommand(
                        (parameter) =>
                        {
                            ClosePopups();
                            OpenUICommand.OpenUI("AppFileControl", "/SelectedTab=Quarantine");
                        },
                        (parameter) => IsProtectionTurnedOn == true);
                }

                return _openQuarantineUiCommand;
            }
        }

        /// <summary>
        /// Command to open an URL.
        /// </summary>
        public ICommand OpenUrlCommand
        {
            get
            {
                if (_openUrlCommand == null)
                {
                    _openUrlCommand = new RelayCommand(
                        (parameter) =>
                        {
                            ClosePopups();
                            _openUrl.Execute(parameter);
                        },
                        (parameter) => _openUrl.CanExecute(parameter));
                }

                return _openUrlCommand;
            }
        }

        /// <summary>
        /// Command to open Scan UI.
        /// </summary>
        public ICommand StartScanCommand
        { 
            get 
            {
                if (_startScanCommand == null)
                {
                    _startScanCommand = new RelayCommand(
                        (parameter) =>
                        {
                            string scantype = "quick";
                            string param = parameter as string;
                            // Any parameter other than "full" (any case) runs a quick scan,
                            // including null and non-string values.
                            if (param != null && param.ToUpperInvariant() == "FULL")
                            {
                                scantype = "full";
                            }

                            OpenUICommand.OpenUI("ScanWizard", "/ScanType=" + scantype);
                        }, 
                        (parameter) =>
                        {
                            // Null means the default quick scan. A string must be full, quick or
                            // empty, in any case, and any other type disables the command.
                            if (parameter != null)
                            {
                                string param = parameter as string;
                                return param != null && (param.ToUpperInvariant() == "FULL" || param.ToUpperInvariant() == "QUICK" || string.IsNullOrEmpty(param));
                            }

                            return true;
                        });
                }

                return _startScanCommand; 
            } 
        }

        /// <summary>
        /// Command to open <c>Turn Off UI</c>.
        /// </summary>
        public ICommand TurnOffAvCommand
        {
            get
            {
                if (_turnOffAvCommand == null ) 
                {
                    _turnOffAvCommand = new RelayCommand(
                        (parameter) => OpenUICommand.OpenUI("TurnOff", "/Action=TurnAvOff"), 
                        (parameter) => IsProtectionTurnedOn == true);
                }

                return _turnOffAvCommand; 
            }
        }

        /// <summary>
        /// Command to open Turn On protection command.
        /// </summary>
        public virtual ICommand TurnOnAvCommand => null;

        /// <summary>
        /// Command to open last HTML scanning report.
        /// </summary>
        public ICommand OpenLastScanReportCommand
        {
            get
            {
                if (_openLastScanReportCommand == null)
                {
                    _openLastScanReportCommand = new RelayCommand(
                        (parameter) =>
                        {
                            string lastScanReportUrl = GetLastScanningReport();
                            // The file is checked again on execute because it may have been
                            // deleted since CanExecute ran.
                            if (string.IsNullOrEmpty(lastScanReportUrl) || !File.Exists(lastScanReportUrl))
                                return;

                            ExplorerShell.LaunchUrl(new Uri(lastScanReportUrl));
                        },
                        (parameter) =>
                        {
                            // This scans both report folders every time CanExecute is queried, so
                            // the cost grows with the number of reports.
                            string lastScanReportUrl = GetLastScanningReport();
                            return !string.IsNullOrEmpty(lastScanReportUrl) && System.IO.File.Exists(lastScanReportUrl);
                        });
                }

                return _openLastScanReportCommand;
            }
        }

        #endregion

        /// <summary>
        /// Sets <see cref="IsMoreMenuOpen"/> and <see cref="IsScanMenuOpen"/> to <see langword="false"/>.
        /// </summary>
        public void ClosePopups()
        {
            // Each setter also resets the other flag, so both are false afterwards whichever runs
            // first.
            IsScanMenuOpen = false;
            IsMoreMenuOpen = false;
        }

        /// <summary>
        /// Returns static instance of SDK's manager.
        /// </summary>
        private static LateboundManager GetLateboundManager()
        {
            foreach (ResourceDictionary dic in Application.Current.Resources.MergedDictionaries)
            {
                // The type match is exact, so a subclass of Latebound.Resources is not found. Only
                // the first match is used.
                if (dic.GetType() == typeof(JalviBex.Latebound.Resources))
                {
                    JalviBex.Latebound.Resources resources = dic as JalviBex.Latebound.Resources;
                    return resources?.Manager;
                }
            }

            return null;
        }


        #region fields
        /// <summary>
        /// Saved help command.
        /// </summary>
        private ShowHelpCommand _openHelpCommand;

        private RelayCommand _openUiCommand;
        private RelayCommand _openQuarantineUiCommand;
        private RelayCommand _openUrlCommand;
        private RelayCommand _turnOffAvCommand;
        private RelayCommand _startScanCommand;
        private RelayCommand _openLastScanReportCommand;
        #endregion

    }
}
