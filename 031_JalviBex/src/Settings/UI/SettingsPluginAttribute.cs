namespace JalviBex.Settings.UI
{
    using System;

    /// <summary>
    /// Attribute, which is used to identify and provide meta data about plugin
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class SettingsPluginAttribute : Attribute
    {
        /// <summary>
        /// Constructor with initialization params
        /// </summary>
        /// <param name="pluginId">Indentificator</param>
        /// <param name="orderId">Sorting order</param>
        public SettingsPluginAttribute(string pluginId, int orderId)
        {
            // Identity and order are required by the constructor, while HelpTopic is optional and
            // stays null unless set by name in the attribute usage.
            Identity = pluginId;
            // Neither value is validated, so duplicate ids or orders across plugins are not
            // detected here.
            OrderId = orderId;
        }


        /// <summary>
        /// Plugin identificator
        /// </summary>
        public string Identity { get; private set; }

        /// <summary>
        /// Plugins's exposure order Id
        /// </summary>
        public int OrderId { get; private set; }

        /// <summary>
        /// Help topic for Help file
        /// </summary>
        public string HelpTopic { get; set; }
    }
}
