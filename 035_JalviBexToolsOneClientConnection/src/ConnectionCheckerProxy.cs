/*
 * WCF client that relays each IConnectionCheckerContract call over a named pipe to the helper
 * service endpoint chosen for a user; every contract method simply forwards to the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    using UserType = Model.UserType;
    using ConnectionCheckerHelper = HelperAgent.ConnectionChecker;

    class ConnectionCheckerProxy : ClientBase<IConnectionCheckerContract>, IConnectionCheckerContract
    {
        /// <summary>
        /// The endpoint address depends on the user, and operation calls get an unlimited timeout,
        /// so a long connection check is not cut off by WCF.
        /// </summary>
        public ConnectionCheckerProxy(UserType user)
            : base(new ServiceEndpoint(
                ContractDescription.GetContract(typeof(IConnectionCheckerContract)),
                new NetNamedPipeBinding(),
                new EndpointAddress(GetEndpointAddress(user))
            )
        )
        {
            ((IContextChannel)Channel).OperationTimeout = TimeSpan.MaxValue;
        }

        public long CreateSession()
        {
            return Channel.CreateSession();
        }

        public IEnumerable<Uri> DiscoverProxies(Uri endPoint)
        {
            return Channel.DiscoverProxies(endPoint);
        }

        public ConnectionResult CheckConnection(
            long sessionCookie,
            ConnectionRequest request)
        {
            return Channel.CheckConnection(sessionCookie, request);
        }

        public void CloseSession(long sessionCookie)
        {
            Channel.CloseSession(sessionCookie);
        }

        /// <summary>
        /// The helper's binding address takes one flag, which is true only for NetworkService; all
        /// other users share the other address.
        /// </summary>
        static string GetEndpointAddress(UserType user)
        {
            return ConnectionCheckerHelper.GetBindingAddress(user == UserType.NetworkService);
        }

        /// <summary>
        /// Replaces every user's pipe address in the text with "***", applying each address in
        /// turn, so messages logged or returned do not reveal pipe names.
        /// </summary>
        public static string HidePipeName(string str)
        {
            return UserTypeExtensions.AllUsers.Aggregate(str, (s, u) => s.Replace(GetEndpointAddress(u), "***"));
        }
    }
}
