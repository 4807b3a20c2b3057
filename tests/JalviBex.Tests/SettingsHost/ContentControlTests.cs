using System;
using System.Collections.Generic;
using System.Linq;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.UI.Settings;
using Newtonsoft.Json;
using Xunit;

namespace JalviBex.Tests.SettingsHost
{
    /// <summary>
    /// 007: the curfew rules and the per-user parental control models.
    /// </summary>
    public class ContentControlTests
    {
        /// <summary>
        /// Sunday comes first.
        /// </summary>
        private static readonly string[] Days = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };

        private readonly SettingsProviderStub _stub = new SettingsProviderStub();
        private readonly SettingsApi _settings;

        public ContentControlTests()
        {
            _settings = new SettingsApi(_stub);
        }

        private static string Ranges(string day) => "common.time.curfew." + day + ".ranges";

        /// <summary>
        /// Stores an empty range list for each of the seven days. CurfewsModel throws if any day is
        /// missing.
        /// </summary>
        private void StoreCurfews()
        {
            foreach (var day in Days)
            {
                _stub.SetJson(Ranges(day), "[]");
            }
        }

        /// <summary>
        /// Bounds are taken in pairs as from and until, in seconds.
        /// </summary>
        private static CurfewList List(params int[] bounds)
        {
            var list = new CurfewList();
            for (int i = 0; i < bounds.Length; i += 2)
            {
                list.Add(new CurfewRange(bounds[i], bounds[i + 1]));
            }
            return list;
        }

        [Fact]
        public void CurfewRangesMergeAndSplit()
        {
            // Adding ranges that touch merges them: 0–3600 and 3600–7200 become 0–7200. Ranges in
            // the list are curfew time, so that hour is not allowed.
            var list = List(0, 3600, 3600, 7200);
            Assert.Equal(new[] { new CurfewRange(0, 7200) }, list);
            Assert.False(list.IsAllowed(new CurfewRange(0, 3600)));

            // Updating with true allows the range, which takes it out of the curfew list.
            list.Update(new CurfewRange(0, 3600), true);
            Assert.Equal(new[] { new CurfewRange(3600, 7200) }, list);
            Assert.True(list.IsAllowed(new CurfewRange(0, 3600)));

            var split = List(0, 10800);
            // Removing a middle part splits the range: 0–10800 minus 3600–7200 leaves two ranges.
            split.Remove(new CurfewRange(3600, 7200));
            Assert.Equal(new[] { new CurfewRange(0, 3600), new CurfewRange(7200, 10800) }, split);

            Assert.Equal(new[] { new CurfewRange(0, 3600) }, JsonConvert.DeserializeObject<CurfewList>("[{\"from\":0,\"until\":3600}]"));
        }

        [Fact]
        public void InvalidCurfewRangesThrow()
        {
            // An empty range, a union of ranges that do not touch, and the complement of equal
            // ranges all throw. The complement throws only when enumerated, hence ToList.
            Assert.Throws<ArgumentException>(() => new CurfewRange(3600, 3600));
            Assert.Throws<ArgumentException>(() => new CurfewRange(0, 3600).Union(new CurfewRange(7200, 10800)));
            Assert.Throws<ArgumentException>(() => new CurfewRange(0, 3600).Complement(new CurfewRange(0, 3600)).ToList());
        }

        [Fact]
        public void CurfewRowsReadAndWriteEachDay()
        {
            StoreCurfews();
            _stub.SetJson(Ranges("monday"), "[{\"from\":0,\"until\":3600}]");
            var model = new CurfewsModel(_settings);

            // There are 24 rows, one per hour. A day flag is true when that hour has no curfew, so
            // Monday's 0–3600 clears row 0 for Monday only.
            Assert.Equal(24, model.Rows.Count);
            Assert.False(model.Rows[0].Monday);
            Assert.True(model.Rows[0].Tuesday);

            // Clearing the flag for row 1 adds the hour 3600–7200 as curfew on that day.
            model.Rows[1].Tuesday = false;
            Assert.Equal(new[] { new CurfewRange(3600, 7200) }, _settings.GetValue<CurfewList>(Ranges("tuesday")));

            var raised = new List<string>();
            model.Rows[0].PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            _stub.SetJson(Ranges("monday"), "[]");
            // A change to Monday's ranges raises only the Monday property on the row.
            _stub.InvokeSubscriptionHandlers(Ranges("monday"));
            Assert.True(model.Rows[0].Monday);
            Assert.Equal(new[] { "Monday" }, raised);
        }

