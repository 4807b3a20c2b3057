namespace JalviBex.UI.AppFileControl
{
    internal interface IConfirmationPassword
    {
        bool HasPassword { get; }
        string Title { get; }
        string WrongPaswordText { get; }

        bool CheckPassword(string input);
    }
}
