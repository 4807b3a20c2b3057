using System;
using System.Collections.Generic;
using System.ComponentModel;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.Settings.Model;
using Xunit;

namespace JalviBex.Tests.Api
{
    public class SettingsApiTests
    {
        private readonly SettingsProviderStub _stub = new SettingsProviderStub();
        private readonly SettingsApi _api;

        public SettingsApiTests()
        {
            _api = new SettingsApi(_stub);
        }

        [Fact]
        public void ValuesRoundTripThroughTheProviderTypes()
        {
            _api.SetValue("a.int", 42);
            _api.SetValue("a.uint", 4294967295u);
            _api.SetValue("a.list", new List<int> { 1, 2 });
            _api.SetValue("a.bytes", new byte[] { 1, 255 });

            Assert.Equal(42, _api.GetValue<int>("a.int"));
            // 4294967295u is stored as a 32-bit int, so its raw value reads as -1 and the uint
            // read maps it back.
            Assert.Equal(-1, _stub.GetInt32("a.uint"));
            Assert.Equal(4294967295u, _api.GetValue<uint>("a.uint"));
            Assert.Equal(new List<int> { 1, 2 }, _api.GetValue<List<int>>("a.list"));
            // Byte arrays are stored as a JSON array of numbers.
            Assert.Equal("[1,255]", _stub.GetJson("a.bytes"));
        }

        [Fact]
        public void MissingSettingGivesNullDefaultOrThrows()
        {
            // A missing setting gives null for a nullable target and the given default when one is
            // passed. A non-nullable target without a default throws.
            Assert.Null(_api.GetValue<int?>("missing"));
            Assert.Equal(7, _api.GetValue("missing", 7));
            Assert.Throws<SettingNotFoundException>(() => _api.GetValue<int>("missing"));

            // A stored JSON null reads as default(T) for a value type and as null for a nullable
            // one.
            _stub.SetJson("a.date", null);
            Assert.Equal(default(DateTime), _api.GetValue<DateTime>("a.date"));
            Assert.Null(_api.GetValue<DateTime?>("a.date"));
        }
    }

    public class CachingSettingsApiTests
    {
        /// <summary>Settings whose storage can be switched off, as when the settings service is unreachable.</summary>
        public class FlakySettings : ISettings
        {
            public readonly SettingsProviderStub Stub = new SettingsProviderStub();
            private readonly SettingsApi _inner;
            /// <summary>
            /// When Down is set, every read, write and flag call throws; Subscribe and Unsubscribe
            /// still go through.
            /// </summary>
            public bool Down;

            public FlakySettings()
            {
                _inner = new SettingsApi(Stub);
            }

            public T GetValue<T>(string settingName) { Check(settingName); return _inner.GetValue<T>(settingName); }
            public T GetValue<T>(string settingName, T defaultValue) { Check(settingName); return _inner.GetValue(settingName, defaultValue); }
            public void SetValue<T>(string settingName, T value) { Check(settingName); _inner.SetValue(settingName, value); }
            public SubscriptionId Subscribe(string settingName, SettingChangedHandler handler) => _inner.Subscribe(settingName, handler);
            public void Unsubscribe(SubscriptionId id) => _inner.Unsubscribe(id);
            public SettingFlag GetFlags(string settingName) { Check(settingName); return _inner.GetFlags(settingName); }
            public SettingFlag GetFlags(string settingName, SettingFlag defaultValue) { Check(settingName); return _inner.GetFlags(settingName, defaultValue); }

            private void Check(string name)
            {
                if (Down)
                {
                    throw new SettingStorageUnreachableException(name);
                }
            }
        }

        private readonly FlakySettings _storage = new FlakySettings();
        private readonly CachingSettingsApi _api;

        public CachingSettingsApiTests()
        {
            _api = new CachingSettingsApi(_storage, true);
        }

        [Fact]
        public void OutageServesCachedValuesAndDefaults()
        {
            _storage.Stub.SetInt32("x", 5);
            Assert.Equal(5, _api.GetValue<int>("x"));

            _storage.Down = true;
            Assert.Equal(5, _api.GetValue<int>("x"));
            // A name never read before the outage has no cache entry, so it throws unless a
            // default is given.
            Assert.Throws<SettingNotFoundException>(() => _api.GetValue<int>("cold"));
            Assert.Equal(3, _api.GetValue("cold", 3));
        }

