/*
 * Kinds of image a status entry can show, Progress included.
 */
namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public enum StatusImage
    {
        Success,
        Information,
        Warning,
        Attention,
        Error,
        Danger,
        Progress
    }
}
