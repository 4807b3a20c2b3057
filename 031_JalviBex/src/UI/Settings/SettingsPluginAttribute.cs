/*
 * Marks an exported class as a settings plugin; the manager reads its identity, sort order and
 * optional help topic when it creates the PluginInstance wrappers.
 */
using System;

namespace JalviBex.UI.Settings
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class SettingsPluginAttribute : Attribute
    {
        public SettingsPluginAttribute(string pluginId, int orderId)
        {
            this.Identity = pluginId;
            this.OrderId = orderId;
        }

        public string Identity { get; private set; }

        public int OrderId { get; private set; }

        public string HelpTopic { get; set; }
    }
}
