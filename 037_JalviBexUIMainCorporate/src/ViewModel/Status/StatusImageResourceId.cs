/*
 * Exposes each of the seven StatusImage values as a static field of the same name.
 */
namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public static class StatusImageResourceId
    {
        public static readonly StatusImage Success = StatusImage.Success;
        public static readonly StatusImage Information = StatusImage.Information;
        public static readonly StatusImage Warning = StatusImage.Warning;
        public static readonly StatusImage Attention = StatusImage.Attention;
        public static readonly StatusImage Error = StatusImage.Error;
        public static readonly StatusImage Danger = StatusImage.Danger;
        public static readonly StatusImage Progress = StatusImage.Progress;
    }
}
