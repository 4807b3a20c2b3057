/*
 * Turns one event history item plus its EventDescriptor into bindable display data. Generate
 * copies the item's raw fields, then localizes the title and action text through resource lookups,
 * substitutes %key% placeholders from the item parameters, flattens table rows into detail strings
 * and chooses an icon resource. The user is first shown by a name taken from the SID's account
 * name, and the first read of UserDisplayName starts a background directory lookup whose result is
 * written back through the reading thread's dispatcher. Setters go through Set, so bound views are
 * notified of each change.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.DirectoryServices.AccountManagement;
using JalviBex.Tools;
using NLog;
using System.Windows;

namespace JalviBex.Api
{
    public class UIEvent : NotifyPropertyChangedBase
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private bool _hasDetails;
        private IReadOnlyList<string> _details;
        private string _title;
        private string _actionText;
        private object _icon;
        private IReadOnlyDictionary<string, string> _parameters;
        private IReadOnlyList<IReadOnlyDictionary<string, string>> _table;
        private string _userDisplayName;
        /// <summary>
        /// Set on the first read of UserDisplayName, so later reads do not start another background
        /// directory lookup, even when the first one finds nothing.
        /// </summary>
        private bool _userDisplayNameResolved;

        /// <summary>
        /// Returns null instead of throwing when the context cannot be created;
        /// ResolveUserDisplayName skips any context that is null.
        /// </summary>
        private static PrincipalContext CreatePrincipalContext(ContextType type)
        {
            try
            {
                return new PrincipalContext(type);
            }
            catch (Exception)
            {
                return null;
            }
        }
        // These may cause exceptions if the computer is not domain-joined. In that case,
        // we just assume there doesn't exist one.
        private static readonly PrincipalContext _pcMachine = CreatePrincipalContext(ContextType.Machine);
        /// <summary>
        /// Both contexts are static, built once when the type is initialized and shared by every
        /// UIEvent instance.
        /// </summary>
        private static readonly PrincipalContext _pcDomain  = CreatePrincipalContext(ContextType.Domain);

        public string Title 
        {
            get
            {
                return _title;
            }
            protected set
            {
                Set(ref _title, value);
            }
        }

        public long StartTime { get; protected set; }

        public EventCategory Category { get; protected set; }

        public EventImportance Importance { get; protected set; }

        public string Sid { get; protected set; }

        public string UserName { get; protected set; }

        public string UserDisplayName
        {
            get
            {
                // The getter returns whatever value is current, normally the account-name fallback
                // set by Generate, and never waits for the lookup; the resolved name arrives later
                // through the setter.
                if (!_userDisplayNameResolved)
                {
                    // Prevent continuous reinvoking on failure
                    _userDisplayNameResolved = true;

                    // Captured on the reading thread because inside Task.Run the current thread is
                    // a pool thread; ResolveUserDisplayName sends its result back through this
                    // dispatcher.
                    Dispatcher currentDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                    // This may block
                    Task.Run(() => ResolveUserDisplayName(currentDispatcher));
                }

                return _userDisplayName;

            }
            protected set
            {
                Set(ref _userDisplayName, value);
            }
        }

        public int RefId { get; protected set; }

        public EventHistoryListItemAction Action { get; protected set; }

        public bool HasDetails 
        {
            get
            {
                return _hasDetails;
            }
            protected set
            {
                Set(ref _hasDetails, value);
            }
        }

        public IReadOnlyList<string> Details 
        {
            get
            {
                return _details;
            }
            protected set
            {
                Set(ref _details, value);
            }
        }


        public string ActionText
        {
            get
            {
                return _actionText;
            }
            protected set
            {
                Set(ref _actionText, value);
            }
        }

        public object Icon
        {
            get
            {
                return _icon;
            }
            protected set
            {
                Set(ref _icon, value);
            }
        }
        
        public UIEvent()
        {

        }

        /// <summary>
        /// Fills the display properties from the item and descriptor and throws
        /// ArgumentNullException if either is null. Action and ActionText are assigned only when
        /// the descriptor has action text and the item has an action; otherwise they keep their
        /// previous values.
        /// </summary>
        public void Generate(EventDescriptor descriptor, EventHistoryListItem item)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException(nameof(descriptor));
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            StartTime = item.BeginTime;
            Category = item.Category;
            Importance = item.Importance;
            _parameters = item.Parameters;
            _table = item.Table;
            Sid = item.Sid;
            RefId = item.RefId;
            Title = GenerateTitle(descriptor, item);

            // Yields an account name in DOMAIN\name form, the SID string itself when it cannot be
            // mapped, or null for an empty SID.
            UserName = GetUserNameFromSid(item.Sid); 
            // Must follow the UserName assignment because GetUserDisplayName reads UserName; this
            // is only the fallback that ResolveUserDisplayName may later replace.
            UserDisplayName = GetUserDisplayName();


            Details = GenerateTable(descriptor, item);
            Icon = CreateIcon(descriptor, item);
            if (!string.IsNullOrEmpty(descriptor.ActionText) && item.Action != null)
            {
                Action = item.Action;
                ActionText = CreateActionText(descriptor, item);
            }

            // Computed after Details is assigned; a null or empty list leaves HasDetails false.
            HasDetails = Details != null && Details.Count > 0;
        }

        /// <summary>
        /// The title resource is looked up first, then the %key% placeholders in it are replaced
        /// from the item parameters.
        /// </summary>
        private string GenerateTitle(EventDescriptor descriptor, EventHistoryListItem item)
        {
            string title = GetStringFromResources(descriptor.Title);
            return ReplaceProperties(title, item);
        }

        /// <summary>
        /// Wraps a parameter key as a placeholder: "0" becomes "%0%", while "%0%" is returned
        /// unchanged, so keys may arrive with or without anchors.
        /// </summary>
        private static string AddPropertyAnchors(string prop)
        {
            if (!string.IsNullOrEmpty(prop) && prop.StartsWith("%", StringComparison.InvariantCulture) && prop.EndsWith("%", StringComparison.InvariantCulture))
            {
                return prop;
            }

            return "%" + prop + "%";
        }

        /// <summary>
        /// Treats null, empty or %-wrapped text as needing no localization; for example "%Name%"
        /// returns true and "Name" returns false.
        /// </summary>
        private static bool IsStringPreLocalized(string resString)
        {
            if (string.IsNullOrEmpty(resString))
            {
                // nothing to localize
                return true;
            }

            return resString.StartsWith("%", StringComparison.InvariantCulture) && resString.EndsWith("%", StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Resolves a resource id to text, falling back to the id in some misses. If the lookup
        /// returns null, the stripped string is null, which counts as pre-localized, so the id is
        /// returned; "►%Foo%" strips to "%Foo%" and also returns the id; "►Foo" strips to "Foo",
        /// which is not pre-localized, so "►Foo" itself is returned.
        /// </summary>
        private string GetStringFromResources(string id)
        {
            string locString = GetLocalization(id);

            if (locString == null ||
                locString.StartsWith("►", StringComparison.InvariantCulture)) // Indicates missing localized resource
            {
                // try again with stripped arrows
                string strippedString = locString?.Substring(1);
                if (IsStringPreLocalized(strippedString))
                {
                    return id;
                }
            }

            return locString;
        }

        /// <summary>
        /// May be overridden by unit tests.
        /// </summary>
        protected virtual string GetLocalization(string id)
        {
            // Turns the id into a resource key before the lookup: backslashes and colons become
            // dots and @ signs are removed, so "Res\Tip:Title@" becomes "Res.Tip.Title". Returns
            // null when the found resource is missing or is not a string; a null id throws.
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            // Resource keys are like JalviBex.Resources.String.TipSeen.Title
            id = id.Replace('\\', '.').Replace(':', '.').Replace("@", string.Empty);

            return Latebound.Resources.FindResource(null, id) as string;
        }

        private static string ReplaceProperties(string title, EventHistoryListItem item)
        {
            // Each parameter key is anchored and every occurrence replaced, so with {"0": "Alice"}
            // the text "Hello %0%" becomes "Hello Alice"; without parameters the text is returned
            // as is.
            if (item.Parameters != null)
            {
                foreach (KeyValuePair<string, string> pair in item.Parameters)
                {
                    // syntax is %0%, %1%, etc.
                    string key = AddPropertyAnchors(pair.Key);
                    title = title.Replace(key, pair.Value);
                }
            }
            return title;
        }

        /// <summary>
        /// Translates the SID to an NTAccount name; an unmapped SID is returned as its own string,
        /// and any other exception from parsing or translation is not caught here.
        /// </summary>
        private static string GetUserNameFromSid(string sid)
        {
            // HOXF-598: Sometimes the backend provides empty or null sid.
            // In this case we should not use it to look up the user account.
            if (string.IsNullOrEmpty(sid))
            {
                return null;
            }

            try
            {
                var sidObj = new SecurityIdentifier(sid);
                return sidObj.Translate(typeof(NTAccount)).Value;
            }
            catch (IdentityNotMappedException)
            {
                return sid;
            }
        }

        /// <summary>
        /// Returns the second backslash-separated part of UserName, so MACHINE\alice yields alice;
        /// a name without a backslash, such as an unmapped SID string, is returned whole.
        /// </summary>
        private string GetUserDisplayName()
        {
            // HOXF-598: We cannot look up the user account where the sid field is missing.
            if (string.IsNullOrEmpty(UserName))
            {
                return null;
            }

            string[] usernameParts = UserName.Split('\\');
            if (usernameParts.Length > 1)
            {
                return usernameParts[1];
            }
            return UserName;

        }

        /// <summary>
        /// Runs on a pool thread and may block on directory queries. The machine context is tried
        /// first and the domain only if that finds nothing; DisplayName is preferred, with Name
        /// used when it is empty. If no principal is found, the fallback name from Generate stays.
        /// </summary>
        private void ResolveUserDisplayName(Dispatcher dispatcher)
        {
            if (string.IsNullOrEmpty(Sid))
            {
                return;
            }

            UserPrincipal userPrincipal = null;
            if (_pcMachine != null)
            {
                userPrincipal = UserPrincipal.FindByIdentity(_pcMachine, IdentityType.Sid, Sid);
            }
            if (userPrincipal == null && _pcDomain != null)
            {
                userPrincipal = UserPrincipal.FindByIdentity(_pcDomain, IdentityType.Sid, Sid);
            }
            if (userPrincipal != null)
            {
                string displayName = string.IsNullOrEmpty(userPrincipal.DisplayName) ? userPrincipal.Name : userPrincipal.DisplayName;
                // This property is always accessed on the GUI thread in JalviBex Internet Security.
                // Invoke synchronously and trust that no deadlocks are possible.
                dispatcher.Invoke(() => UserDisplayName = displayName);
            }
        }

        /// <summary>
        /// Builds one string per item row and descriptor field pair, made of the localized header,
        /// a space and the value, in row order and then field order. Cells missing from a row, or
        /// whose value ends up null or whitespace, are skipped and logged. Returns null when either
        /// table is absent, otherwise a list that may be empty.
        /// </summary>
        private IReadOnlyList<string> GenerateTable(EventDescriptor descriptor, EventHistoryListItem item)
        {
            if (descriptor.Table == null || item.Table == null)
            {
                return null;
            }
            bool horizontal = descriptor.Table.Type == "horizontal"; // indicates that there is only one row containing all the shown columns

            List<string> rows = new List<string>();

            foreach (IReadOnlyDictionary<string, string> itemRow in item.Table)
            {
                foreach (EventTableField descriptorField in descriptor.Table.Fields)
                {
                    // The header goes through GetLocalization directly, without the id fallback of
                    // GetStringFromResources, so a missing header resource adds an empty prefix.
                    string header = GetLocalization(descriptorField.Header);

                    // Make sure the column is defined in the table
                    if (!itemRow.TryGetValue(descriptorField.Field, out var rowValue))
                    {
                        _logger.Warn("Failed to find value " + descriptorField.Field + " for event " + descriptor.Title);
                        continue;
                    }
                    string content = GetFieldValue(descriptorField.LocalizationId, rowValue);

                    if (string.IsNullOrWhiteSpace(content))
                    {
                        _logger.Debug("An empty value for " + descriptorField.Field + " for event " + descriptor.Title + " is skipped");
                        continue;
                    }

                    rows.Add(header + " " + content);
                }
            }

            List<string> details = new List<string>();
            // Horizontal mode joins every formatted cell from all rows into one string; for
            // example "Name a.txt" and "Size 3" become "Name a.txt, Size 3".
            if (horizontal) // One-line only
            {
                details.Add(string.Join(", ", rows));
            }
            else
            {
                details.AddRange(rows);
            }
            return details;
        }

        /// <summary>
        /// With a localization id the raw value selects a resource: id "Status" and value "On" look
        /// up "Status.On". A missing resource gives null, which GenerateTable then skips as empty.
        /// </summary>
        private string GetFieldValue(string locId, string fieldValue)
        {
            if (string.IsNullOrEmpty(locId))
            {
                // No extra localization specified
                return fieldValue;
            }

            string key = locId + '.' + fieldValue;
            return GetLocalization(key);
        }

        /// <summary>
        /// Localizes the descriptor action text the same way as the title, including %key%
        /// substitution; empty descriptor text yields an empty string.
        /// </summary>
        private string CreateActionText(EventDescriptor descriptor, EventHistoryListItem item)
        {
            if (string.IsNullOrEmpty(descriptor.ActionText))
            {
                return string.Empty;
            }

            string checkText = GetStringFromResources(descriptor.ActionText);

            checkText = ReplaceProperties(checkText, item);

            return checkText;
        }

        /// <summary>
        /// May be overridden by unit tests
        /// </summary>
        protected virtual object GetResource(string id)
        {
            // Returns the raw resource object, used for icons and image styles; CreateIcon treats
            // a null result as not found.
            return Latebound.Resources.FindResource(null, id);
        }

        /// <summary>
        /// A descriptor icon is used only if its resource exists; otherwise the icon comes from the
        /// item's importance.
        /// </summary>
        private object CreateIcon(EventDescriptor descriptor, EventHistoryListItem item)
        {
            // Prefer predefined icon
            if (!string.IsNullOrEmpty(descriptor.Icon))
            {
                object resource = GetResource(descriptor.Icon);
                if (resource != null)
                {
                    return resource;
                }
                else
                {
                    _logger.Debug("Icon override " + descriptor.Icon + " not found. Falling back to importance");
                }
            }

            return GetStyleFromImportance(item.Importance);
        }

        /// <summary>
        /// Maps each importance to a filled image style resource; a value outside the four members
        /// gives null, so Icon can end up null.
        /// </summary>
        private object GetStyleFromImportance(EventImportance importance)
        {
            object style = null;

            switch (importance)
            {
                case EventImportance.Info:
                    style = GetResource("Style.Control.Image.Information.Filled");
                    break;

                case EventImportance.OK:
                    style = GetResource("Style.Control.Image.Success.Filled");
                    break;

                case EventImportance.Warning:
                    style = GetResource("Style.Control.Image.Warning.Filled");
                    break;

                case EventImportance.Critical:
                    style = GetResource("Style.Control.Image.Error.Filled");
                    break;

                default:
                    break;
            }

            return style;
        }
    }
}
