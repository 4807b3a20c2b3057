namespace JalviBex.UI.AppFileControl.Model
{
    /// <summary>
    /// Where an exclusion listed on the exclusions tab comes from.
    /// </summary>
    internal enum ExcludedItemType
    {
        Path,
        App,
        PathByAdmin,
        PathByAdminManual,
        PathByAdminRealtime,
        AppByAdmin
    }
}
