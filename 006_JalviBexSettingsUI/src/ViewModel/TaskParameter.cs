using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;

using JalviBex.Wpf.Converters;


namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Class to pass weakly bound (string) parameters into task classification. Type safe structure
    /// </summary>
    public class TaskParameter
    {
        private string _taskType;
        private int _parameterIndex;
        private string _parameterValue;
        private LocalizationHelper _localizationHelper;

        /// <summary>
        /// False if nothing has been set to this parameter structure.
        /// In this state it react like parameter didnt exist but WPF can access to parameters
        /// weakly using constant member names
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Constructor for uninittialized state
        /// </summary>
        public TaskParameter()
        {
        }

        /// <summary>
        /// Parameter is within the index limit given to the constructor
        /// </summary>
        /// <param name="taskType">Name of the task type the parameter belongs to</param>
        /// <param name="parameterIndex">Position of the parameter</param>
        /// <param name="parameterValue">Raw parameter value</param>
        /// <param name="localizationHelper">Helper used to localize the parameter texts</param>
        public TaskParameter(string taskType, int parameterIndex, string parameterValue, LocalizationHelper localizationHelper)
        {
            _taskType = taskType;
            _parameterIndex = parameterIndex;
            _parameterValue = parameterValue;
            _localizationHelper = localizationHelper;
            this.IsInitialized = true;
        }

        public string Name
        {
            get
            {
                if (!this.IsInitialized)
                {
                    return "";
                }

                // The key suffix comes from the EnumValue attribute, for example Duration gives
                // "AutomatedTasksView.Parameters.Name.Delay".
                var parameterType = this.ParameterType;
                var parameterName = EnumValue.GetAttributeValueFromEnum(parameterType);
                var key = "AutomatedTasksView.Parameters.Name." + parameterName;
                return _localizationHelper.GetLocalization(key, "►" + key);
            }
        }


        /// <summary>
        /// String to show
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806", Justification = "Property will just return empty string on error")]
        public string Value
        {
            get
            {
                // An uninitialized parameter has a null value, so this returns null for it.
                var type = this.ParameterType;

                if (type == TaskParameterType.Folder)
                {
                    // Resolve all environment variables.
                    return Environment.ExpandEnvironmentVariables(_parameterValue);
                }

                return _parameterValue;
            }
        }

        // Just wrap all conversions done to parameters which are shown
        public string Tooltip
        {
            get
            {
                if (!this.IsInitialized)
                {
                    return "";
                }

                // Invalid folders show a fixed localized message instead of the path.
                return this.IsValid ? ParameterValueConverter.ConvertValueToUserfriendlyString(this, _localizationHelper) : _localizationHelper.GetLocalization("AutomatedTasksView.PathDoesNotExist");
            }
        }

        public bool IsValid
        {
            get
            {
                // Empty slots count as invalid; IsVisible already hides them.
                if (!this.IsInitialized)
                {
                    return false;
                }

                if (this.ParameterType == TaskParameterType.Folder)
                {
                    // Do not do sanity check for patterns since environment variables allow any
                    // syntax and they will be evaluated later in the process. Otherwise, the GUI can deny a valid
                    // configuration.
                    var path = this.Value;
                    // Wildcards cannot be checked against the file system, so they are accepted as
                    // they are.
                    if (path.Contains("*") || path.Contains("?"))
                    {
                        return true;
                    }

                    // Checked on every read, so the result can change while the page is open.
                    return File.Exists(path) || Directory.Exists(path);
                }

                return true;
            }
        }

        public bool IsVisible
        {
            get
            {
                // A value that is only whitespace hides the slot even when the task type would
                // show it.
                if (this.IsInitialized && this.Value.Trim().Length == 0)
                {
                    return false;
                }

                // Only show the first parameter field of folder scans.
                // There is a risk that ScanOptions are getting passed as parameters.
                if (this.ParameterBelongsToScanningForMalwareInFolder)
                {
                    // Only index 0 of a folder scan is shown.
                    return _parameterIndex < 1;
                }

                // Power tasks show the message (0) and the delay (1); any other task type shows
                // nothing.
                return this.ParameterBelongsToPowerManagementTask && _parameterIndex < 2;
            }
        }

        public TaskParameterType ParameterType
        {
            get
            {
                // A folder scan makes every index a Folder, including indexes that are hidden.
                if (this.ParameterIsPath)
                {
                    return TaskParameterType.Folder;
                }

                if (this.ParameterBelongsToPowerManagementTask)
                {
                    if (_parameterIndex == 0)
                    {
                        return TaskParameterType.Message;
                    }

                    if (_parameterIndex == 1)
                    {
                        return TaskParameterType.Duration;
                    }
                }

                return TaskParameterType.Unknown;
            }
        }

        /// <summary>
        /// Parameter is a path to be scanned
        /// </summary>
        private bool ParameterIsPath
        {
            get
            {
                return this.ParameterBelongsToScanningForMalwareInFolder;
            }
        }

        /// <summary>
        /// Parameters belongs to the "scheduled_scan_for_malware_folder" task
        /// </summary>
        private bool ParameterBelongsToScanningForMalwareInFolder
        {
            get
            {
                return _taskType == "scheduled_scan_for_malware_folder";
            }
        }

        /// <summary>
        /// Parameters belongs to power management tasks
        /// </summary>
        private bool ParameterBelongsToPowerManagementTask
        {
            get
            {
                // Exact, case-sensitive names; a new power task name has to be added here to get
                // Message and Delay parameters.
                return _taskType == "power_management_shutdown" || _taskType == "power_management_restart" ||
                       _taskType == "power_management_shutdown_if_required" || _taskType == "power_management_restart_if_required";
            }
        }
    }

    /// <summary>
    /// Attribute strings form localization key suffixes, so renaming them breaks the lookups.
    /// </summary>
    public enum TaskParameterType
    {
        [EnumValue("Default")] Unknown,

        [EnumValue("Folder")] Folder,

        [EnumValue("Message")] Message,

        [EnumValue("Delay")] Duration,
    }
}
