using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using JalviBex.Api;
using Xunit;

namespace JalviBex.Tests.Api
{
    /// <summary>
    /// The wrappers of product libraries that have no stand-in: only their load-failure path runs here.
    /// </summary>
    [Collection("Serial")]
    public class WrapperTests
    {
        [Fact]
        public void ScanningWrappersReportTheMissingLibrary()
        {
            // Without the native library, each wrapper fails with CannotLoadDll, including the
            // static cache reset.
            Assert.Equal(ScanApiError.CannotLoadDll, Assert.Throws<ScanApiException>(() => new ScanApi(_ => { })).ErrorCode);
            Assert.Equal(ScanApiError.CannotLoadDll, Assert.Throws<ScanApiException>(() => new QuarantineApi(_ => { })).ErrorCode);
            Assert.Equal(ScanApiError.CannotLoadDll, Assert.Throws<ScanApiException>(() => ScanApi.ResetKarmaCache()).ErrorCode);
        }

        [Fact]
        public void ClientWrappersDegradeWithoutTheLibrary()
        {
            // Only the fact that AuaApi throws is checked, not the exception type.
            Assert.ThrowsAny<Exception>(() => new AuaApi());

            // These wrappers still construct, and return error codes or do nothing instead of
            // throwing.
            using (var oneClient = new OneClientApi())
            {
                Assert.Equal(OneClientErrorCode.Unavailable, oneClient.Synchronize());
                KeyGetEventArgs key = oneClient.RetrieveReinstallKeyAsync().Result;
                Assert.NotEqual(OneClientErrorCode.SUCCESS, key.Error);
                Assert.Null(key.ReinstallKey);
            }

            using (CuifApi cuif = CuifApi.CreateAnonymousDataPeer(CuifApi.CuifApi_SameSession))
            {
                cuif.Trigger("@Help\\Triggers:show");
                cuif.SetValue("@Help\\Triggers:topic", "\"x\"");
            }
        }

        [Fact]
        public void ListeningForProductUpdatesWithoutTheLibraryIsLoggedNotThrown()
        {
            using (var log = new LogCapture())
            using (var listener = new ProductUpdateListener("tests"))
            {
                listener.StartListening();
                // The failure is logged; the test would fail if StartListening threw instead.
                Assert.True(log.Contains("Error: Failed to listen for product updates"));
            }
        }

        private class Listener : ProductUpdateListener
        {
            public Listener(Func<DateTime, OneClientProductUpdateResponse> handler) : base("tests", handler) { }

            public OneClientProductUpdateResponse Ask(DateTime time) => OnProductUpdateNotification(time);
        }

        [Fact]
        public void ProductUpdateAnswerComesFromTheHandler()
        {
            DateTime asked = default;
            // With a null handler, the listener answers Ok.
            Assert.Equal(OneClientProductUpdateResponse.Ok, new Listener(null).Ask(DateTime.Now));
            Assert.Equal(OneClientProductUpdateResponse.Defer,
                new Listener(t => { asked = t; return OneClientProductUpdateResponse.Defer; }).Ask(new DateTime(2020, 1, 2)));
            Assert.Equal(new DateTime(2020, 1, 2), asked);
        }

        [Fact]
        public void QuarantineItemIsReadFromNativeMemory()
        {
            IntPtr first = Marshal.StringToHGlobalUni("archive.zip:a.exe");
            IntPtr second = Marshal.StringToHGlobalUni("archive.zip:b.dll");
            // SubItems is a null-terminated array of string pointers: three slots hold two strings
            // and the terminator.
            IntPtr subItems = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(subItems, 0, first);
            Marshal.WriteIntPtr(subItems, IntPtr.Size, second);
            Marshal.WriteIntPtr(subItems, 2 * IntPtr.Size, IntPtr.Zero);
            var native = new QuarantineItemNative
            {
                StructSize = new UIntPtr((uint) Marshal.SizeOf(typeof(QuarantineItemNative))),
                Id = 7,
                TypeSPApi = 2,
                Type = "file",
                MalwareName = "Trojan.Test",
                FilePath = @"C:\tmp\archive.zip",
                InfectionType = "Riskware",
                SubItems = subItems,
                PendingReboot = true
            };
            IntPtr item = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(QuarantineItemNative)));
            try
            {
                // fDeleteOld is false because item points to freshly allocated memory with nothing
                // to free.
                Marshal.StructureToPtr(native, item, false);
                QuarantineItem read = QuarantineItem.FromNative(item);

                Assert.Equal(7, read.Id);
                Assert.Equal(2, read.TypeSPApi);
                // FileName and FilePath both come from the native FilePath, and Type comes from
                // InfectionType.
                Assert.Equal(@"C:\tmp\archive.zip", read.FileName);
                Assert.Equal(@"C:\tmp\archive.zip", read.FilePath);
                Assert.Equal("Trojan.Test", read.MalwareName);
                Assert.Equal("Riskware", read.Type);
                Assert.True(read.PendingReboot);
                Assert.Equal(new[] { "archive.zip:a.exe", "archive.zip:b.dll" }, read.SubItems);

                // Frees the strings marshalled into item. The SubItems memory is plain pointers
                // and is freed in the finally block.
                Marshal.DestroyStructure(item, typeof(QuarantineItemNative));
                native.SubItems = IntPtr.Zero;
                Marshal.StructureToPtr(native, item, false);
                // A zero SubItems pointer must give an empty list, not null.
                Assert.Empty(QuarantineItem.FromNative(item).SubItems);
                Marshal.DestroyStructure(item, typeof(QuarantineItemNative));
            }
            finally
            {
                Marshal.FreeHGlobal(item);
                Marshal.FreeHGlobal(subItems);
                Marshal.FreeHGlobal(first);
                Marshal.FreeHGlobal(second);
            }
        }

        [Theory]
        [InlineData(IpcErrorCode.Timeout, typeof(TimeoutException))]
        [InlineData(IpcErrorCode.InvalidParameter, typeof(ArgumentException))]
        [InlineData(IpcErrorCode.Cancelled, typeof(OperationCanceledException))]
        [InlineData(IpcErrorCode.NoSuchChannel, typeof(IpcException))]
        public void IpcErrorsMapToExceptions(IpcErrorCode code, Type expected)
        {
            Exception e = Assert.Throws(expected, () => IpcDll.CheckErrorCode(code));
            // Only IpcException carries the code, so for the standard exceptions this comparison
            // always passes.
            Assert.Equal(code, (e as IpcException)?.ErrorCode ?? code);
            // Success must not throw.
            IpcDll.CheckErrorCode(IpcErrorCode.Success);
        }

        [Fact]
        public void SettingInfoComparesNameWithoutCase()
        {
            var volume = new SettingInfo { SettingName = "Volume", SettingType = CosmosType.Int };
            var lower = new SettingInfo { SettingName = "volume", SettingType = CosmosType.Int };

            // Equality and the hash ignore the case of the name, but the setting type still
            // counts.
            Assert.True(volume == lower);
            Assert.Equal(volume.GetHashCode(), lower.GetHashCode());
            Assert.True(volume != new SettingInfo { SettingName = "Volume", SettingType = CosmosType.String });
        }

        [Fact]
        public void SettingExceptionKeepsTheNameThroughSerialization()
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, new SettingNotFoundException("a.b", "gone"));
                stream.Position = 0;
                var copy = (SettingNotFoundException) formatter.Deserialize(stream);

                // SettingName must survive the serialization round trip, not only the message.
                Assert.Equal("a.b", copy.SettingName);
                Assert.Equal("gone", copy.Message);
            }
        }
    }
}
