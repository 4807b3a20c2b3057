/*
 * Builds a native event filter from SID, expiration and category conditions collected in managed
 * lists and fields. Callers first add conditions, then call Generate, which turns each condition
 * group into a JSON array, creates a native filter handle and attaches each non-empty group to it.
 * If any step fails, the handle is freed and Handle goes back to zero, leaving IsValid false.
 * Conditions added after Generate do not affect an existing handle. Dispose frees the handle and
 * the library wrapper only if Generate loaded the library.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.Api
{
    public class EventHistoryFilter : IDisposable
    {
        private EventsDll _dll = null;

        /// <summary>
        /// SID strings, kept free of duplicates by AddSidCondition; ignored whenever ShowAllUsers
        /// is true.
        /// </summary>
        private readonly List<string> _sidList;
        private readonly List<EventCategory> _categoryList;

        /// <summary>
        /// Combination of expiration flags; None means no expiration condition is sent.
        /// </summary>
        private FilterExpirationCondition _expirationCondition = FilterExpirationCondition.None;

        private readonly static Logger _logger = LogManager.GetCurrentClassLogger();

        public EventHistoryFilter()
        {
            Handle = IntPtr.Zero;
            _sidList = new List<string>();
            _categoryList = new List<EventCategory>();

        }

        /// <summary>
        /// True only after a successful Generate and before Dispose; EventHistory passes the handle
        /// to the native list only in that state.
        /// </summary>
        public bool IsValid
        {
            get 
            {
                return Handle != IntPtr.Zero;
            }
        }

        public IntPtr Handle { get; protected set; }

        ~EventHistoryFilter()
        {
            Dispose(false);
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose frees anything; if Generate never ran, _dll is null and nothing
        /// happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // instance-fields
                if (_dll != null)
                {
                    if (Handle != IntPtr.Zero)
                    {
                        _dll.FsEventFreeFilter(Handle);
                        Handle = IntPtr.Zero;
                    }

                    _dll.Dispose();
                    _dll = null;
                }
            }
        }
        #endregion IDisposable

        /// <summary>
        /// A null SID throws, an empty SID string is ignored, and a SID already in the list is not
        /// added twice.
        /// </summary>
        public void AddSidCondition(SecurityIdentifier sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            string sidString = sid.Value;
            if (string.IsNullOrEmpty(sidString) == true)
            {
                return;
            }

            if (_sidList.Contains(sidString) == false)
            {
                _sidList.Add(sidString);
            }
        }

        public void AddSidCondition(IEnumerable<SecurityIdentifier> sids)
        {
            if (sids==null)
            {
                throw new ArgumentNullException("sids");
            }

            foreach (SecurityIdentifier sid in sids)
            {
                AddSidCondition(sid);
            }
        }

        /// <summary>
        /// Adds the identity's user SID. If identity.User is null, the single-SID overload throws
        /// ArgumentNullException for "sid".
        /// </summary>
        public void AddSidCondition(WindowsIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            AddSidCondition(identity.User);
        }

        public void AddSidCondition(IEnumerable<WindowsIdentity> identities)
        {
            if (identities == null)
            {
                throw new ArgumentNullException("identities");
            }

            foreach (WindowsIdentity id in identities)
            {
                AddSidCondition(id);
            }
        }

        /// <summary>
        /// Nullable so that only an explicit true switches the SID condition to "all"; null and
        /// false both fall back to the SID list.
        /// </summary>
        public bool? ShowAllUsers { get; set; }

        public void SetExpirationCondition(FilterExpirationCondition condition)
        {
            _expirationCondition = condition;
        }

        /// <summary>
        /// Categories are not deduplicated, so adding one twice puts it in the JSON array twice.
        /// </summary>
        public void AddCategoryCondition(EventCategory category)
        {
            _categoryList.Add(category);
        }

        public void AddCategoryCondition(IEnumerable<EventCategory> categories)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }

            foreach (EventCategory cat in categories)
            {
                AddCategoryCondition(cat);
            }
        }


        /// <summary>
        /// When every group is empty, nothing is created and Handle stays as it was. Otherwise the
        /// native library is loaded if needed, a filter handle is created and the SID, expiration
        /// and category conditions are attached in that order. The first failure frees the handle
        /// and stops.
        /// </summary>
        public void Generate()
        {
            string sidFilterJson = GenerateSidFilterJson();
            string expirationFilterJson = GenerateExpirationFilterJson();
            string categoryFilterJson = GenerateCategoryFilterJson();


            if (string.IsNullOrEmpty(sidFilterJson) && string.IsNullOrEmpty(expirationFilterJson) && string.IsNullOrEmpty(categoryFilterJson))
            {
                _logger.Warn("No filter conditions set. Nothing to generate.");
                return;
            }

            // DLL
            LoadDll();
     
            EventError res = EventError.Success;

            // Success is judged by the returned handle alone, not by the error value it fills in.
            Handle = _dll.FsEventMakeFilter(ref res);
            if (Handle == IntPtr.Zero)
            {
                _logger.Error("Failed to create filter");
                Handle = IntPtr.Zero;
                return;
            }

            if (string.IsNullOrEmpty(sidFilterJson) == false)
            {
                res = _dll.FsEventFilterAddSidCondition(Handle, sidFilterJson);
                if (EventError.Success != res)
                {
                    _logger.Error("Failed to set SID filter (" + sidFilterJson + "): " + _dll.ErrorAsString(res));
                    _dll.FsEventFreeFilter(Handle);
                    Handle = IntPtr.Zero;
                    return;
                }
            }

            if (string.IsNullOrEmpty(expirationFilterJson) == false)
            {
                res = _dll.FsEventFilterAddExpirationCondition(Handle, expirationFilterJson);
                if (EventError.Success != res)
                {
                    _logger.Error("Failed to set expiration filter (" + expirationFilterJson + "): " + _dll.ErrorAsString(res));
                    _dll.FsEventFreeFilter(Handle);
                    Handle = IntPtr.Zero;
                    return;
                }
            }

            if (string.IsNullOrEmpty(categoryFilterJson) == false)
            {
                res = _dll.FsEventFilterAddCategoryCondition(Handle, categoryFilterJson);
                if (EventError.Success != res)
                {
                    _logger.Error("Failed to set category filter (" + categoryFilterJson + "): " + _dll.ErrorAsString(res));
                    _dll.FsEventFreeFilter(Handle);
                    Handle = IntPtr.Zero;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns ["all"] when ShowAllUsers is true. Otherwise it returns the SID list as a JSON
        /// array, so two SIDs give a two-element array, or an empty string when no SIDs were added.
        /// </summary>
        protected string GenerateSidFilterJson()
        {
            // create filter condition out from the user SID list

            List<string> jsonData = new List<string>();

            if (ShowAllUsers != null && ShowAllUsers == true)
            {
                jsonData.Add("all");
            }
            else if (_sidList.Count > 0)
            {
                jsonData.AddRange(_sidList);
            }
            else
            {
                return string.Empty;
            }

            return JsonConvert.SerializeObject(jsonData);
        }

        protected string GenerateExpirationFilterJson()
        {
            if (FilterExpirationCondition.None == _expirationCondition)
            {
                return string.Empty;
            }

            List<string> jsonData = new List<string>();

            // The flags combine: with both NoExpiration and NotExpired set, the result is
            // ["null","not_expired"], where "null" is a string element rather than a JSON null.
            if (_expirationCondition.HasFlag(FilterExpirationCondition.NoExpiration))
            {
                jsonData.Add("null");
            }

            if (_expirationCondition.HasFlag(FilterExpirationCondition.NotExpired))
            {
                jsonData.Add("not_expired");
            }

            return JsonConvert.SerializeObject(jsonData);
        }

        /// <summary>
        /// The category list is serialized as added, with duplicates kept and in insertion order;
        /// an empty list gives an empty string, which Generate treats as "no category condition".
        /// </summary>
        protected string GenerateCategoryFilterJson()
        {
            if (_categoryList.Count == 0)
            {
                return string.Empty;
            }

            return JsonConvert.SerializeObject(_categoryList);
        }


        #region Manage library
        /// <summary>
        /// Loads the wrapper at most once per instance and reports a load failure as EventException
        /// with ServiceUnavailable.
        /// </summary>
        protected virtual void LoadDll()
        {
            if (_dll != null)
            {
                return;
            }

            try
            {
                _dll = new EventsDll();
            }
            catch (Exception ex)
            {
                throw new EventException(EventError.ServiceUnavailable, "Failed to load dll", ex);
            }
        }
        #endregion Manage library

        /// <summary>
        /// Looks only at the expiration condition; SIDs, categories and ShowAllUsers do not count
        /// here.
        /// </summary>
        private bool IsFilterSet()
        {
            if (FilterExpirationCondition.None != _expirationCondition)
            {
                return true;
            }

            return false;
        }
    }
}
