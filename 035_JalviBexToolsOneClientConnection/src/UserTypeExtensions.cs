using System.Collections.Generic;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class UserTypeExtensions
    {
        public static IEnumerable<Model.UserType> AllUsers { get; } = new[]
        {
            Model.UserType.CurrentUser,
            Model.UserType.LocalSystem,
            Model.UserType.NetworkService,
        };

        /// <summary>
        /// The resource key is built from the enum member name, for example
        /// "ConnectionChecker.UserType.LocalSystem", so renaming a member changes its key.
        /// </summary>
        public static string DisplayName(this Model.UserType user) =>
            LocalizationHelper.GetLocalization("ConnectionChecker.UserType." + user);
    }
}
