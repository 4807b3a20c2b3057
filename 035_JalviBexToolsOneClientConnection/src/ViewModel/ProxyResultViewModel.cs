/*
 * Holds one proxy together with a result view model for each user type given.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel {
    internal class ProxyResultViewModel {
        public ProxyResultViewModel( Proxy proxy, UserType[] users ) {
            Proxy = proxy;
            UserResults = users.Select( u => new UserResultViewModel( u ) )
                               .ToArray( );
        }

        public void UpdateUserResult( UserType user, ConnectionStatus status, string error, string[] errorDetails ) {
            // Updates every result whose user matches; if none matches, nothing changes.
            foreach( var userResult in UserResults.Where( r => r.User == user ) ) {
                userResult.Status = status;
                userResult.Error = error;
                userResult.ErrorDetails = errorDetails;
            }
        }

        public Proxy Proxy { get; }

        public UserResultViewModel[] UserResults { get; }
    }
}
