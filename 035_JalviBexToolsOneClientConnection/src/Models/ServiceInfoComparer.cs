/*
 * Decides whether two service descriptions are the same by comparing every field, with port lists
 * compared element by element. Hash and equality use the same fields, so hash-based sets and
 * dictionaries can deduplicate services by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace JalviBex.Tools.OneClient.ConnectionChecker.Models
{
    class ServiceInfoComparer : IEqualityComparer<ServiceInfo>
    {
        public bool Equals(ServiceInfo x, ServiceInfo y)
        {
            // Same reference, including both null, counts as equal.
            if (x == y)
                return true;
            if (x == null || y == null)
                return false;
            // SequenceEqual makes port order matter: {80, 443} and {443, 80} are different
            // services.
            if (x.Name != y.Name ||
                x.Server != y.Server ||
                x.Path != y.Path ||
                x.IgnoreCertificateErrors != y.IgnoreCertificateErrors ||
                x.TryResolveIpAddresses != y.TryResolveIpAddresses ||
                x.CosmosAddress != y.CosmosAddress ||
                x.CosmosAddresses != y.CosmosAddresses ||
                !x.Ports.SequenceEqual(y.Ports) ||
                !x.SslPorts.SequenceEqual(y.SslPorts) ||
                x.CosmosServers != y.CosmosServers ||
                x.CosmosCondition != y.CosmosCondition ||
                x.CosmosServersSeparator != y.CosmosServersSeparator ||
                x.CosmosServersDefaultPort != y.CosmosServersDefaultPort)
            {
                return false;
            }
            return true;
        }
        public int GetHashCode(ServiceInfo si)
        {
            // XOR of the field hashes; objects equal under Equals feed identical values here, so
            // they get identical hashes, and a null Server contributes 0.
            return
                si.Name.GetHashCode() ^
                (si.Server?.GetHashCode() ?? 0) ^
                SequenceHash(si.Ports) ^
                SequenceHash(si.SslPorts) ^
                si.CosmosAddress.GetHashCode() ^
                si.CosmosAddresses.GetHashCode() ^
                si.Path.GetHashCode() ^
                si.IgnoreCertificateErrors.GetHashCode() ^
                si.TryResolveIpAddresses.GetHashCode() ^
                si.CosmosServers.GetHashCode() ^
                si.CosmosCondition.GetHashCode() ^
                si.CosmosServersSeparator.GetHashCode() ^
                si.CosmosServersDefaultPort.GetHashCode();
        }

        /// <summary>
        /// Order-sensitive to match SequenceEqual: {80, 443} gives 0*31+80 = 80, then 80*31+443 =
        /// 2923. A null list hashes to 0, the same as an empty one.
        /// </summary>
        private static int SequenceHash(IEnumerable<ushort> values)
        {
            int hash = 0;
            if (values != null)
            {
                foreach (ushort value in values)
                    hash = hash * 31 + value;
            }
            return hash;
        }
    }
}
