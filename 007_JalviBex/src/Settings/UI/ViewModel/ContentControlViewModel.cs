/*
 * Backs the parental controls settings page by building the list of users whose settings can be
 * edited. Choosing a user builds a per-user Cosmos API wrapped in a caching settings API, from
 * which that user's setting models are created. The constructor fills the list and selects its
 * first entry, so the user models exist before the page binds; the status and system browsing
 * protection models come from the settings context instead. With digiparenting on, account display
 * names are looked up on background tasks and written back through a dispatcher. Dispose releases
 * the principal contexts, the per-user models and the current Cosmos API.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using JalviBex.UI.Settings;
using NLog;

#pragma warning disable CA1812 // Suppressed until Settings View is refactored into MVVM pattern, which will then create instances automatically

namespace JalviBex.Settings.UI.ViewModel
{
    public sealed class ContentControlViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captured when the class is first initialized, so display name callbacks run on the
        /// thread that first used this type rather than on the worker task.
        /// </summary>
        private static readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Read from application resources on every access, so model creation and name lookup
        /// follow whatever the resource holds at that moment.
        /// </summary>
        public bool IsDigiparenting { get => Equals(Application.Current.TryFindResource("Settings.ContentControlView.Digiparenting.Activated"), true); }
        public bool UserSelectionEnabled { get; private set; }
        public StatusSettingsModel StatusSettings { get; private set; }
        public BrowsingProtectionModel BrowsingProtectionSystemSettings { get; private set; }

        private BrowsingProtectionModel _browsingProtectionSettings;
        public BrowsingProtectionModel BrowsingProtectionSettings
        {
            get => _browsingProtectionSettings;
            private set
            {
                var oldValue = _browsingProtectionSettings;
                // The replaced model is disposed through the callback passed to Set; the three
                // models below follow the same pattern, and assigning null in Dispose disposes the
                // current one.
                Set(ref _browsingProtectionSettings, value, () => oldValue?.Dispose());
            }
        }

        private ContentModel _contentSettings;
        public ContentModel ContentSettings
        {
            get => _contentSettings;
            private set
            {
                var oldValue = _contentSettings;
                Set(ref _contentSettings, value, () => oldValue?.Dispose());
            }
        }

        private SearchResultFilterModel _searchResultSettings;
        public SearchResultFilterModel SearchResultSettings
        {
            get => _searchResultSettings;
            private set
            {
                var oldValue = _searchResultSettings;
                Set(ref _searchResultSettings, value, () => oldValue?.Dispose());
            }
        }

        private TimeLimitsModel _timeLimitsSettings;
        public TimeLimitsModel TimeLimitSettings
        {
            get => _timeLimitsSettings;
            private set
            {
                var oldValue = _timeLimitsSettings;
                Set(ref _timeLimitsSettings, value, () => oldValue?.Dispose());
            }
        }

        public List<UserDetails> UserDetailsList { get; set; } = new List<UserDetails>();

        /// <summary>
        /// Null when the context could not be created; lookups then skip that context.
        /// </summary>
        private PrincipalContext _pcMachine, _pcDomain;

        private CosmosApi _selectedUserCosmos;
        private UserDetails _selectedUser;
        public UserDetails SelectedUser
        {
            get => _selectedUser;
            set
            {
                _selectedUser = value;
                var oldUserCosmos = _selectedUserCosmos;

                // Each selection gets its own Cosmos API scoped to the user's SID, and the models
                // below share one caching settings API over it.
                _selectedUserCosmos = new CosmosApi(new CosmosScope(_selectedUser.Sid), "ContentControlView");
                var caching = new CachingSettingsApi(new SettingsApi(_selectedUserCosmos), true);

                // Without digiparenting, only the search result model is rebuilt and the other
                // three keep whatever they held.
                if (IsDigiparenting)
                {
                    BrowsingProtectionSettings = new BrowsingProtectionModel(caching);
                    ContentSettings = new ContentModel(caching);
                    TimeLimitSettings = new TimeLimitsModel(caching);
                }

                SearchResultSettings = new SearchResultFilterModel(caching);

                // Dispose right at the end of the method to leave a chance for UI to process property changes before the API is disposed
                oldUserCosmos?.Dispose();
            }
        }

        public ContentControlViewModel(SettingsContext settingContext)
        {
            // Runs first so SelectedUser, and with it the per-user models, are set before the
            // system models.
            InitUserList();

            StatusSettings = new StatusSettingsModel(settingContext.SystemSettings);

            if (IsDigiparenting)
            {
                BrowsingProtectionSystemSettings = new BrowsingProtectionModel(settingContext.SystemSettings);

                // Called only here, so names are resolved once for the list built in InitUserList.
                ResolveDisplayNames();
            }
        }

        /// <summary>
        /// Create a list of users that will be shown in dropdown.
        /// </summary>
        /// <remarks>
        /// For admins:
        /// 1. Search for local users in Windows
        /// 2. Search for remote (Cosmos saved) users
        /// 3. Keep the users found in both, with the current user first
        /// 
        /// For non-admins:
        /// Add only the current user
        /// </remarks>
        private void InitUserList()
        {
            // GetLoggedInUserSid fills the string through ref; when it returns false, the SID of
            // the current process identity is used instead.
            var loggedInSidStr = string.Empty;
            var currentUser = User.GetLoggedInUserSid(ref loggedInSidStr) ?
                new System.Security.Principal.SecurityIdentifier(loggedInSidStr) :
                System.Security.Principal.WindowsIdentity.GetCurrent().User;

            // Non-admins, or admins without digiparenting, skip the search and get only the
            // current user.
            if (GroupMembership.IsAdministrator() && IsDigiparenting)
            {
                var windowsUsers = GetWindowsUsers();
                var cosmosUsers = GetCosmosUsers();

                // Keep only the ones that are both in the local system and in Cosmos
                foreach (var userSid in windowsUsers.Intersect(cosmosUsers))
                {
                    var sid = new System.Security.Principal.SecurityIdentifier(userSid);
                    // Only account SIDs are kept, so group or well-known SIDs appearing in both
                    // lists are dropped.
                    if (sid.IsAccountSid())
                        UserDetailsList.Add(new UserDetails(sid));
                }

                // OrderBy on a bool puts false first and is stable: for users [A, Current, B] the
                // keys are [true, false, true], giving [Current, A, B].
                UserDetailsList = UserDetailsList.OrderBy(x => x.Sid != currentUser).ToList();

                // Set even when the intersection is empty and only the current user is added
                // below.
                UserSelectionEnabled = true;
            }

            // Also covers a failed Cosmos query or an empty intersection, so First() below always
            // has an entry.
            if (UserDetailsList.Count == 0)
                UserDetailsList.Add(new UserDetails(currentUser));

            SelectedUser = UserDetailsList.First();
        }

        /// <summary>
        /// Get list of users from Windows account manager
        /// </summary>
        private List<string> GetWindowsUsers()
        {
            var sidList = new List<string>();

            var query = new SelectQuery("Win32_UserAccount");

            var searcher = new ManagementObjectSearcher(query);
            // Each WMI Win32_UserAccount instance is one account; a missing Disabled value counts
            // as enabled, and accounts without a SID are skipped.
            foreach (ManagementObject queryObj in searcher.Get())
            {
                var disabled = queryObj["Disabled"] as bool? ?? false;
                var sid = queryObj["SID"] as string;
                if (!disabled && !string.IsNullOrEmpty(sid))
                {
                    sidList.Add(sid);
                }
            }
            return sidList;
        }

        /// <summary>
        /// Get list of users for whom User data have been stored by Cosmos
        /// </summary>
        private List<string> GetCosmosUsers()
        {
            var list = new List<string>();
            // Any failure, including creating the API, is logged and yields an empty list, which
            // leaves only the current user in the dropdown.
            try
            {
                using (var systemCosmos = new CosmosApi(CosmosScope.System, nameof(ContentControlViewModel)))
                {
                    list = systemCosmos.ListUsers();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to list Cosmos users");
            }
            return list;
        }

        #region ResolveDisplayNames

        /// <summary>
        /// Resolve account display names.
        /// </summary>
        /// <remarks>
        /// Replaces raw Windows SID in dropdowm with resolved display names.
        /// Method spawn small one off worker threads to find the binded display name
        /// when and only when certain user is found.
        /// </remarks>
        private void ResolveDisplayNames()
        {
            try
            {
                // Each context is tried separately; a failure leaves it null, so FindDisplayName
                // uses the other one or finds nothing.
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
                // Copied per iteration so each callback matches by the SID it was started for.
                var sid = userDetails.Sid;

                void callback(string displayName)
                {
                    try
                    {
                        // Runs on the dispatcher thread via FindDisplayName, so the list is read
                        // and DisplayName raises its change notification there.
                        var user = UserDetailsList.Find(x => x.Sid == sid);
                        user.DisplayName = displayName;
                    }
                    catch (ArgumentNullException ex)
                    {
                        _logger.Error(ex.Message);
                    }
                }

                // Fire-and-forget: one task per user, not awaited, so names arrive in any order
                // after construction returns.
                Task.Run(() => FindDisplayName(sid.ToString(), callback));
            }
        }

        /// <summary>
        /// Finds a display name by Sid in the local machine or domain.
        /// </summary>
        /// <param name="sid">User sid</param>
        /// <param name="callback">Method for receiving the display name</param>
        private void FindDisplayName(string sid, Action<string> callback)
        {
            try
            {
                UserPrincipal account = null;

                // The machine context is searched first, and the domain one only if no local
                // account matched.
                if (_pcMachine != null)
                    account = UserPrincipal.FindByIdentity(_pcMachine, IdentityType.Sid, sid);

                if (account == null && _pcDomain != null)
                    account = UserPrincipal.FindByIdentity(_pcDomain, IdentityType.Sid, sid);

                if (account != null)
                {
                    var displayName = string.IsNullOrEmpty(account.DisplayName)
                        ? account.Name
                        : account.DisplayName;

                    // Invoke blocks this worker until the callback has run on the captured
                    // dispatcher's thread; if no account is found the callback never runs and the
                    // SID-based fallback name stays.
                    _dispatcher.Invoke(callback, displayName);
                }
            }
            catch (Exception ex)
            {
                // Lookup errors are only logged, leaving that user's name unresolved.
                _logger.Error(ex);
            }
        }

        #endregion ResolveDisplayNames

        /// <summary>
        /// One dropdown entry: a SID plus an optional resolved display name that notifies bindings
        /// when set.
        /// </summary>
        public class UserDetails : NotifyPropertyChangedBase
        {
            public System.Security.Principal.SecurityIdentifier Sid;
            private string _displayName = string.Empty;
            public string DisplayName
            {
                get
                {
                    // Until a name is resolved, the SID is translated to an NT account on each
                    // read; for HOST\alice the part after the backslash, alice, is returned, and a
                    // name without a backslash is returned whole.
                    if (!String.IsNullOrEmpty(_displayName))
                        return _displayName;

                    var account = Sid.Translate(typeof(System.Security.Principal.NTAccount)).Value;

                    var splitted = account.Split('\\');

                    return splitted.Length > 1 ? splitted[1] : account;
                }
                set { Set(ref _displayName, value); }
            }

            public UserDetails(System.Security.Principal.SecurityIdentifier sid)
            {
                Sid = sid;
            }
        }

        public void Dispose()
        {
            _pcMachine?.Dispose();
            _pcDomain?.Dispose();

            // Assigning null makes each setter dispose the previous model; the Cosmos API they use
            // is disposed after them.
            BrowsingProtectionSettings = null;
            ContentSettings = null;
            SearchResultSettings = null;
            TimeLimitSettings = null;
            _selectedUserCosmos?.Dispose();
        }
    }
}
#pragma warning restore CA1812 // Suppressed until Settings View is refactored into MVVM pattern and instances are created automatically
