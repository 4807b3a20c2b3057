/*
 * Builds the per-user settings models for the parental controls page. The constructor builds the
 * user list first: an administrator with digiparenting gets enabled Windows accounts that also
 * appear in Cosmos, with the current user first. Otherwise, or when that list is empty, the list
 * holds only the current user. The first entry is selected, and that selection creates a CosmosApi
 * scoped to its SID together with fresh settings models. Display names are looked up on background
 * tasks and written back through the dispatcher. Dispose releases the principal contexts, the
 * models and the Cosmos connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using System.DirectoryServices.AccountManagement;
using System.Management;

namespace JalviBex.UI.Settings.ViewModel
{
    internal sealed class ContentControlViewModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Looked up on every read; it decides which models are built and whether several users can
        /// be listed.
        /// </summary>
        public bool IsDigiparenting => Equals(Application.Current.TryFindResource("Settings.ContentControlView.Digiparenting.Activated"), true);

        /// <summary>
        /// Set to true only on the administrator and digiparenting path in InitUserList.
        /// </summary>
        public bool UserSelectionEnabled
        {
            get;
            private set;
        } = false;
        public StatusSettingsModel StatusSettings
        {
            get;
            private set;
        }
        /// <summary>
        /// Uses system-wide settings rather than the selected user's, and is only created when
        /// digiparenting is active.
        /// </summary>
        public BrowsingProtectionModel BrowsingProtectionSystemSettings
        {
            get;
            private set;
        }

        private BrowsingProtectionModel _browsingProtectionSettings;
        public BrowsingProtectionModel BrowsingProtectionSettings
        {
            get
            {
                return _browsingProtectionSettings;
            }
            private set
            {
                // The old model is captured before Set replaces the field, so the callback can
                // dispose it; assigning null in Dispose releases the current one the same way.
                var oldValue = _browsingProtectionSettings;
                Set(ref _browsingProtectionSettings, value, () =>
                {
                    oldValue?.Dispose();
                });
            }
        }

        private ContentModel _contentSettings;
        public ContentModel ContentSettings
        {
            get
            {
                return _contentSettings;
            }
            private set
            {
                var oldValue = _contentSettings;
                Set(ref _contentSettings, value, () =>
                {
                    oldValue?.Dispose();
                });
            }
        }

        private SearchResultFilterModel _searchResultSettings;
        public SearchResultFilterModel SearchResultSettings
        {
            get
            {
                return _searchResultSettings;
            }
            private set
            {
                var oldValue = _searchResultSettings;
                Set(ref _searchResultSettings, value, () =>
                {
                    oldValue?.Dispose();
                });
            }
        }

        private TimeLimitsModel _timeLimitsSettings;
        public TimeLimitsModel TimeLimitSettings
        {
            get
            {
                return _timeLimitsSettings;
            }
            private set
            {
                var oldValue = _timeLimitsSettings;
                Set(ref _timeLimitsSettings, value, () =>
                {
                    oldValue?.Dispose();
                });
            }
        }

        /// <summary>
        /// Pairs a user's SID with a display name that the background lookup may fill in later.
        /// </summary>
        public class UserDetails : NotifyPropertyChangedBase
        {
            public SecurityIdentifier Sid;
            public string DisplayName
            {
                get
                {
                    if (!string.IsNullOrEmpty(_displayName))
                        return _displayName;

                    // Until a name is set, each read translates the SID to an account name and
                    // keeps the part after the backslash, so "MACHINE\name" yields "name".
                    string fullname = Sid.Translate(typeof(NTAccount)).Value;
                    var questionsInName = fullname.Split(new char[] { '\\' });
                    if (questionsInName.Length > 1)
                        return questionsInName[1];
                    else
                        return fullname;
                }
                set
                {
                    Set(ref _displayName, value);
                }
            }
            private string _displayName = string.Empty;
            public UserDetails(SecurityIdentifier sid)
            {
                Sid = sid;
            }
        }


        private CosmosApi _selectedUserCosmos;
        private UserDetails _selectedUser;
        public UserDetails SelectedUser
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                _selectedUser = value;

                // The previous connection is kept until the new models have been built from the
                // new scope, and it is disposed last.
                var currentCosmos = _selectedUserCosmos;

                _selectedUserCosmos = new CosmosApi(new CosmosScope(_selectedUser.Sid), "ContentControlView");

                var cachingSettings = new CachingSettingsApi(new SettingsApi(_selectedUserCosmos), true);
                // Without digiparenting only the search result model is replaced, and the other
                // three keep whatever they held.
                if (IsDigiparenting)
                {
                    BrowsingProtectionSettings = new BrowsingProtectionModel(cachingSettings);
                    ContentSettings = new ContentModel(cachingSettings);
                    TimeLimitSettings = new TimeLimitsModel(cachingSettings);
                }
                SearchResultSettings = new SearchResultFilterModel(cachingSettings);
                currentCosmos?.Dispose();
            }
        }

        public List<UserDetails> UserDetailsList { get; set; } = new List<UserDetails>();
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A static field, so it holds the dispatcher of the thread that first initializes this
        /// type; FindDisplayName uses it to return to that thread.
        /// </summary>
        static readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public ContentControlViewModel(SettingsContext settingContext)
        {
            // Runs before the status model because it assigns SelectedUser, which builds the
            // per-user models.
            InitUserList();

            StatusSettings = new StatusSettingsModel(settingContext.SystemSettings);
            if (IsDigiparenting)
            {
                BrowsingProtectionSystemSettings = new BrowsingProtectionModel(settingContext.SystemSettings);
                ResolveDisplayNames();
            }
        }

        private void InitUserList()
        {
            SecurityIdentifier currentUser;
            string SID = string.Empty;
            // Prefers the logged-in session user's SID and falls back to the identity this process
            // runs under.
            if (User.TryGetLoggedInUserSid(out SID))
            {
                currentUser = new SecurityIdentifier(SID);
            }
            else
            {
                currentUser = WindowsIdentity.GetCurrent().User;
            }

            if (GroupMembership.IsAdministrator() && IsDigiparenting)
            {
                var windowsUsers = GetWindowsUsers();
                var cosmosUsers = new List<string>(GetCosmosUsers());

                // Intersect compares the SID strings exactly and yields each match once.
                foreach (var cosmosSidId in windowsUsers.Intersect(cosmosUsers))
                {
                    var cosmosSid = new SecurityIdentifier(cosmosSidId);
                    // Only account SIDs are offered for selection.
                    if (cosmosSid.IsAccountSid())
                    {
                        UserDetailsList.Add(new UserDetails(cosmosSid));
                    }
                }
                // OrderBy on a bool puts false first, so the current user moves to the top and the
                // others keep their order.
                UserDetailsList = UserDetailsList.OrderBy(x => x.Sid != currentUser).ToList();
                UserSelectionEnabled = true;
            }

            // This guarantees at least one entry, so First() below always has an element to
            // select.
            if (UserDetailsList.Count == 0)
                UserDetailsList.Add(new UserDetails(currentUser));

            SelectedUser = UserDetailsList.First();
        }

        private List<string> GetWindowsUsers()
        {
            List<string> users = new List<string>();
            var selectQuery = new SelectQuery("Win32_UserAccount");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(selectQuery))
            {
                foreach (var user in searcher.Get())
                {
                    // A missing or null Disabled value counts as enabled; only an explicit true
                    // excludes the account.
                    bool? disabled = user["Disabled"] as bool?;
                    string sid = user["SID"] as string;

                    if (disabled != true && !String.IsNullOrEmpty(sid))
                    {
                        users.Add(sid);
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Any failure is logged and yields an empty list, so the intersection is empty and the
        /// page falls back to the current user.
        /// </summary>
        private static IReadOnlyList<string> GetCosmosUsers()
        {
            try
            {
                using (CosmosApi cosmosApi = new CosmosApi(CosmosScope.System, nameof(ContentControlViewModel)))
                {
                    return cosmosApi.ListUsers();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to list Cosmos users");
            }
            return Array.Empty<string>();
        }

        private void ResolveDisplayNames()
        {
            // store context objects as fields for continuous usage during task execution
            try
            {
                // Each context may fail to open on its own, for example when no domain is
                // reachable; a null context is skipped during lookup.
                _pcMachine = new PrincipalContext(ContextType.Machine);
            }
            catch (Exception)
            {
                _pcMachine = null;
            }
            try
            {
                _pcDomain = new PrincipalContext(ContextType.Domain);
            }
            catch (Exception)
            {
                _pcDomain = null;
            }

            foreach (var userDetails in UserDetailsList)
            {
                var sid = userDetails.Sid;

                // Looks the entry up again by SID and sets DisplayName, which goes through Set and
                // updates the UI.
                void callback(string displayName)
                {
                    try
                    {
                        var item = UserDetailsList.Find(x => x.Sid == sid);
                        item.DisplayName = displayName;
                    }
                    catch (ArgumentNullException ex)
                    {
                        _logger.Error(ex.Message);
                    }
                }

                // One task per user is started without being awaited, so names may arrive in any
                // order.
                _ = Task.Run(() => FindDisplayName(sid.ToString(), callback));
            }
        }

        private PrincipalContext _pcMachine;
        private PrincipalContext _pcDomain;

        private void FindDisplayName(string sid, Action<string> callback)
        {
            try
            {
                UserPrincipal user = null;
                // The machine store is searched first, and the domain is tried only if no match is
                // found there.
                if (_pcMachine != null)
                    user = UserPrincipal.FindByIdentity(_pcMachine, IdentityType.Sid, sid);

                if (user == null && _pcDomain != null)
                    user = UserPrincipal.FindByIdentity(_pcDomain, IdentityType.Sid, sid);

                if (user != null)
                {
                    // An empty DisplayName falls back to the account Name.
                    var name = string.IsNullOrEmpty(user.DisplayName) ? user.Name : user.DisplayName;

                    // Invoke is synchronous, so the worker task waits until the callback has run
                    // on the dispatcher thread.
                    _dispatcher.Invoke(callback, name);   // setting display name of the user on UI thread only
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void Dispose()
        {
            if (_pcMachine != null)
                _pcMachine.Dispose();
            if (_pcDomain != null)
                _pcDomain.Dispose();

            // Assigning null goes through each setter, so each current model is disposed.
            BrowsingProtectionSettings = null;
            ContentSettings = null;
            SearchResultSettings = null;
            TimeLimitSettings = null;

            // The Cosmos connection is disposed after the models built on it.
            _selectedUserCosmos?.Dispose();
        }
    }

    /// <summary>
    /// Exposes the Windows protection status as a read-only string read from the settings passed
    /// in, which here are the system settings.
    /// </summary>
    public class StatusSettingsModel : SettingsModel
    {
        public StatusSettingsModel(ISettings settings) : base(settings)
        {
        }

        [SettingName("status.windows.av.computer_security_protection_status", Listen = true)]
        public string ProtectionState
        {
            get
            {
                return GetPropertySettingValue<string>(nameof(ProtectionState));
            }
        }
    }
}
