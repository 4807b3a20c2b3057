using System;

namespace JalviBex.Api
{
    /// <summary>
    /// Bit flags that can be combined. SettingsProviderStub needs CanModify without ReadOnly to
    /// allow changes.
    /// </summary>
    [Flags]
    public enum SettingFlag : uint
    {
        None      = 0,      // No flags.
        ReadOnly  = 1 <<  0,// Setting can only be read, cannot be changed.
        CanModify = 1 <<  1,// Setting can be changed.
        Resettable= 1 <<  2,// Setting can be reset to its default value.
        Deletable = 1 <<  3,// Setting can be deleted.
        SettingAppliesToAllProfiles = 1 << 4,// Setting applies to every profile.
        SettingValueIsSharedBetweenProfiles = 1 << 5,// Setting value is shared between profiles.
    }
}
