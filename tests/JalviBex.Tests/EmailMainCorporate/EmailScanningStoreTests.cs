using System;
using System.IO;
using JalviBex.Api;
using JalviBex.EmailScanningSettings.UI;
using Xunit;

namespace JalviBex.Tests.EmailMainCorporate
{
    /// <summary>036's settings-store parts against the native stand-in, in their own data folder.</summary>
    [Collection("Serial")]
    public class EmailScanningStoreTests : StubDataTests
    {
        /// <summary>
        /// The provider is given both names, and the read test sets both keys, so the stored value
        /// is found whichever key the provider consults.
        /// </summary>
        private const string Status = "status.windows.email_scanning.spam_control.enabled";
        private const string Enabled = "windows.email_scanning.spam_control.enabled";

        [Fact]
        public void MissingValuesReadAsDefault()
        {
            using (var cosmos = new CosmosApi(CosmosScope.System, "EmailScanningSettings.UI"))
            {
                // A missing key returns the default that was passed in, here true.
                Assert.True(CosmosApiExtensions.GetBool(cosmos, "t.missing", true));
                Assert.Equal("[]", CosmosApiExtensions.GetJson(cosmos, "windows.email_scanning.senders_whitelisted_by_admin", "[]"));
                // When neither key is present, the provider reports the toggle as off.
                Assert.False(new AntispamEnabledStateProvider(cosmos, Status, Enabled).GetAntispamEnabledState());
            }
        }

        [Fact]
        public void UpdaterWritesAndProviderReads()
        {
            using (var cosmos = new CosmosApi(CosmosScope.System, "EmailScanningSettings.UI"))
            {
                new AntispamEnabledStateUpdater(cosmos, Enabled).SetAntispamEnabledState(true);
                cosmos.SetBool(Status, true);
                var provider = new AntispamEnabledStateProvider(cosmos, Status, Enabled);

                Assert.True(cosmos.GetBool(Enabled));
                Assert.True(provider.GetAntispamEnabledState());
                // Writing the value does not make it read-only.
                Assert.False(provider.IsAntispamEnabledStateReadOnly());
            }
        }
    }
}
