using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using JalviBex.OneClient;
using JalviBex.Tools;
using Microsoft.Win32;
using Xunit;

namespace JalviBex.Tests.Foundation
{
    public class ResolversTests
    {
        [Fact]
        public void DefaultNamespaceGivesTheRootsEveryPartReads()
        {
            // With no --namespace argument the namespace is "default".
            Assert.Equal("default", Resolvers.CurrentNamespace);
            Assert.Equal(@"SOFTWARE\JalviBex", Resolvers.CompanyRegistry);
            Assert.Equal(@"SOFTWARE\JalviBex\NS\default", Resolvers.RootRegistry);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex", "NS", "default"),
                Resolvers.RootSystemDataPath);
        }

        [Theory]
        [InlineData("abc", "x", "--namespace=abc")]
        [InlineData("first", "--Namespace=first", "--namespace=second")]
        [InlineData("default", "--namespace=")]
        [InlineData("default", "x")]
        public void NamespaceComesFromTheCommandLine(string expected, params string[] args)
        {
            Assert.Equal(expected, Resolvers.ParseNamespace(args));
        }
    }

    public class NotifyPropertyChangedBaseTests
    {
        private sealed class Model : NotifyPropertyChangedBase
        {
            private int _value;
            public readonly List<string> Log = new List<string>();

            public int Value
            {
                get => _value;
                // Set returns whether the value changed; the event is raised before the callback
                // runs.
                set => Changed = Set(ref _value, value, () => Log.Add("onChanged"));
            }

            public bool Changed;
            public void SetOther(int v) => Set(ref _value, v, null, "Other");
            /// <summary>
            /// With no name given, the caller's member name is used, here "Refresh".
            /// </summary>
            public void Refresh() => RaisePropertyChanged();
        }

        [Fact]
        public void SetRaisesOnlyForANewValue()
        {
            var model = new Model();
            model.PropertyChanged += (s, e) => model.Log.Add(e.PropertyName);

            model.Value = 5;
            Assert.True(model.Changed);
            Assert.Equal(new[] { "Value", "onChanged" }, model.Log);

            model.Log.Clear();
            model.Value = 5;
            Assert.False(model.Changed);
            Assert.Empty(model.Log);

            model.SetOther(6);
            model.Refresh();
            Assert.Equal(new[] { "Other", "Refresh" }, model.Log);
        }
    }

    public class ToolsRulesTests
    {
        [Fact]
        public void UriHelperSplitsAProxyAddress()
        {
            UriHelper.ParseAddress("http://us:er:pw@host:8080", out var scheme, out var host, out var port, out var user, out var password);
            // The password is split off at the last colon before '@', so the user name may itself
            // contain colons.
            Assert.Equal(new[] { "http://", "us:er", "pw", "host", "8080" }, new[] { scheme, user, password, host, port });

            // A trailing colon with no port gives an empty port string.
            UriHelper.ParseAddress("h:", out _, out host, out port, out _, out _);
            Assert.Equal(new[] { "h", "" }, new[] { host, port });

            // A user part with no host throws a plain Exception with this message.
            Assert.Equal("Empty host value", Assert.Throws<Exception>(() => UriHelper.ParseAddress("u@", out _, out _, out _, out _, out _)).Message);
            Assert.Throws<ArgumentNullException>(() => UriHelper.ParseAddress(null, out _, out _, out _, out _, out _));
        }

        [Fact]
        public void BackoffGrowsExponentiallyUpToTheMaximum()
        {
            // Attempt 0 means no wait.
            Assert.Equal(TimeSpan.Zero, Backoff.GetExponentialBackoffTimeout(0, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(2)));
            // Sampled repeatedly so that the bound must hold on every call: attempt 4 with a 2 s
            // step stays within 1 to 16 s.
            for (var i = 0; i < 50; i++)
            {
                var timeout = Backoff.GetExponentialBackoffTimeout(4, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(2));
                Assert.InRange(timeout.TotalSeconds, 1, 16);
                // Attempt 31 must stay capped at the 60 s maximum.
                Assert.InRange(Backoff.GetExponentialBackoffTimeout(31, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(2)).TotalSeconds, 1, 60);
            }

            Assert.Throws<ArgumentOutOfRangeException>(() => Backoff.GetExponentialBackoffTimeout(1, TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(2)));
            Assert.Throws<ArgumentOutOfRangeException>(() => Backoff.GetExponentialBackoffTimeout(1, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(-2)));
        }

        [Fact]
        public void TransactionIdIsAddedOnce()
        {
            // Format: "0000-" then 16 lowercase hex digits.
            Assert.Matches("^0000-[0-9a-f]{16}$", HeadersExtensions.CreateTransactionId());

            var headers = new HttpRequestMessage().Headers;
            Assert.True(headers.AddTransactionId());
            var id = headers.GetTransactionId();
            // A second add returns false and keeps the existing id.
            Assert.False(headers.AddTransactionId());
            Assert.Equal(id, headers.GetTransactionId());
            Assert.Equal("v", new[] { new KeyValuePair<string, string>("x-transaction", "v") }.GetTransactionId());
        }

        [Fact]
        public void Utf8StringsRoundTrip()
        {
            var ptr = MarshalExtensions.StringToPtrUtf8("Hé!");
            try
            {
                Assert.Equal("Hé!", MarshalExtensions.PtrToStringUtf8(ptr));
                // The length limits the bytes read, so one byte yields "H".
                Assert.Equal("H", MarshalExtensions.PtrToStringUtf8(ptr, 1));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            // An empty string yields IntPtr.Zero instead of an allocation, and a null pointer
            // reads back as null.
            Assert.Equal(IntPtr.Zero, MarshalExtensions.StringToPtrUtf8(""));
            Assert.Null(MarshalExtensions.PtrToStringUtf8(IntPtr.Zero));
        }

        [Fact]
        public void ScopeGuardRunsItsActionOnDispose()
        {
            var runs = 0;
            using (new ScopeGuard(() => runs++))
            {
                Assert.Equal(0, runs);
            }
            Assert.Equal(1, runs);
        }

        [Theory]
        [InlineData(ComputerReboot.Reason.Update, 0x80040002u)]
        [InlineData(ComputerReboot.Reason.Malware, 0x00050013u)]
        [InlineData(ComputerReboot.Reason.Malfunction, 0x00040006u)]
        [InlineData(ComputerReboot.Reason.Planned, 0x80040000u)]
        public void RebootReasonCodes(ComputerReboot.Reason reason, uint expected)
        {
            // GetReasonCode is private and static, so it is reached by reflection.
            var method = typeof(ComputerReboot).GetMethod("GetReasonCode", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(expected, (uint)method.Invoke(null, new object[] { reason }));
        }

        [Fact]
        public void FailuresOfTheWindowsOnlyCallsAreReported()
        {
            Assert.False(User.TryGetLoggedInUserSid(out var sid));
            // On failure the SID comes back as an empty string, not null.
            Assert.Equal("", sid);
            // A null Uri returns false, whereas the string overload throws.
            Assert.False(ExplorerShell.LaunchUrl((Uri)null));
            Assert.Throws<ArgumentNullException>(() => ExplorerShell.LaunchUrl((string)null));
        }
    }

    [Collection("Serial")]
    public class ToolsMachineTests
    {
        private const string SystemInformation = @"SYSTEM\CurrentControlSet\Control\SystemInformation";

        [Theory]
        [InlineData("Example Virtual Platform", true)]
        [InlineData("Desktop", false)]
        [InlineData(null, false)]
        public void VirtualMachineIsToldByTheProductName(string productName, bool expected)
        {
            using (var registry = new RegistryValues())
            {
                if (productName != null)
                {
                    // The product name is read from the 64-bit view; in the null case nothing is
                    // set.
                    registry.Set(SystemInformation, "SystemProductName", productName, view: RegistryView.Registry64);
                }
                Assert.Equal(expected, Machine.IsVirtualMachine());
            }
        }

        [Fact]
        public void OnlyTheFirstGuardOfAnIdIsTheFirstInstance()
        {
            // A unique id keeps this test clear of guards left by other runs.
            var id = "FoundationTest" + Guid.NewGuid().ToString("N");
            using (var first = new SingleInstanceGuard(id))
            using (var second = new SingleInstanceGuard(id))
            {
                Assert.True(first.IsFirstInstance);
                Assert.False(second.IsFirstInstance);
                Assert.False(first.SendActivateRequest());
            }
        }
    }
}
