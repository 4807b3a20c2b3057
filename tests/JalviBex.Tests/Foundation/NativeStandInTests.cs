using System;
using System.IO;
using System.Runtime.InteropServices;
using JalviBex.OneClient;
using JalviBex.Tools;
using JalviBex.Utils;
using Xunit;

namespace JalviBex.Tests.Foundation
{
    /// <summary>Runs through the native stand-in (stubs/native), which serves kernel32 and the settings DLL here.</summary>
    [Collection("Serial")]
    public class NativeStandInTests
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void FreeStringPtr(IntPtr value);

        [Fact]
        public void DllLoaderResolvesTheFirstExportedName()
        {
            var loader = new DllLoader("jalvibex_settings_32.dll", "jalvibex_settings_64.dll");
            // Freeing a null string pointer must be accepted.
            loader.ResolveFunction<FreeStringPtr>("JbSettings_FreeString")(IntPtr.Zero);
            // Names are tried in order and the first exported one is returned.
            Assert.NotNull(loader.ResolveFunction<FreeStringPtr>("JbSettings_Missing", "JbSettings_FreeString"));
            Assert.Throws<EntryPointNotFoundException>(() => loader.ResolveFunction<FreeStringPtr>("JbSettings_Missing"));
            // A second Dispose must be harmless.
            loader.Dispose();
            loader.Dispose();

            // With loadLibrary the DLL is loaded in the constructor, so a missing file throws
            // there; otherwise it throws on the first lookup.
            Assert.Throws<DllNotFoundException>(() => new DllLoader("missing_32.dll", "missing_64.dll", loadLibrary: true));
            Assert.Throws<DllNotFoundException>(() => new DllLoader("missing_32.dll", "missing_64.dll").ResolveFunction<FreeStringPtr>("X"));
        }

        [Fact]
        public void CrashDumpsAreEnabledAndReverted()
        {
            var dumps = Path.Combine(Resolvers.RootSystemDataPath, "CrashDumps");
            string created = null;
            // Remembers the highest ancestor that does not yet exist, so cleanup removes only
            // folders the call created.
            for (var dir = dumps; dir != null && !Directory.Exists(dir); dir = Path.GetDirectoryName(dir)) created = dir;
            try
            {
                var reverter = CrashDump.EnableCrashDumps();
                Assert.True(Directory.Exists(dumps));
                reverter.Dispose();
                // The reverter must tolerate being disposed twice.
                reverter.Dispose();
            }
            finally
            {
                if (created != null && Directory.Exists(created)) Directory.Delete(created, true);
            }
        }
    }
}
