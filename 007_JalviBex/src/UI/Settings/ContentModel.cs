/*
 * Binds the content-filter settings to the UI: a top-level switch plus a nested model holding one
 * boolean per content category, each read and written through the SettingsModel base. The nested
 * model also derives a combined profile-flag value for its checkboxes, and two group switches that
 * test or set several categories at once. It subscribes to the category setting itself and, on any
 * change, announces every property as changed, so the derived values are read again.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;
using System.Linq;

namespace JalviBex.UI.Settings
{
    internal class ContentModel : SettingsModel
    {
        public ContentModel(ISettings settings) : base(settings)
        {
            // The category model is built once per ContentModel with the same ISettings instance,
            // and its constructor makes its own Subscribe call.
            Categories = new AllowedCategories(settings);
        }

        /// <summary>
        /// This class has no class-level SettingName, so the property carries the full key and its
        /// own Listen flag.
        /// </summary>
        [SettingName("common.content.enabled", Listen = true)]
        public bool Enabled
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

        public AllowedCategories Categories { get; set; }

        /// <summary>
        /// The class-level SettingName is the prefix for the short category names on the properties
        /// below, such as abortion or social_networking.
        /// </summary>
        [SettingName("common.content.allowed_categories")]
        internal class AllowedCategories : SettingsModel
        {
            public AllowedCategories(ISettings settings) : base(settings)
            {
                // The changed setting name is ignored. An empty name is the INotifyPropertyChanged
                // convention for all properties, so Flags and the two group properties, which have
                // no setting of their own, are read again as well.
                settings.Subscribe("common.content.allowed_categories", (string settingName) =>
                {
                    // Forces UI to re-evaluate property flags - not really a good idea
                    RaisePropertyChanged(string.Empty);
                });
            }

            /// <summary>
            /// Combines the profile flags of the 21 category properties into one value. The group
            /// properties are not listed because they only touch these same settings.
            /// </summary>
            public SettingFlag Flags
            {
                // Needed for checkbox states

                get
                {
                    // GetPropertyFlags takes the property name, so nameof keeps this list in step
                    // with renames. A category added below must also be added here, or it will not
                    // affect the result.
                    var flags = new[] {
                            GetPropertyFlags(nameof(Abortion)),
                            GetPropertyFlags(nameof(Adult)),
                            GetPropertyFlags(nameof(AlcoholAndTobacco)),
                            GetPropertyFlags(nameof(Anonymizers)),
                            GetPropertyFlags(nameof(Auctions)),
                            GetPropertyFlags(nameof(Cults)),
                            GetPropertyFlags(nameof(Dating)),
                            GetPropertyFlags(nameof(Disturbing)),
                            GetPropertyFlags(nameof(Drugs)),
                            GetPropertyFlags(nameof(Gambling)),
                            GetPropertyFlags(nameof(Hate)),
                            GetPropertyFlags(nameof(Illegal)),
                            GetPropertyFlags(nameof(Occults)),
                            GetPropertyFlags(nameof(SelfHarm)),
                            GetPropertyFlags(nameof(Shopping)),
                            GetPropertyFlags(nameof(SocialNetworking)),
                            GetPropertyFlags(nameof(StreamingMedia)),
                            GetPropertyFlags(nameof(Violence)),
                            GetPropertyFlags(nameof(Warez)),
                            GetPropertyFlags(nameof(Weapons)),
                            GetPropertyFlags(nameof(Unknown))
                        };

                    // AppliesToAllProfiles wins over everything else: if even one of the 21
                    // entries has it, that flag alone is returned, without SharedBetweenProfiles
                    // even when every entry also has that.
                    if (flags.Any(flag => flag.HasFlag(SettingFlag.SettingAppliesToAllProfiles)))
                    {
                        // All profiles flag is set if any profile has it set
                        return SettingFlag.SettingAppliesToAllProfiles;
                    }
                    // Checked only when no entry has AppliesToAllProfiles. One entry lacking
                    // SharedBetweenProfiles makes the result 0, for example 20 shared categories
                    // and Warez not shared.
                    if (flags.All(flag => flag.HasFlag(SettingFlag.SettingValueIsSharedBetweenProfiles)))
                    {
                        // If all profiles has flag set, shared between profiles flag is set
                        return SettingFlag.SettingValueIsSharedBetweenProfiles;
                    }

                    // Zero means no flag applies; any other flag bits on the entries are dropped
                    // in every branch.
                    return 0;
                }
            }

            /// <summary>
            /// One of the five members of DisturbingGroup, so clearing it alone turns that group's
            /// value from true to false.
            /// </summary>
            [SettingName("abortion")]
            public bool Abortion
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("adult")]
            public bool Adult
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("alcohol_and_tobacco")]
            public bool AlcoholAndTobacco
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("anonymizers")]
            public bool Anonymizers
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// One of the two members of ShoppingGroup; together with Shopping it decides that
            /// group's value.
            /// </summary>
            [SettingName("auctions")]
            public bool Auctions
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("cults")]
            public bool Cults
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("dating")]
            public bool Dating
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("disturbing")]
            public bool Disturbing
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("drugs")]
            public bool Drugs
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("gambling")]
            public bool Gambling
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("hate")]
            public bool Hate
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("illegal")]
            public bool Illegal
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// Member of DisturbingGroup alongside Abortion, Cults, Disturbing and SelfHarm.
            /// </summary>
            [SettingName("occults")]
            public bool Occults
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// Stored as selfharm without an underscore, unlike social_networking or
            /// streaming_media; also a member of DisturbingGroup.
            /// </summary>
            [SettingName("selfharm")]
            public bool SelfHarm
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("shopping")]
            public bool Shopping
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("social_networking")]
            public bool SocialNetworking
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("streaming_media")]
            public bool StreamingMedia
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("violence")]
            public bool Violence
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("warez")]
            public bool Warez
            {
                // Do not remove - needed for data binding
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("weapons")]
            public bool Weapons
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// Counted in Flags like every other category, but part of neither group.
            /// </summary>
            [SettingName("unknown")]
            public bool Unknown
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// Has no SettingName and stores nothing itself; it works only through the five member
            /// categories, addressed by their property names.
            /// </summary>
            public bool DisturbingGroup
            {
                get
                {
                    // The && chain stops at the first false member, so the result is true only
                    // when all five are true. With SelfHarm false and the other four true, it is
                    // false.
                    return GetPropertySettingValue<bool>("Abortion")
                           && GetPropertySettingValue<bool>("Cults")
                           && GetPropertySettingValue<bool>("Disturbing")
                           && GetPropertySettingValue<bool>("Occults")
                           && GetPropertySettingValue<bool>("SelfHarm");
                }
                // Writes the same value to all five members in turn, one write each. A partly set
                // group, such as only Cults true, becomes all true or all false.
                set
                {
                    SetPropertySettingValue("Abortion", value);
                    SetPropertySettingValue("Cults", value);
                    SetPropertySettingValue("Disturbing", value);
                    SetPropertySettingValue("Occults", value);
                    SetPropertySettingValue("SelfHarm", value);
                }
            }

            public bool ShoppingGroup
            {
                get
                {
                    // True only when both Auctions and Shopping are true; Shopping alone being
                    // true gives false.
                    return GetPropertySettingValue<bool>("Auctions")
                           && GetPropertySettingValue<bool>("Shopping");
                }
                set
                {
                    SetPropertySettingValue("Auctions", value);
                    SetPropertySettingValue("Shopping", value);
                }
            }
        }
    }
}
