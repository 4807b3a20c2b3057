using System;
using System.Collections.Generic;
using System.Linq;
using JalviBex.SwupUI;
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;
using Xunit;

namespace JalviBex.Tests.Swup
{
    /// <summary>
    /// Covers how UpdateItem reads its JSON fields, how status values map to stages, and which
    /// fields the item equality comparer compares.
    /// </summary>
    public class SwupModelTests
    {
        private readonly SwupEnv _env = new SwupEnv();

        /// <summary>
        /// Items are always read as an array, so the single object is wrapped in brackets. Single()
        /// fails the test if parsing yields no item or more than one.
        /// </summary>
        private UpdateItem Read(string json)
        {
            _env.Stub.SetJson("x.items", "[" + json + "]");
            return _env.Api.GetValue<UpdateItem[]>("x.items").Single();
        }

        [Fact]
        public void UpdateItemReadsItsJsonFields()
        {
            // Ten ids are used so the CVE text has to wrap. It wraps after the eighth id.
            var ids = Enumerable.Range(1, 10).Select(i => "CVE-" + i).ToArray();
            // Severity 0 and an unparsable description URL are the edge cases checked below.
            var item = Read("{\"update_id\":\"A\",\"user_friendly_update_name\":\"Friendly\",\"service_pack\":\"SP1\",\"severity\":0," +
                            "\"cve_id\":[" + string.Join(",", ids.Select(id => "\"" + id + "\"")) + "]," +
                            "\"description_url\":\"not a url\",\"status\":{\"value\":\"installation_failed\",\"code\":\"112\"}}");

            Assert.Equal("Friendly", item.Name);
            Assert.Equal("SP1", item.ServicePack);
            Assert.Equal(ids, item.CveInfos.Select(cve => cve.CveId));
            // With ten ids the text is "CVE-1, …, CVE-8, " then a line break, then "CVE-9,
            // CVE-10". The ", " separator stays before the break.
            Assert.Equal(string.Join(", ", ids.Take(8)) + ", " + Environment.NewLine + "CVE-9, CVE-10", item.CveInfosText);
            Assert.EndsWith("CVE-1", item.CveInfos[0].CveUrl.ToString());
            Assert.False(item.IsDescriptionUriValid);
            Assert.Null(item.DescriptionUri);
            // Severity 0 sorts as int.MaxValue, so it lands after every nonzero severity. Severity
            // 2 below sorts as 2.
            Assert.Equal(int.MaxValue, item.SeveritySortIndex);
            Assert.Equal(UpdateStatusValue.InstallationFailed, item.Status.Value);
            // The clone shares the same Status instance, so a status change on either item shows
            // on both.
            Assert.Same(item.Status, item.ShallowClone().Status);

            // Without user_friendly_update_name, Name is vendor, product and service pack joined
            // by spaces: "Vendor Software SP".
            var plain = Read("{\"vendor\":\"Vendor\",\"product_name\":\"Software\",\"service_pack\":\"SP\",\"severity\":2,\"description_url\":\"https://x.test/d\"}");
            Assert.Equal("Vendor Software SP", plain.Name);
            Assert.Equal(2, plain.SeveritySortIndex);
            Assert.True(plain.IsDescriptionUriValid);
        }

        /// <summary>
        /// Code "0", whitespace and 3010 on a completed install all show no code. A manual-download
        /// code is a URL that is shown as the code and makes the item downloadable but not
        /// retryable.
        /// </summary>
        [Theory]
        [InlineData("installation_failed", "112", "Error", "112", true, false)]
        [InlineData("installation_failed", "0", "Error", "", true, false)]
        [InlineData("installation_completed", "3010", "Succeeded", "", false, false)]
        [InlineData("installation_failed", " ", "Error", "", true, false)]
        [InlineData("file_manual_download_required", "https://x.test/p", "Error", "https://x.test/p", false, true)]
        public void StatusCodeDrivesStageRetryAndDownload(string value, string code, string stage, string displayCode, bool retryable, bool downloadable)
        {
            var status = Read(SwupEnv.Item("A", status: value, code: code)).Status;

            Assert.Equal(stage, status.Stage.ToString());
            Assert.Equal(stage == "Error", status.Error);
            Assert.Equal(displayCode, status.DisplayCode);
            Assert.Equal(retryable, status.IsRetryable);
            Assert.Equal(downloadable, status.IsDownloadable);
        }

