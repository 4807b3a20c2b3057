namespace JalviBex.Settings.UI
{
    /// <summary>
    /// Interface that describes Plugin's properties
    /// </summary>
    public interface ISettingsPlugin : ISettingsView
    {

        /// <summary>
        /// Unique plugin identifier.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Plugin's exposure order Id
        /// </summary>
        int SortingOrder { get; }

        /// <summary>
        /// Help topic for Help file
        /// </summary>
        string HelpTopic { get; }
    }
}
