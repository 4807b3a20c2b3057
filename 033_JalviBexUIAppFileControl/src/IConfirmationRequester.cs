namespace JalviBex.UI.AppFileControl
{
    internal enum ConfirmationSeverity
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// Asks the user to confirm or acknowledge something; with usePassword the release password is
    /// asked for as well, when one is set.
    /// </summary>
    internal interface IConfirmationRequester
    {
        bool RequestConfirmation(bool allowCancellation, ConfirmationSeverity severity, string headerText, string bodyText,
            string itemsText, string footerText, bool usePassword);
    }
}
