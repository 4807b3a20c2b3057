/*
 * Account identities a check can be tied to: the current user or a service account.
 */
namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    enum UserType
    {
        CurrentUser,
        LocalSystem,
        NetworkService
    }
}
