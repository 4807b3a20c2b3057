namespace JalviBex.UI.AppFileControl.Model
{
    /// <summary>
    /// The "Reason" number of a blocked app's details.
    /// </summary>
    internal enum AppBlockReason
    {
        Unknown = 0,
        Exploit = 1,
        AdminBlocked = 2
    }
}
