/*
 * Fills a design-time instance of the response view model with sample results. It passes null to
 * both base constructor arguments and selects every user type. It then calls the inherited Update
 * for four endpoints with mixed proxies and statuses, so the view has rows to render without
 * running any checks.
 */
using System;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System.Linq;
using Model = JalviBex.Tools.OneClient.ConnectionChecker.Model;

namespace JalviBex.Tools.OneClient.ConnectionChecker.View.DesignTime
{
    class ResponseViewModel : ViewModel.ResponseViewModel
    {
        /// <summary>
        /// Both constructor arguments are null, so everything the view shows comes from the Update
        /// calls below and not from injected services.
        /// </summary>
        public ResponseViewModel() : base(null, null)
        {
            // Selects every UserType value, so each sample row has a column for each user kind.
            SelectedUsers = Enum.GetValues(typeof(UserType)).Cast<UserType>().ToArray();
            // A proxy with a null address and Discovered source serves as the direct-connection
            // sample that endpoints reuse for some of their rows.
            var noProxy = new Model.Proxy(null, ProxySource.Discovered);
            var endPoint = new Model.EndPoint(new Uri("https://secure.pm.example"), true, false, null);
            Update("Policy Manager", endPoint, noProxy, UserType.CurrentUser, ConnectionStatus.Success, null, null);
            Update("Policy Manager", endPoint, noProxy, UserType.NetworkService, ConnectionStatus.Failed, "Failed", null);
            Update("Policy Manager", endPoint, noProxy, UserType.LocalSystem, ConnectionStatus.Failed, "Forbidden", null);
            var endPoint2 = new Model.EndPoint(new Uri("http://pm.example"), true, false, null);
            Update("Policy Manager", endPoint2, noProxy, UserType.CurrentUser, ConnectionStatus.Canceled, null, null);
            Update("Policy Manager", endPoint2, noProxy, UserType.NetworkService, ConnectionStatus.Success, "Failed", null);
            Update("Policy Manager", endPoint2, noProxy, UserType.LocalSystem, ConnectionStatus.Failed, "Forbidden", null);
            var customProxy = new Model.Proxy(new Uri("http://proxy.example:3128"), ProxySource.Custom);
            Model.EndPoint endPoint3 = new Model.EndPoint(new Uri("http://contoso.com"), false, false, null);
            // A null first argument gives samples for endpoints outside the named group; this one
            // mixes a direct connection with a custom proxy.
            Update(null, endPoint3, noProxy, UserType.CurrentUser, ConnectionStatus.Canceled, null, null);
            Update(null, endPoint3, customProxy, UserType.NetworkService, ConnectionStatus.Success, null, null);
            Update(null, endPoint3, customProxy, UserType.LocalSystem, ConnectionStatus.Success, null, null);
            var forcedProxy = new Model.Proxy(null, ProxySource.Forced);
            var endPoint4 = new Model.EndPoint(new Uri("http://my.cool.service"), false, false, null);
            Update(null, endPoint4, noProxy, UserType.CurrentUser, ConnectionStatus.Canceled, null, null);
            Update(null, endPoint4, forcedProxy, UserType.LocalSystem, ConnectionStatus.Failed, "An internal error", null);
            Update(null, endPoint4, forcedProxy, UserType.NetworkService, ConnectionStatus.Failed, "An internal error", null);
        }
    }
}
