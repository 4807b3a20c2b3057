using System;
using System.IO;
using JalviBex.OneClient;
using JalviBex.ScanWizard;
using JalviBex.ScanWizard.Helpers;
using Microsoft.Win32;
using Xunit;

namespace JalviBex.Tests.ScanWizard
{
    /// <summary>
    /// Install/uninstall through the product's InstallPath in HKLM and a RegSvr32.exe script first on PATH.
    /// </summary>
    [Collection("Serial")]
    public class ScanWizardRegistryTests : IDisposable
    {
        private static readonly string OneClientKey = Resolvers.RootRegistry + @"\OneClient";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "jb-scanwizard-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldPath = Environment.GetEnvironmentVariable("PATH");
        private readonly bool _keyExisted;
        private readonly string _dll;

        public ScanWizardRegistryTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "ui"));
            // The DLL name follows OS bitness, for example quanerelcontextmenu_64.dll on a 64-bit
            // system.
            _dll = Path.Combine(_dir, "ui", "quanerelcontextmenu_" + (Environment.Is64BitOperatingSystem ? "64" : "32") + ".dll");
            using (var hklm = Hklm())
            using (var key = hklm.OpenSubKey(OneClientKey))
            {
                _keyExisted = key != null;
            }
            // Prepending the temp folder puts the fake RegSvr32.exe first on PATH.
            Environment.SetEnvironmentVariable("PATH", _dir + Path.PathSeparator + _oldPath);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _oldPath);
            using (var hklm = Hklm())
            {
                if (_keyExisted)
                {
                    // An existing key keeps everything but the InstallPath value.
                    using (var key = hklm.OpenSubKey(OneClientKey, true)) key?.DeleteValue("InstallPath", false);
                }
                else
                {
                    hklm.DeleteSubKeyTree(OneClientKey, false);
                }
                hklm.DeleteSubKeyTree(@"Software\JalviBexTests\ScanWizard", false);
            }
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ContextMenu_RegistersAndUnregistersThroughRegSvr32()
        {
            WriteRegSvr32(0);
            // Register fails first because InstallPath is absent, then because the DLL file is
            // missing.
            Assert.False(ContextMenuRegistration.Register());
            SetInstallPath();
            Assert.False(ContextMenuRegistration.Register());

            File.WriteAllText(_dll, "");
            Assert.True(ContextMenuRegistration.Register());
            // The script writes each argument followed by '|', then "set" only when REGISTRY_ONLY
            // is defined. Unregister(true) defines it; Register does not.
            Assert.Equal($"/s|{_dll}|", File.ReadAllText(Path.Combine(_dir, "args")).Trim());

            Assert.True(ContextMenuRegistration.Unregister(true));
            Assert.Equal($"/s|/u|{_dll}|set", File.ReadAllText(Path.Combine(_dir, "args")).Trim());

            // A non-zero exit code from RegSvr32 makes Register return false.
            WriteRegSvr32(1);
            Assert.False(ContextMenuRegistration.Register());
        }

        [Fact]
        public void RegistryEx_ReadsStringOrNull()
        {
            using (var hklm = Hklm())
            using (var key = hklm.CreateSubKey(@"Software\JalviBexTests\ScanWizard"))
            {
                key.SetValue("Name", "value");
            }
            Assert.Equal("value", RegistryEx.ReadString(@"Software\JalviBexTests\ScanWizard", "Name"));
            // A missing value and a missing key both read as null.
            Assert.Null(RegistryEx.ReadString(@"Software\JalviBexTests\ScanWizard", "Missing"));
            Assert.Null(RegistryEx.ReadString(@"Software\JalviBexTests\Missing", "Name"));
        }

        private static RegistryKey Hklm() => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        private void SetInstallPath()
        {
            using (var hklm = Hklm())
            using (var key = hklm.CreateSubKey(OneClientKey))
            {
                key.SetValue("InstallPath", _dir);
            }
        }

        private void WriteRegSvr32(int exitCode)
        {
            var script = Path.Combine(_dir, "RegSvr32.exe");
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s|' \"$@\" > \"" + Path.Combine(_dir, "args") + "\"\necho \"${REGISTRY_ONLY+set}\" >> \"" + Path.Combine(_dir, "args") + "\"\nexit " + exitCode + "\n");
            // The script runs through its shebang line, so it must be made executable before
            // Register starts it.
            System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
        }
    }
}