        [Fact]
        public void CurfewsNeedEveryDay()
        {
            _stub.SetJson(Ranges("monday"), "[]");
            // A day whose ranges are not stored makes the constructor throw.
            Assert.Throws<SettingNotFoundException>(() => new CurfewsModel(_settings));
        }

        [Fact]
        public void DailyQuotaIsWrittenToEveryDay()
        {
            StoreCurfews();
            var model = new TimeLimitsModel(_settings);

            // A single quota value is written to all seven days. Reading it back follows the
            // Sunday value.
            model.Quota = 7200;
            foreach (var day in Days)
            {
                Assert.Equal(7200L, _stub.GetInt64("common.time.quota." + day + ".duration"));
            }
            _stub.SetInt64("common.time.quota.sunday.duration", 3600L);
            Assert.Equal(3600L, model.Quota);

            model.Enabled = true;
            Assert.True(_stub.GetBool("common.time.enabled"));
        }

        [Fact]
        public void BrowsingProtectionAndSearchFilterUseTheirPrefixes()
        {
            var browsing = new BrowsingProtectionModel(_settings);
            browsing.ChildMode = true;
            Assert.True(_stub.GetBool("windows.browsing_protection.web_content_control.child_mode"));

            _stub.SetString("windows.browsing_protection.fragfinn.url", "example.org");
            // A URL without a scheme gets https and a trailing slash. An explicit http scheme is
            // kept.
            Assert.Equal(new Uri("https://example.org/"), browsing.FragfinnUrl);
            _stub.SetString("windows.browsing_protection.fragfinn.url", "http://example.org/kids");
            Assert.Equal("http", browsing.FragfinnUrl.Scheme);

            new SearchResultFilterModel(_settings).Enabled = true;
            Assert.True(_stub.GetBool("windows.browsing_protection.search_result_filter.enabled"));
        }

        [Fact]
        public void CategoriesAndGroupsMapToAllowedCategories()
        {
            const string prefix = "common.content.allowed_categories.";
            var model = new ContentModel(_settings);
            model.Enabled = true;
            Assert.True(_stub.GetBool("common.content.enabled"));

            // Setting one member does not turn its group on. A group reads true only when all of
            // its members are set.
            model.Categories.SelfHarm = true;
            Assert.True(_stub.GetBool(prefix + "selfharm"));
            Assert.False(model.Categories.DisturbingGroup);

            // Setting the group writes each of its five categories.
            model.Categories.DisturbingGroup = true;
            foreach (var name in new[] { "abortion", "cults", "disturbing", "occults", "selfharm" })
            {
                Assert.True(_stub.GetBool(prefix + name));
            }
            Assert.True(model.Categories.DisturbingGroup);

            // Auctions alone leave the shopping group false.
            _stub.SetBool(prefix + "auctions", true);
            Assert.False(model.Categories.ShoppingGroup);
            model.Categories.ShoppingGroup = true;
            Assert.True(_stub.GetBool(prefix + "shopping"));
            Assert.True(model.Categories.ShoppingGroup);
        }

        [Fact]
        public void CategoryFlagsAreMerged()
        {
            const string prefix = "common.content.allowed_categories.";
            var names = new[] { "abortion", "adult", "alcohol_and_tobacco", "anonymizers", "auctions", "cults", "dating",
                "disturbing", "drugs", "gambling", "hate", "illegal", "occults", "selfharm", "shopping", "social_networking",
                "streaming_media", "violence", "warez", "weapons", "unknown" };
            var categories = new ContentModel(_settings).Categories;
            // With no flags on any category, the merged value is zero.
            Assert.Equal((SettingFlag)0, categories.Flags);

            foreach (var name in names)
            {
                _stub.SetFlags(prefix + name, SettingFlag.SettingValueIsSharedBetweenProfiles);
            }
            Assert.Equal(SettingFlag.SettingValueIsSharedBetweenProfiles, categories.Flags);

            // One category with a different flag changes the result to that flag alone, so the
            // merge is not an OR of all flags.
            _stub.SetFlags(prefix + "adult", SettingFlag.SettingAppliesToAllProfiles);
            Assert.Equal(SettingFlag.SettingAppliesToAllProfiles, categories.Flags);

            var raised = new List<string>();
            categories.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            _stub.InvokeSubscriptionHandlers("common.content.allowed_categories");
            // An empty property name tells WPF bindings that every property changed.
            Assert.Equal(new[] { string.Empty }, raised);
        }
    }
}
