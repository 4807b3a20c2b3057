/*
 * Works out a product name and an environment name for the installed client. It first reads
 * integer ids from the 32-bit view of a local-machine registry key, then falls back to the
 * settings store. Each lookup returns null when the value is absent or its id has no entry in the
 * matching table, so the constructor can chain lookups with ?? until one of them yields a name.
 * The second constructor skips every lookup and takes both names as given.
 */
using System.Collections.Generic;

using Microsoft.Win32;

using JalviBex.Api;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Configuration
{
    class Default
    {
        public Default(ISettings settings)
        {
            // Either source may yield null, and ProductName then stays null.
            this.ProductName = GetProductFromRegistry() ?? GetProductFromCosmos(settings);
            // The order matters: OperatorId first, then ProductId mapped through the environment
            // table, then the settings product id. For example, with no OperatorId and ProductId
            // 1004 the result is "ESS". With ProductId 33 the environment table has no entry, so
            // the settings value is tried next.
            this.EnvironmentName = GetEnvironmentFromRegistry1() ?? GetEnvironmentFromRegistry2() ?? GetEnvironmentFromCosmos(settings);
        }

        public Default(string productName, string environmentName)
        {
            this.ProductName = productName;
            this.EnvironmentName = environmentName;
        }

        public string ProductName { get; }
        public string EnvironmentName { get; }

        private static string GetProductFromRegistry()
        {
            // RegistryView.Registry32 selects the 32-bit registry view, which on 64-bit Windows is
            // the WOW6432Node branch.
            if (RegistryHive.LocalMachine.TryGetValue<int>(OneClientKey, "ProductId", out var productId, RegistryView.Registry32))
            {
                return ConvertProductId(productId);
            }
            return null;
        }

        public static string GetEnvironmentFromRegistry1()
        {
            if (RegistryHive.LocalMachine.TryGetValue<int>(OneClientKey, "OperatorId", out var environmentId, RegistryView.Registry32))
            {
                return ConvertEnvironmentId(environmentId);
            }
            return null;
        }

        /// <summary>
        /// Reads the same ProductId value as GetProductFromRegistry but maps it through the
        /// environment table, so only ids that table lists produce a name.
        /// </summary>
        public static string GetEnvironmentFromRegistry2()
        {
            if (RegistryHive.LocalMachine.TryGetValue<int>(OneClientKey, "ProductId", out var environmentId, RegistryView.Registry32))
            {
                return ConvertEnvironmentId(environmentId);
            }
            return null;
        }

        private static string GetProductFromCosmos(ISettings settings)
        {
            // The ?. operator makes a null settings object count as a miss.
            if (settings?.TryGetValue<int>(ProductIdSetting, out var productId) == true)
            {
                return ConvertProductId(productId);
            }
            return null;
        }

        /// <summary>
        /// Reads the same product id setting as GetProductFromCosmos, but maps it through the
        /// environment table.
        /// </summary>
        public static string GetEnvironmentFromCosmos(ISettings settings)
        {
            if (settings?.TryGetValue<int>(ProductIdSetting, out var environmentId) == true)
            {
                return ConvertEnvironmentId(environmentId);
            }
            return null;
        }

        /// <summary>
        /// Several ids share one name. An id that is not listed returns null, so the caller's ??
        /// chain moves on to the next source.
        /// </summary>
        private static string ConvertProductId(int productId)
        {
            var distionary = new Dictionary<int, string>
            {
                { 33, "Elements agent" },
                { 49, "Elements agent" },
                { 76, "Elements agent" },
                { 70, "Elements agent" },
                { 71, "Elements agent" },
                { 77, "Elements agent" },
                { 36, "Elements agent" },
                { 72, "Elements agent" },
                { 78, "Elements agent" },
                { 73, "Elements agent" },
                { 79, "Elements agent" },
                { 75, "Elements agent" },
                { 1000, "Client Security / Server Security" },
                { 1001, "Client Security / Server Security" },
                { 1002, "Client Security / Server Security" },
                { 1003, "Client Security / Server Security" },
                { 1004, "Email and Server Security" },
                { 1005, "Email and Server Security" },
            };
            if (distionary.TryGetValue(productId, out var productName))
            {
                return productName;
            }
            return null;
        }

        /// <summary>
        /// Besides the environment ids, this table also holds 1000 to 1005, the same keys as the
        /// product table. That is what lets the ProductId-based lookups produce a name.
        /// </summary>
        private static string ConvertEnvironmentId(int environmentId)
        {
            var distionary = new Dictionary<int, string>
            {
                { 668, "PSBLive" },
                { 691, "PSB1/EMEA" },
                { 710, "PSB2/AMER" },
                { 692, "PSB3/APAC" },
                { 6910, "PSB4/EMEA2" },
                { 694, "EU-SMI/EMEA3" },
                { 1000, "CS/SS" },
                { 1001, "CS/SS" },
                { 1002, "CS/SS" },
                { 1003, "CS/SS" },
                { 1004, "ESS" },
                { 1005, "ESS" },
            };
            if (distionary.TryGetValue(environmentId, out var environmentName))
            {
                return environmentName;
            }
            return null;
        }

        // Constants

        const string OneClientKey = @"SOFTWARE\JalviBex\NS\default\OneClient";
        const string ProductIdSetting = "windows.secl.subscriptions.product_id";
    }
}
