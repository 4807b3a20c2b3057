namespace JalviBex.UI.AppFileControl.Helpers
{
    /// <summary>
    /// Turns a path on a mapped network drive into its UNC form.
    /// </summary>
    internal interface ILocalToUncPathConverter
    {
        string Convert(string localPath);
    }
}
