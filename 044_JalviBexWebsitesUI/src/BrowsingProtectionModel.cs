/*
 * Keeps two site lists, a user-owned internal one and a system-wide common one, and merges them
 * into allowed and blocked views. Each list is read from settings, its URLs are Punycode-decoded,
 * and it is split by Allowed into hash sets. Setting subscriptions call OnSettingChanged, which
 * reloads only the changed list on the creating thread and raises change notifications. AddSite
 * and RemoveSites edit the internal sets and write them back encoded. A ReadOnly flag on the
 * common setting hides internal entries from both views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using JalviBex.Api;
using JalviBex.Tools;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.WebsitesUI
{
    internal class BrowsingProtectionModel : NotifyPropertyChangedBase
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private const string _internalSitesSettingName = "windows.browsing_protection.internal.sites.list";
        private const string _commonSitesSettingName   = "common.sites.list";

        private readonly ISettings _systemSettings;
        private readonly ISettings _userSettings;
        private readonly Dispatcher _dispatcher;

        private HashSet<Site> _internalAllowedSites;
        private HashSet<Site> _internalBlockedSites;
        private HashSet<Site> _commonAllowedSites;
        private HashSet<Site> _commonBlockedSites;

        public BrowsingProtectionModel(ISettings systemSettings, ISettings userSettings)
        {
            // Dispatcher.FromThread can return null when the thread has no dispatcher;
            // OnSettingChanged then runs on whichever thread raised the change.
            _dispatcher     = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            _systemSettings = systemSettings;
            _userSettings   = userSettings;

            _userSettings.Subscribe(_internalSitesSettingName, OnSettingChanged);
            _systemSettings.Subscribe(_commonSitesSettingName, OnSettingChanged);

            // A null name reloads both lists, filling the four sets that AddSite, RemoveSites and
            // the view properties dereference.
            OnSettingChanged(null);
        }

        public void AddSite(string url, bool allowed)
        {
            var newSite = new Site(url, allowed);

            // Adding to one set and removing from the other keeps a URL in at most one internal
            // set. HashSet.Add keeps an existing equal entry, so after "Example.com" is stored,
            // AddSite("example.com", true) leaves "Example.com" in place.
            if (newSite.Allowed)
            {
                _internalAllowedSites.Add(newSite);
                _internalBlockedSites.Remove(newSite);
            }
            else
            {
                _internalBlockedSites.Add(newSite);
                _internalAllowedSites.Remove(newSite);
            }

            // Encoding into new Site objects leaves the decoded in-memory URLs untouched; the
            // written entries carry the constructor's empty Label.
            _userSettings.SetValue(_internalSitesSettingName, _internalAllowedSites.Union(_internalBlockedSites).Select(x => new Site(Punycode.Encode(x.Url), x.Allowed)));

            RaisePropertyChanged(nameof(AllowedSites));
            RaisePropertyChanged(nameof(BlockedSites));
        }

        public void RemoveSites(List<Site> sites)
        {
            foreach (var s in sites)
            {
                // Entries from the common list are marked read-only and are skipped. Allowed picks
                // the set, and removal matches URL case-insensitively plus IsReadOnly.
                if (!s.IsReadOnly)
                {
                    if (s.Allowed)
                    {
                        _internalAllowedSites.Remove(s);
                    }
                    else
                    {
                        _internalBlockedSites.Remove(s);
                    }
                }
            }

            _userSettings.SetValue(_internalSitesSettingName, _internalAllowedSites.Union(_internalBlockedSites).Select(x => new Site(Punycode.Encode(x.Url), x.Allowed)));

            RaisePropertyChanged(nameof(AllowedSites));
            RaisePropertyChanged(nameof(BlockedSites));
        }

        public void OnSettingChanged(string settingName)
        {
            // Off the dispatcher thread, the call re-queues itself asynchronously and returns, so
            // the reload happens later on the dispatcher's thread.
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new Action<string>(OnSettingChanged), settingName);
                return;
            }

            if (settingName == null || settingName == _commonSitesSettingName)
            {
                var commonSites     = GetCommonSitesList();
                _commonAllowedSites = commonSites.Where(x => x.Allowed).ToHashSet();
                _commonBlockedSites = commonSites.Where(x => !x.Allowed).ToHashSet();

                // The ReadOnly flag belongs to the common setting, so it can change whenever that
                // setting does.
                RaisePropertyChanged(nameof(IsCommonSitesReadOnly));
            }

            if (settingName == null || settingName == _internalSitesSettingName)
            {
                var internalSites     = GetInternalSitesList();
                _internalAllowedSites = internalSites.Where(x => x.Allowed).ToHashSet();
                _internalBlockedSites = internalSites.Where(x => !x.Allowed).ToHashSet();
            }

            RaisePropertyChanged(nameof(AllowedSites));
            RaisePropertyChanged(nameof(BlockedSites));
        }

        /// <summary>
        /// The flag is fetched again on each access, so every read of AllowedSites or BlockedSites
        /// queries the system settings.
        /// </summary>
        public bool IsCommonSitesReadOnly => (_systemSettings.GetFlags(_commonSitesSettingName) & SettingFlag.ReadOnly) == SettingFlag.ReadOnly;

        /// <summary>
        /// When not read-only, common entries are added only if no internal allowed entry has the
        /// same URL, ignoring case and IsReadOnly. Internal {a.com} and common {A.COM, b.com} give
        /// {a.com, b.com}.
        /// </summary>
        public ICollection<Site> AllowedSites => IsCommonSitesReadOnly ? _commonAllowedSites : _internalAllowedSites.Union(_commonAllowedSites.Where(x => !_internalAllowedSites.Contains(x, new SitesComparer()))).ToHashSet();

        /// <summary>
        /// Any URL also in the allowed view is dropped. Common blocked x.com with internal allowed
        /// x.com shows x.com only as allowed. AllowedSites is rebuilt for each candidate.
        /// </summary>
        public ICollection<Site> BlockedSites => IsCommonSitesReadOnly ? _commonBlockedSites.Where(x => !AllowedSites.Contains(x, new SitesComparer())).ToHashSet() : _internalBlockedSites.Union(_commonBlockedSites.Where(x => !_internalBlockedSites.Contains(x, new SitesComparer()))).Where(x => !AllowedSites.Contains(x, new SitesComparer())).ToHashSet();

        private List<Site> GetCommonSitesList()
        {
            try
            {
                // IsReadOnly is set after loading because it is excluded from JSON. Only
                // JsonSerializationException is caught; it is logged and gives an empty list.
                var commonSites = _systemSettings.GetValue<List<Site>>(_commonSitesSettingName, new List<Site>()).Select(x =>
                {
                    x.IsReadOnly = true;

                    x.Url = Punycode.Decode(x.Url);

                    return x;
                }).ToList();

                return commonSites;
            }
            catch (JsonSerializationException ex)
            {
                _logger.Error(ex, "Failed to deserialize commoon sites list");
            }

            return new List<Site>();
        }

        private List<Site> GetInternalSitesList()
        {
            try
            {
                // Internal entries keep IsReadOnly false, so they compare equal to sites made by
                // AddSite.
                var internalSites = _userSettings.GetValue<List<Site>>(_internalSitesSettingName, new List<Site>()).Select(x =>
                {
                    x.Url = Punycode.Decode(x.Url);

                    return x;
                }).ToList();

                return internalSites;
            }
            catch (JsonSerializationException ex)
            {
                _logger.Error(ex, "Failed to deserialize internal sites list");
            }

            return new List<Site>();
        }

        /// <summary>
        /// Equality uses the URL, ignoring case, plus IsReadOnly, so the same URL from both lists
        /// gives distinct HashSet members. Allowed and Label play no part. The hash upper-cases the
        /// URL to match the case-insensitive comparison.
        /// </summary>
        public class Site : IEquatable<Site>
        {
            [JsonProperty("allowed")]
            public bool Allowed { get; set; }

            [JsonProperty("label")]
            public string Label { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonIgnore]
            public bool IsReadOnly { get; set; }

            public Site(string url, bool allowed)
            {
                Url     = url;
                Label   = string.Empty;
                Allowed = allowed;
            }

            public bool Equals(Site other)
            {
                if (other == null)
                    return false;

                return String.Compare(Url, other.Url, StringComparison.OrdinalIgnoreCase) == 0 && IsReadOnly == other.IsReadOnly;
            }

            public override bool Equals(object obj) => Equals(obj as Site);
            public override int GetHashCode()       => Url == null ? 0 : Url.ToUpperInvariant().GetHashCode() ^ IsReadOnly.GetHashCode();

            public override string ToString()
            {
                var allow    = Allowed ? "Allow" : "Block";
                // Produces, for example, "Allow a.com [rw]".
                var readonly_ = IsReadOnly ? "[r]" : "[rw]";
                return allow + " " + Url + " " + readonly_;
            }
        }

        /// <summary>
        /// Compares URLs only, ignoring case and IsReadOnly, so a common entry matches an internal
        /// one. Two nulls compare unequal.
        /// </summary>
        internal class SitesComparer : IEqualityComparer<Site>
        {
            public bool Equals(Site x, Site y)
            {
                if (x == null && y == null)
                    return false;

                if (x == null && y != null)
                    return false;

                return String.Compare(x.Url, y?.Url, StringComparison.OrdinalIgnoreCase) == 0;
            }

            public int GetHashCode(Site obj) => obj == null || obj.Url == null ? 0 : obj.Url.GetHashCode();
        }
    }
}
