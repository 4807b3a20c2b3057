/*
 * Keeps an optional manual color mode that overrides the detected one, and raises change
 * notifications so bindings follow either the manual choice or the detected mode.
 */
using JalviBex.Tools;

namespace JalviBex.Styles
{
    public sealed class StyleProperties : NotifyPropertyChangedBase
    {
        private ColorMode? _manualMode;

        public ColorMode ColorMode
        {
            get
            {
                var mode = _manualMode;

                // With no manual mode set, every read calls DetectColorMode again.
                return mode.HasValue ? mode.Value : ColorModeManager.DetectColorMode();
            }
        }

        public bool IsManualColorMode
        {
            get { return _manualMode.HasValue; }
        }

        internal StyleProperties()
        {
            ColorModeManager.StaticPropertyChanged += (s, e) =>
            {
                // Changes to the detected mode are forwarded only while no manual mode overrides
                // them.
                if (!_manualMode.HasValue)
                {
                    RaisePropertyChanged("ColorMode");
                }
            };
        }

        public void ChangeColorMode(ColorMode? mode)
        {
            if (_manualMode != mode)
            {
                var previousMode = _manualMode;
                _manualMode = mode;

                RaisePropertyChanged("ColorMode");

                // Passing null goes back to detection. IsManualColorMode flips only between null
                // and non-null, so a change from Light to Dark raises just ColorMode.
                if (!previousMode.HasValue || !mode.HasValue)
                {
                    RaisePropertyChanged("IsManualColorMode");
                }
            }
        }
    }
}
