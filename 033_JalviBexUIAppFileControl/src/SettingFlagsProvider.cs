using System;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Reads the flags of one setting; Refresh raises Refreshed when they change.
    /// </summary>
    internal class SettingFlagsProvider : IRefreshable
    {
        public SettingFlagsProvider(ISettings settings, string name, SettingFlag defaultFlags)
        {
            _settings = settings;
            _name = name;
            _defaultFlags = defaultFlags;
        }

        public event Action Refreshed;

        public bool IsReadOnly()
        {
            return (GetFlags() & SettingFlag.ReadOnly) != 0;
        }

        public void Refresh()
        {
            var flags = GetFlags();
            bool changed;
            lock (_lock)
            {
                changed = !_flags.HasValue || _flags.Value != flags;
                _flags = flags;
            }

            if (changed)
            {
                Refreshed?.Invoke();
            }
        }

        private SettingFlag GetFlags() => _settings.GetFlags(_name, _defaultFlags);

        private readonly ISettings _settings;
        private readonly string _name;
        private readonly SettingFlag _defaultFlags;
        private readonly object _lock = new object();
        private SettingFlag? _flags;
    }
}
