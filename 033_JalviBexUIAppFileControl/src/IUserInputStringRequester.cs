namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Asks the user for a string (a path); false when the user cancels.
    /// </summary>
    internal interface IUserInputStringRequester
    {
        bool RequestString(out string inputString);
    }
}