        /// <summary>
        /// A fake item changes only the display-facing members. Value and Code keep what was
        /// reported.
        /// </summary>
        [Fact]
        public void FakeItemShowsAsRequestedAndKeepsTheReportedStatus()
        {
            var item = Read(SwupEnv.Item("A", status: "installation_failed", code: "112"));
            item.IsFake = true;

            Assert.Equal(UpdateStatusValue.InstallationRequested, item.Status.DisplayValue);
            Assert.Equal("", item.Status.DisplayCode);
            Assert.Equal(UpdateStage.InQueue, item.Status.Stage);
            Assert.False(item.Status.IsRetryable);
            Assert.Equal(UpdateStatusValue.InstallationFailed, item.Status.Value);
            Assert.Equal("112", item.Status.Code);
        }

        [Fact]
        public void StatusValuesMapToStages()
        {
            var expected = new Dictionary<UpdateStatusValue, UpdateStage>
            {
                [UpdateStatusValue.Unknown] = UpdateStage.None,
                [UpdateStatusValue.InstallationRequested] = UpdateStage.InQueue,
                [UpdateStatusValue.InstallationWillContinueAfterReboot] = UpdateStage.InQueue,
                [UpdateStatusValue.InstallationExecuting] = UpdateStage.InProgress,
                [UpdateStatusValue.FileDownloading] = UpdateStage.InProgress,
                [UpdateStatusValue.FileDownloadCompleted] = UpdateStage.InProgress,
                [UpdateStatusValue.PendingUserAction] = UpdateStage.InProgress,
                [UpdateStatusValue.InstallationFailed] = UpdateStage.Error,
                [UpdateStatusValue.InstallationCanceled] = UpdateStage.Error,
                [UpdateStatusValue.FileDownloadFailed] = UpdateStage.Error,
                [UpdateStatusValue.FileManualDownloadRequired] = UpdateStage.Error,
                [UpdateStatusValue.FileValidationFailed] = UpdateStage.Error,
                [UpdateStatusValue.FileIsMissing] = UpdateStage.Error,
                [UpdateStatusValue.InstallationHungUp] = UpdateStage.Error,
                [UpdateStatusValue.InstallationCompletedPendingReboot] = UpdateStage.Succeeded,
                [UpdateStatusValue.InstallationCompleted] = UpdateStage.Succeeded,
                [UpdateStatusValue.InstallationExcluded] = UpdateStage.None,
            };

            // The count check fails when a new UpdateStatusValue is added without a stage here.
            Assert.Equal(expected.Count, Enum.GetValues(typeof(UpdateStatusValue)).Length);
            Assert.All(expected, pair => Assert.Equal(pair.Value, pair.Key.ToUpdateStage()));
        }

        /// <summary>
        /// Only the name case stays equal, because the comparer ignores Name.
        /// </summary>
        [Theory]
        [InlineData("id", false)]
        [InlineData("time", false)]
        [InlineData("value", false)]
        [InlineData("code", false)]
        [InlineData("fake", false)]
        [InlineData("name", true)]
        public void ComparerLooksAtIdTimeStatusAndFake(string changed, bool equal)
        {
            // Builds an item that differs from the baseline only in the named field. Passing ""
            // gives the baseline.
            UpdateItem Make(string field)
            {
                var item = new UpdateItem
                {
                    UpdateId = field == "id" ? "B" : "A",
                    InstallationTime = field == "time" ? 2 : 1,
                    Name = field == "name" ? "n2" : "n",
                    IsFake = field == "fake",
                };
                item.Status.Value = field == "value" ? UpdateStatusValue.InstallationCompleted : UpdateStatusValue.InstallationFailed;
                item.Status.Code = field == "code" ? "2" : "1";
                return item;
            }

            Assert.Equal(equal, new UpdateItemEqualityComparer().Equals(Make(""), Make(changed)));
        }
    }

