using System.Security.Principal;

namespace JalviBex.Tools
{
    public static class GroupMembership
    {
        /// <summary>
        /// Determine if user has elevated token with built in Administrator SID
        /// </summary>
        public static bool IsAdministrator()
        {
            using (var current = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(current).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
