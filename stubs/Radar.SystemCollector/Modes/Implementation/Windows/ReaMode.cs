// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
// It collects what Linux can give: the installed packages from the dpkg status file, no missing updates (there is no
// Windows update agent here) and the listening ports from /proc/net.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Radar.SystemCollector.CustomExceptions;
using Radar.SystemCollector.Entities;
using Radar.SystemCollector.SSNG.Entities;
using Radar.SystemCollector.Windows.Rea.Implementation;

namespace Radar.SystemCollector.Modes.Implementation.Windows
{
    /// <summary>
    /// One collection run of installed software, missing updates and listening ports.
    /// </summary>
    public class ReaMode
    {
        private const string DpkgStatusFile = "/var/lib/dpkg/status";
        private const string ProcNetDirectory = "/proc/net";
        private const string TcpListenState = "0A";
        private const string UdpUnconnectedState = "07";

        /// <summary>
        /// Collects on the thread pool; a run that takes longer than timeoutSeconds ends in
        /// OperationCanceledException.
        /// </summary>
        public async Task<WindowsReaDataCollector> Execute(int timeoutSeconds)
        {
            var collection = Task.Run(() => Collect());
            if (await Task.WhenAny(collection, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))).ConfigureAwait(false) != collection)
            {
                throw new OperationCanceledException($"The collection did not end within {timeoutSeconds} seconds.");
            }
            return await collection.ConfigureAwait(false);
        }

        private static WindowsReaDataCollector Collect()
        {
            var data = new WindowsReaDataCollector();
            try
            {
                data.WindowsInstalledSoftwareInfoData = CollectInstalledSoftware();
            }
            catch (Exception ex)
            {
                throw new InstalledSoftwareInfoCollectorException("Collecting the installed software failed.", ex);
            }
            try
            {
                data.WindowsMissingUpdatesInfoData = CollectMissingUpdates();
            }
            catch (Exception ex)
            {
                throw new MissingUpdatesInfoCollectorException("Collecting the missing updates failed.", ex);
            }
            data.PortsInfoData = CollectListeningPorts();
            data.CollectionInfoData = new CollectionInfo { EndDateTime = DateTime.UtcNow };
            return data;
        }

        /// <summary>
        /// One "&lt;package&gt; &lt;version&gt;" per stanza with "Status: install ok installed".
        /// </summary>
        private static List<InstalledSoftwareInfo> CollectInstalledSoftware()
        {
            var software = new List<InstalledSoftwareInfo>();
            if (!File.Exists(DpkgStatusFile))
            {
                return software;
            }

            string package = null, version = null, status = null;
            foreach (var line in File.ReadLines(DpkgStatusFile).Concat(new[] { string.Empty }))
            {
                if (line.Length == 0)
                {
                    if (package != null && status == "install ok installed")
                    {
                        software.Add(new InstalledSoftwareInfo { Entry = package + " " + version });
                    }
                    package = version = status = null;
                }
                else if (line.StartsWith("Package:", StringComparison.Ordinal))
                {
                    package = line.Substring(8).Trim();
                }
                else if (line.StartsWith("Version:", StringComparison.Ordinal))
                {
                    version = line.Substring(8).Trim();
                }
                else if (line.StartsWith("Status:", StringComparison.Ordinal))
                {
                    status = line.Substring(7).Trim();
                }
            }
            return software;
        }

        /// <summary>
        /// Always empty: there is no Windows update agent to ask here.
        /// </summary>
        private static List<MissingUpdateInfo> CollectMissingUpdates()
        {
            return new List<MissingUpdateInfo>();
        }

        /// <summary>
        /// TCP sockets in the listen state and unconnected UDP sockets, grouped by local address.
        /// </summary>
        private static List<PortsInfo> CollectListeningPorts()
        {
            var ports = new List<KeyValuePair<string, LimitedPortInfo>>();
            ReadProcNet("tcp", TransportProtocol.Tcp, ports);
            ReadProcNet("tcp6", TransportProtocol.Tcp, ports);
            ReadProcNet("udp", TransportProtocol.Udp, ports);
            ReadProcNet("udp6", TransportProtocol.Udp, ports);

            return ports.GroupBy(p => p.Key)
                .Select(g => new PortsInfo { IpAddress = g.Key, PortsBound = g.Select(p => p.Value).Distinct().ToList() })
                .ToList();
        }

        /// <summary>
        /// Rows are "sl local_address rem_address st ...", addresses as "&lt;hex ip&gt;:&lt;hex port&gt;".
        /// A missing file (no IPv6, for instance) gives no rows.
        /// </summary>
        private static void ReadProcNet(string file, TransportProtocol protocol, List<KeyValuePair<string, LimitedPortInfo>> ports)
        {
            var path = Path.Combine(ProcNetDirectory, file);
            if (!File.Exists(path))
            {
                return;
            }

            foreach (var line in File.ReadLines(path).Skip(1))
            {
                var columns = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length < 4)
                {
                    continue;
                }
                var isListening = protocol == TransportProtocol.Tcp
                    ? columns[3] == TcpListenState
                    : columns[3] == UdpUnconnectedState && columns[2].All(c => c == '0' || c == ':');
                if (!isListening)
                {
                    continue;
                }

                var local = columns[1].Split(':');
                var port = int.Parse(local[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                ports.Add(new KeyValuePair<string, LimitedPortInfo>(ParseAddress(local[0]).ToString(),
                    new LimitedPortInfo(port, protocol)));
            }
        }

        /// <summary>
        /// The kernel prints the address as 32-bit words in host byte order: one for IPv4, four for IPv6.
        /// </summary>
        private static IPAddress ParseAddress(string hex)
        {
            var bytes = new List<byte>();
            for (var i = 0; i < hex.Length; i += 8)
            {
                var word = uint.Parse(hex.Substring(i, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                bytes.AddRange(BitConverter.GetBytes(word));
            }
            return new IPAddress(bytes.ToArray());
        }
    }
}
