/*
 * Exposes the entry assembly's simple name, or a fixed fallback string.
 */
using System.Reflection;

namespace JalviBex.RadarTools.Entities
{
    internal class AssemblyEntries
    {
        /// <summary>
        /// Computed once per process; the fallback is used when the entry assembly or its name is
        /// null.
        /// </summary>
        internal static readonly string AssemblyName = Assembly.GetEntryAssembly()?.GetName().Name ?? "selvizo";
    }
}
