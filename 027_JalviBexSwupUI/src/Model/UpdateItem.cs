/*
 * Model of one software update as deserialized from agent JSON, with display values derived from
 * the raw fields. Private setter-only JSON properties convert the CVE id array and the description
 * URL into typed values as the deserializer assigns them, while the nested UpdateStatus raises its
 * own change notifications. Selection and the fake flag are the only properties here that notify
 * bindings, and setting the fake flag forces the status to display as installation requested.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using JalviBex.OneClient;
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;
using JalviBex.Tools;

namespace JalviBex.SwupUI.Model
{
    internal class UpdateItem : NotifyPropertyChangedBase
    {
        private string _name;
        private bool _isSelectedForUpdate;
        private bool _isFake;

        public UpdateItem()
        {}

        [JsonProperty("user_friendly_update_name")]
        public string UserFriendlyUpdateName { get; private set; } = string.Empty;

        [JsonProperty("service_pack")]
        public string ServicePack { get; private set; } = string.Empty;

        /// <summary>
        /// -1 marks a missing value; SeveritySortIndex passes it through unchanged, so such an item
        /// sorts before Critical in ascending order.
        /// </summary>
        [JsonProperty("severity")]
        public int Severity { get; set; } = -1;

        [JsonProperty("category")]
        public int Category { get; set; } = -1;

        [JsonProperty("product_name")]
        public string Software { get; set; } = string.Empty;

        [JsonProperty("vendor")]
        public string Vendor { get; set; } = string.Empty;

        /// <summary>
        /// Json.NET can assign this private property because of the attribute. A null array leaves
        /// CveInfos empty and CveInfosText null; otherwise both are rebuilt from the ids.
        /// </summary>
        [JsonProperty("cve_id")]
        private string[] CveIdInternal
        {
            set
            {
                if (value == null)
                {
                    return;
                }
                CveInfos = value.Select(cveId => new CveInfo(cveId)).ToArray();
                CveInfosText = FormatCveInfosText(value);
            }
        }

        public CveInfo[] CveInfos { get; set; } = Array.Empty<CveInfo>();

        [JsonProperty("description_url")]
        private string DescriptionUrlInternal
        {
            set {
                Uri uri = null;
                // Only absolute URIs count as valid; a relative, malformed or null value leaves
                // DescriptionUri null and the flag false.
                IsDescriptionUriValid = value != null && Uri.TryCreate(value, UriKind.Absolute, out uri);
                DescriptionUri = uri;
            }
        }

        [JsonProperty("bulletin_id")]
        public string BulletinId { get; set; } = string.Empty;

        [JsonProperty("status")]
        public UpdateStatus Status { get; set; } = new UpdateStatus();

        [JsonProperty("update_id")]
        public string UpdateId { get; set; } = string.Empty;

        [JsonProperty("installation_time")]
        public long InstallationTime { get; set; }

        [JsonProperty("download_information")]
        public DownloadInfo DownloadInfo { get; set; } = new DownloadInfo();

        public bool IsSelectedForUpdate
        {
            get { return _isSelectedForUpdate; }
            set
            {
                _isSelectedForUpdate = value;
                RaisePropertyChanged("IsSelectedForUpdate");
            }
        }

        public string Name
        {
            // Computed on first read and cached, so later changes to vendor, software or service
            // pack do not alter a name that has already been read.
            get { return _name ?? (_name = GetName()); }
            set { _name = value; }
        }

        public bool IsDescriptionUriValid { get; set; }

        public Uri DescriptionUri { get; set; }

        public int SeveritySortIndex
        {
            get
            {
                int severity = Severity;
                switch ((UpdateSeverity)severity)
                {
                    case UpdateSeverity.None:
                        // None sorts last: 0 becomes int.MaxValue, Critical through Low keep their
                        // values 1 to 4, and any other value, such as -1, is returned as is.
                        return int.MaxValue;

                    case UpdateSeverity.Critical:
                    case UpdateSeverity.Important:
                    case UpdateSeverity.Moderate:
                    case UpdateSeverity.Low:
                    default:
                        return severity;
                }
            }
        }

        public string CveInfosText { get; set; }

        /// <summary>
        /// Logs live in a per-bulletin folder under the system data root; an empty BulletinId
        /// yields the Logs folder itself.
        /// </summary>
        public string InstallationLogsPath => Path.Combine(
            Resolvers.RootSystemDataPath,
            @"swup-opswat\working\deployer\Logs",
            BulletinId);

        /// <summary>
        /// True only when the folder exists and holds at least one file or subfolder.
        /// </summary>
        public bool IsInstallationLogAvailable =>
            Directory.Exists(InstallationLogsPath) && Directory.EnumerateFileSystemEntries(InstallationLogsPath).Any();

        public bool IsFake
        {
            get => _isFake;
            set
            {
                // Every assignment, whether true or false, resets the display status to
                // installation requested with an empty code, while the real Value and Code stay
                // untouched.
                Set(ref _isFake, value);
                Status.DisplayValue = UpdateStatusValue.InstallationRequested;
                Status.DisplayCode = string.Empty;
            }
        }

        /// <summary>
        /// Error follows the display value, so after IsFake is set the item reports not failed,
        /// since installation requested maps to the queued stage.
        /// </summary>
        public bool IsFailed => Status.Error;

        /// <summary>
        /// Reads the real Value rather than the display value, so an excluded item stays excluded
        /// even while shown as fake.
        /// </summary>
        public bool IsExcluded => Status.Value == UpdateStatusValue.InstallationExcluded;

        public CanExecuteInfo CanInstallInfo { get; set; }

        private string GetName()
        {
            // Whitespace-only friendly names are ignored; for example vendor "A", software "B" and
            // an empty service pack give "A B " with a trailing space.
            if (!string.IsNullOrWhiteSpace(UserFriendlyUpdateName))
            {
                return UserFriendlyUpdateName;
            }
            return $"{Vendor} {Software} {ServicePack}";
        }

        /// <summary>
        /// Copies references, so the clone shares its Status object and CveInfos array with the
        /// original. UserFriendlyUpdateName, ServicePack and DownloadInfo keep their defaults,
        /// though the already computed Name is copied, and IsSelectedForUpdate and IsFake start
        /// false.
        /// </summary>
        public UpdateItem ShallowClone() => new UpdateItem
        {
            Name = this.Name,
            IsDescriptionUriValid = this.IsDescriptionUriValid,
            DescriptionUri = this.DescriptionUri,
            Severity = this.Severity,
            Category = this.Category,
            Software = this.Software,
            Vendor = this.Vendor,
            CveInfos = this.CveInfos,
            CveInfosText = this.CveInfosText,
            BulletinId = this.BulletinId,
            Status = this.Status,
            UpdateId = this.UpdateId,
            InstallationTime = this.InstallationTime,
            CanInstallInfo = this.CanInstallInfo,
        };

        /// <summary>
        /// Joins ids with ", " and adds a line break after every eighth id. With nine ids, the
        /// first line holds eight, the last still followed by ", ", and the ninth sits alone on the
        /// next line; exactly eight ids end with a trailing line break.
        /// </summary>
        private static string FormatCveInfosText(string[] cveList)
        {
            var cveListAsStringBuilder = new System.Text.StringBuilder();
            for (var i = 0; i < cveList.Length; i++)
            {
                cveListAsStringBuilder.Append(cveList[i]);
                if (i != cveList.Length - 1)
                {
                    cveListAsStringBuilder.Append(", ");
                }
                if ((i + 1) % 8 == 0)
                {
                    cveListAsStringBuilder.AppendLine();
                }
            }
            return cveListAsStringBuilder.ToString();
        }
    }
}