    public class SwupRuleTests
    {
        private readonly SwupEnv _env = new SwupEnv();

        /// <summary>
        /// A reboot is required only when a restart is pending and work is not allowed.
        /// </summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(true, true, false)]
        [InlineData(false, false, false)]
        public void RebootIsRequiredWhenPendingAndWorkIsNotAllowed(bool pending, bool allowed, bool required)
        {
            _env.Api.SetValue(SwupEnv.RestartNeeded, pending);
            _env.Api.SetValue(SwupEnv.AllowWork, allowed);

            Assert.Equal(required, _env.Misc.IsRebootRequired());
        }

        [Theory]
        [InlineData("no_operation", false)]
        [InlineData("scan", true)]
        public void EngineIsBusyUnlessNoOperation(string operation, bool busy)
        {
            _env.Api.SetValue(SwupEnv.CurrentOperation, operation);

            Assert.Equal(busy, _env.Misc.IsSwupEngineBusy());
        }

        /// <summary>
        /// A reason is the header and the text joined by a space. A missing string shows as "►"
        /// plus its resource key.
        /// </summary>
        [Fact]
        public void ReasonsAreHeaderAndTextWithMarkersForMissingStrings()
        {
            var info = _env.Provider.NoAdminRights();
            Assert.False(info.CanExecute);
            Assert.Equal("Unavailable: no admin", info.Reason);

            Assert.True(_env.Provider.Available().CanExecute);
            Assert.Null(_env.Provider.Available().Reason);

            var none = new FakeResources();
            none.Strings.Clear();
            Assert.Equal("►SwupUI.UnavailableOperation ►SwupUI.SwupAgentIsBusyText1", new CanExecuteInfoProvider(none).SwupIsBusy().Reason);
        }

        /// <summary>
        /// A null method counts as installable, the same as Automatic. The header resolves, but
        /// these reason ids show with the missing-string marker.
        /// </summary>
        [Theory]
        [InlineData(DownloadMethods.Unavailable, false, "CannotInstallReason_Unavailable")]
        [InlineData(DownloadMethods.AcceptEula, false, "CannotInstallReason_AcceptEula")]
        [InlineData(DownloadMethods.AcquireFromVendor, false, "CannotInstallReason_AcquireFromVendor")]
        [InlineData(DownloadMethods.EnterCaptcha, false, "CannotInstallReason_EnterCaptcha")]
        [InlineData(DownloadMethods.Automatic, true, null)]
        [InlineData(null, true, null)]
        public void DownloadMethodDecidesAvailability(string method, bool canInstall, string reasonId)
        {
            var info = _env.Provider.GetByDownloadMethod(method);

            Assert.Equal(canInstall, info.CanExecute);
            Assert.Equal(reasonId == null ? null : "Unavailable: ►SwupUI." + reasonId, info.Reason);
        }

        private sealed class Reporter : IErrorReporter
        {
            public readonly List<Tuple<string, Exception>> Calls = new List<Tuple<string, Exception>>();

            public void ReportError(string message, Exception exception = null) => Calls.Add(Tuple.Create(message, exception));
        }

        /// <summary>
        /// Without a message, the exception's own message is reported. With rethrow, the error is
        /// still reported before it propagates.
        /// </summary>
        [Fact]
        public void ErrorHandlingReportsAndSwallowsUnlessRethrow()
        {
            var reporter = new Reporter();
            var error = new InvalidOperationException("boom");

            reporter.WithErrorHandling(() => throw error, "failed");
            reporter.WithErrorHandling(() => throw error);
            Assert.Throws<InvalidOperationException>(() => reporter.WithErrorHandling(() => throw error, "again", rethrow: true));

            Assert.Equal(new[] { "failed", "boom", "again" }, reporter.Calls.Select(call => call.Item1));
            Assert.All(reporter.Calls, call => Assert.Same(error, call.Item2));
        }
    }
}
