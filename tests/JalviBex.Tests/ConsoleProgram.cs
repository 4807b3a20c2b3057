using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace JalviBex.Tests
{
    /// <summary>
    /// Runs a console program of the test output under Mono from the repository root, with the native stand-in's
    /// dllmap and the given stand-in data folder (none when null), and returns its exit code.
    /// </summary>
    internal static class ConsoleProgram
    {
        public static int Run(string exe, string args, string data)
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            Assert.True(File.Exists(Path.Combine(output, "libjalvibex_native.so")),
                "libjalvibex_native.so is not in the test output (built by stubs/native/JalviBex.Native.targets with gcc)");
            string root = output;
            while (!File.Exists(Path.Combine(root, "JalviBex.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(output, exe) + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = root,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_CONFIG"] = Path.Combine(root, "stubs", "mono.config");
            start.EnvironmentVariables.Remove("JALVIBEX_STUB_DATA");
            if (data != null)
                start.EnvironmentVariables["JALVIBEX_STUB_DATA"] = data;
            using (var process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), exe + " did not exit");
                return process.ExitCode;
            }
        }
    }
}
