using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JalviBex.ActionOnInfectionUI;
using JalviBex.Api;
using JalviBex.Api.Stub;
using Newtonsoft.Json;
using Xunit;
using InfectionAction = JalviBex.ActionOnInfectionUI.Action;

namespace JalviBex.Tests.InfectionBlocking
{
    /// <summary>
    /// 026 ActionOnInfectionUI: the Base64 command line, the infection JSON and the exclusion rule.
    /// </summary>
    public class ActionOnInfectionTests
    {
        private const string J = "{\"infection_type\":\"riskware\",\"alert_type\":\"oas\",\"object_type\":\"file\",\"read_only\":false,"
            + "\"recommended\":\"quarantine\",\"file_name\":\"a.exe\",\"location\":\"C:\\\\dir\",\"threat\":\"Foo\",\"available\":\"exclude\"}";
        private const string AdminPaths = "windows.scanning_exclusions.excluded_paths_by_admin";
        private const string Apps = "windows.computer_security.internal.excluded_apps";
        private const string Paths = "windows.computer_security.internal.excluded_paths";

        private static string B(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        [Fact]
        public void InfectionSwitchSelectsActionDialog()
        {
            var options = new ProgramOptions(new[] { B("/Infection=" + J) });

            Assert.Equal(WorkMode.SelectDialog, options.WorkMode);
            Assert.Equal(J, options.InfectionJson);
            Assert.Equal(InfectionType.Riskware, options.Infection.InfectionType);
            Assert.Equal(AlertType.Oas, options.Infection.AlertType);
            Assert.Equal(ObjectType.File, options.Infection.ObjectType);
            Assert.Equal(InfectionAction.Quarantine, options.Infection.Recommended);
            // "available" may be a single string; it is read as a one-item list.
            Assert.Equal(new List<InfectionAction> { InfectionAction.Exclude }, options.Infection.Available);
            Assert.Equal(@"C:\dir", options.Infection.Location);
        }

        [Fact]
        public void RemoveDialogReadsAvailableArray()
        {
            var json = J.Replace("\"available\":\"exclude\"", "\"available\":[\"delete\",\"block\"]");
            var options = new ProgramOptions(new[] { B("/RemoveDialog=" + json) });

            Assert.Equal(WorkMode.RemoveDialog, options.WorkMode);
            Assert.Equal(new List<InfectionAction> { InfectionAction.Delete, InfectionAction.Block }, options.Infection.Available);
        }

        [Theory]
        [InlineData("/ExcludeDialog=", WorkMode.ExcludeDialog)]
        [InlineData("/ElevateToExclude=", WorkMode.ElevateToExclude)]
        public void BadArgumentDroppedAndLaterSwitchWins(string later, WorkMode expected)
        {
            // An argument that is not valid Base64 is dropped, and the last valid switch decides
            // the mode.
            var options = new ProgramOptions(new[] { B(later + J), "%%%", B("/Infection=" + J) });

            Assert.Equal(expected, options.WorkMode);
        }

        [Fact]
        public void MissingEmptyOrMiscasedSwitchIsUnknown()
        {
            // Empty JSON and a lower-case switch name both give Unknown; malformed JSON after a
            // valid switch throws rather than being ignored.
            Assert.Equal(WorkMode.Unknown, new ProgramOptions(new[] { B("/Infection=") }).WorkMode);
            Assert.Equal(WorkMode.Unknown, new ProgramOptions(new[] { B("/infection=" + J) }).WorkMode);
            Assert.Equal(WorkMode.Unknown, new ProgramOptions(new string[0]).WorkMode);
            Assert.Throws<ArgumentNullException>(() => new ProgramOptions(null));
            Assert.Throws<JsonReaderException>(() => new ProgramOptions(new[] { B("/Infection={bad") }));
        }

        [Fact]
        public void Base64IsUtf8()
        {
            Assert.Equal("é", "é".ToBase64().FromBase64());
        }

        private static (bool result, SettingsProviderStub stub) Exclude(string json, SettingsProviderStub stub = null)
        {
            stub = stub ?? new SettingsProviderStub();
            var excluder = new Excluder(new SettingsApi(stub), new ProgramOptions(new[] { B("/ExcludeDialog=" + json) }));
            return (excluder.ExcludeInfectedApplication(), stub);
        }

        [Fact]
        public void RiskwareIsExcludedOnceByNameAndPath()
        {
            var (result, stub) = Exclude(J);
            // The expected path is built with Path.Combine as well, so it follows the platform's
            // separator rules.
            var expectedPath = JsonConvert.SerializeObject(Path.Combine(@"C:\dir\", "a.exe"));

            Assert.True(result);
            Assert.Equal("[{\"name\":\"Foo\",\"type\":\"Riskware\"}]", stub.GetJson(Apps));
            Assert.Equal("[{\"path\":" + expectedPath + ",\"type\":\"file\"}]", stub.GetJson(Paths));

            // The same threat in different case is not added again; both lists keep one entry.
            Assert.True(Exclude(J.Replace("\"Foo\"", "\"FOO\""), stub).result);
            Assert.Equal("[{\"name\":\"Foo\",\"type\":\"Riskware\"}]", stub.GetJson(Apps));
            Assert.Equal("[{\"path\":" + expectedPath + ",\"type\":\"file\"}]", stub.GetJson(Paths));
        }

        [Fact]
        public void WtsAlertExcludesAppOnlyAndVirusNothing()
        {
            // A wts alert excludes only the application; the path setting is never written.
            var (wts, wtsStub) = Exclude(J.Replace("\"oas\"", "\"wts\""));
            Assert.True(wts);
            Assert.Equal("[{\"name\":\"Foo\",\"type\":\"Riskware\"}]", wtsStub.GetJson(Apps));
            Assert.Throws<SettingNotFoundException>(() => wtsStub.GetJson(Paths));

            // A virus is not excluded at all and the call returns false.
            var (virus, virusStub) = Exclude(J.Replace("\"riskware\"", "\"virus\""));
            Assert.False(virus);
            Assert.Throws<SettingNotFoundException>(() => virusStub.GetJson(Apps));
            Assert.Throws<SettingNotFoundException>(() => virusStub.GetJson(Paths));
        }

        [Theory]
        [InlineData(SettingFlag.ReadOnly | SettingFlag.CanModify, false)]
        [InlineData(SettingFlag.None, false)]
        [InlineData(SettingFlag.CanModify, true)]
        public void AdminLockIsRespected(SettingFlag flags, bool expected)
        {
            var stub = new SettingsProviderStub();
            stub.SetFlags(AdminPaths, flags);

            Assert.Equal(expected, Exclude(J, stub).result);
            Assert.Equal(expected, HasValue(stub, Apps));
        }

        private static bool HasValue(SettingsProviderStub stub, string name)
        {
            try { return stub.GetJson(name) != null; }
            catch (SettingNotFoundException) { return false; }
        }

        [Fact]
        public void ExcludedAppTypeAndInequality()
        {
            var virus = JsonConvert.DeserializeObject<Infection>(J.Replace("\"riskware\"", "\"virus\""));
            var spyware = JsonConvert.DeserializeObject<Infection>(J.Replace("\"riskware\"", "\"spyware\""));
            var app = ExcludedApp.FromInfection(virus);

            // A virus is stored with type "Malware"; spyware keeps "Spyware".
            Assert.Equal("Malware", app.Type);
            Assert.Equal("Spyware", ExcludedApp.FromInfection(spyware).Type);
            // The inequality operators must accept null on either side.
            Assert.True(null != app);
            Assert.True((ExcludedPath)null != ExcludedPath.FromInfection(virus));
        }
    }
}