        [Fact]
        public void WriteDuringOutageIsReplayedOnNextCall()
        {
            _storage.Down = true;
            _api.SetValue("y", 9);
            _api.SetValue<string>("s", null);
            // A write made during the outage is held back and has not reached storage yet.
            Assert.Throws<SettingNotFoundException>(() => _storage.Stub.GetInt32("y"));

            _storage.Down = false;
            // The first call after storage comes back replays the held writes, even when it reads
            // an unrelated name.
            _api.GetValue("other", 0);
            Assert.Equal(9, _storage.Stub.GetInt32("y"));
        }

        [Fact]
        public void FlagsAreCachedApartFromValues()
        {
            _storage.Stub.SetInt32("z", 1);
            _storage.Stub.SetFlags("z", SettingFlag.ReadOnly);
            Assert.Equal(1, _api.GetValue<int>("z"));
            Assert.Equal(SettingFlag.ReadOnly, _api.GetFlags("z"));

            _storage.Down = true;
            // Flags cached by the earlier GetFlags win over the default during the outage;
            // uncached names get the default.
            Assert.Equal(SettingFlag.ReadOnly, _api.GetFlags("z", SettingFlag.None));
            Assert.Equal(SettingFlag.Resettable, _api.GetFlags("cold", SettingFlag.Resettable));
            Assert.Equal(1, _api.GetValue<int>("z"));
        }
    }

    public class SettingsModelTests
    {
        /// <summary>
        /// Property names get the "feature." prefix, and Listen makes the model subscribe to them.
        /// </summary>
        [SettingName("feature", Listen = true)]
        private class FeatureModel : SettingsModel
        {
            public FeatureModel(ISettings settings) : base(settings) { }

            public readonly List<string> Changed = new List<string>();

            [SettingName("enabled")]
            public bool Enabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("message"), DefaultValue("none")]
            public string Message
            {
                get { return GetPropertySettingValue<string>(); }
                // Passing the name explicitly must behave the same as the caller-name form that
                // Enabled uses.
                set { SetPropertySettingValue(nameof(Message), value); }
            }

            protected override void OnSettingChanged(string settingName) => Changed.Add(settingName);
        }

        private class PlainModel : SettingsModel
        {
            public PlainModel(ISettings settings) : base(settings) { }

            [SettingName("plain.count")]
            public int Count => GetPropertySettingValue<int>();
        }

        private readonly SettingsProviderStub _stub = new SettingsProviderStub();

        [Fact]
        public void ReadsAndWritesUnderTheFullNameWithDefaults()
        {
            var model = new FeatureModel(new SettingsApi(_stub));
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // DefaultValue applies while the store holds no value.
            Assert.Equal("none", model.Message);
            model.Enabled = true;
            model.Message = "hello";

            Assert.True(_stub.GetBool("feature.enabled"));
            Assert.Equal("hello", _stub.GetString("feature.message"));
            // One PropertyChanged is raised per setter, in call order.
            Assert.Equal(new[] { "Enabled", "Message" }, raised);

            _stub.SetInt32("plain.count", 4);
            Assert.Equal(4, new PlainModel(new SettingsApi(_stub)).Count);
        }

        [Fact]
        public void ListenedChangeRaisesPropertyChangedUntilDisposed()
        {
            var model = new FeatureModel(new SettingsApi(_stub));
            // PlainModel has no Listen flag, so plain.count gets no handler.
            new PlainModel(new SettingsApi(_stub));
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // The return value is the number of handlers that were invoked.
            Assert.Equal(1, _stub.InvokeSubscriptionHandlers("feature.enabled"));
            Assert.Equal(new[] { "Enabled" }, raised);
            Assert.Equal(new[] { "feature.enabled" }, model.Changed);
            Assert.Equal(0, _stub.InvokeSubscriptionHandlers("plain.count"));

            model.Dispose();
            Assert.Equal(0, _stub.InvokeSubscriptionHandlers("feature.enabled"));
        }

        [Fact]
        public void PropertyFlagsComeFromTheFullName()
        {
            _stub.SetFlags("feature.enabled", SettingFlag.ReadOnly);
            var model = new FeatureModel(new SettingsApi(_stub));

            Assert.Equal(SettingFlag.ReadOnly, model.GetPropertyFlags(nameof(FeatureModel.Enabled)));
            Assert.Equal(SettingFlag.None, model.GetPropertyFlags(nameof(FeatureModel.Message)));
            // A member without SettingName is rejected.
            Assert.Throws<ArgumentException>(() => model.GetPropertyFlags("Changed"));
        }
    }
}
