namespace JalviBex.UI.AppFileControl.ViewModel
{
    /// <summary>
    /// The order is the sort order of the folder tree.
    /// </summary>
    internal enum FileSystemEntryType
    {
        LocalDrive,
        ExternalDrive,
        Directory,
        File
    }
}
