using System.Collections.Generic;
using System.Linq;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.WebsitesUI;
using Xunit;

namespace JalviBex.Tests.BankingWebsites
{
    // App, EntryPoint, the windows and both window view models need WPF: built and read only.
    public class WebsitesUITests
    {
        private const string UserList = "windows.browsing_protection.internal.sites.list";
        private const string CommonList = "common.sites.list";

        [Theory]
        [InlineData(new[] { "/x", "/ALLOW=a.test", "/Allow=b.test" }, "a.test")]
        [InlineData(new string[0], "")]
        [InlineData(new[] { "/x" }, null)]
        public void AllowIsTheFirstAllowArgumentInAnyCase(string[] args, string expected)
        {
            Assert.Equal(expected, new ProgramOptions(args).Allow);
        }

        [Fact]
        public void PunycodeEncodesAndDecodesHostsAndKeepsInvalidInput()
        {
            Assert.Equal("xn--bcher-kva.de", Punycode.Encode("b\u00fccher.de"));
            Assert.Equal("b\u00fccher.de", Punycode.Decode("xn--bcher-kva.de"));
            Assert.Equal("a..b", Punycode.Encode("a..b"));
        }

        private readonly SettingsProviderStub _system = new SettingsProviderStub();
        private readonly SettingsProviderStub _user = new SettingsProviderStub();

        // Joined as App.Application_Startup does: store -> SettingsApi -> CachingSettingsApi -> model.
        private BrowsingProtectionModel NewModel()
        {
            _system.SetJson(CommonList, "[{\"allowed\":true,\"label\":\"\",\"url\":\"xn--bcher-kva.de\"},{\"allowed\":false,\"label\":\"\",\"url\":\"ads.test\"}]");
            _user.SetJson(UserList, "[{\"allowed\":true,\"label\":\"\",\"url\":\"ads.test\"},{\"allowed\":false,\"label\":\"\",\"url\":\"shop.test\"}]");
            return new BrowsingProtectionModel(new CachingSettingsApi(new SettingsApi(_system), true),
                new CachingSettingsApi(new SettingsApi(_user), true));
        }

        private static string[] Urls(IEnumerable<BrowsingProtectionModel.Site> sites)
        {
            return sites.Select(x => x.Url + (x.IsReadOnly ? " [r]" : "")).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void ListsMergeUserAndDecodedCommonSitesAndAllowWins()
        {
            var model = NewModel();

            Assert.False(model.IsCommonSitesReadOnly);
            Assert.Equal(new[] { "ads.test", "b\u00fccher.de [r]" }, Urls(model.AllowedSites));
            Assert.Equal(new[] { "shop.test" }, Urls(model.BlockedSites));
        }

        [Fact]
        public void ReadOnlyCommonListHidesUserSites()
        {
            var model = NewModel();
            _system.SetFlags(CommonList, SettingFlag.ReadOnly);

            Assert.True(model.IsCommonSitesReadOnly);
            Assert.Equal(new[] { "b\u00fccher.de [r]" }, Urls(model.AllowedSites));
            Assert.Equal(new[] { "ads.test [r]" }, Urls(model.BlockedSites));
        }

        [Fact]
        public void AddAndRemoveSaveTheUserListInPunycodeAndSkipReadOnlySites()
        {
            var model = NewModel();

            model.AddSite("m\u00fcnchen.test", false);
            string json = _user.GetJson(UserList);
            Assert.Contains("{\"allowed\":false,\"label\":\"\",\"url\":\"xn--mnchen-3ya.test\"}", json);
            Assert.Equal(new[] { "m\u00fcnchen.test", "shop.test" }, Urls(model.BlockedSites));

            model.AddSite("shop.test", true);
            Assert.Equal(new[] { "ads.test", "b\u00fccher.de [r]", "shop.test" }, Urls(model.AllowedSites));
            Assert.Equal(new[] { "m\u00fcnchen.test" }, Urls(model.BlockedSites));

            model.RemoveSites(model.AllowedSites.ToList());
            Assert.Equal(new[] { "b\u00fccher.de [r]" }, Urls(model.AllowedSites));
            Assert.DoesNotContain("shop.test", _user.GetJson(UserList));
        }

        [Fact]
        public void OutsideChangeReloadsTheUserListAndNotifies()
        {
            var model = NewModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            _user.SetJson(UserList, "[{\"allowed\":false,\"label\":\"\",\"url\":\"new.test\"}]");
            _user.InvokeSubscriptionHandlers(UserList);

            // ads.test is no longer allowed by the user, so the common block shows again.
            Assert.Equal(new[] { "ads.test [r]", "new.test" }, Urls(model.BlockedSites));
            Assert.Equal(new[] { "AllowedSites", "BlockedSites" }, changed);
        }
    }
}
