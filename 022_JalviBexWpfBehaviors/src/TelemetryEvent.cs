using System;

namespace JalviBex.Wpf.Behaviors
{
    /// <summary>
    /// Telemetry event which you can configure to automatically send on control event.
    /// This setup is performed by attached property <see cref="Telemetry.EventsProperty"/>.
    /// </summary>
    [Flags]
    public enum TelemetryEvent
    {
        /// <summary>
        /// Flags values are single bits so they combine; None must stay zero to mean no events.
        /// </summary>
        None = 0b0000_0000_0000_0000,
        Activated = 0b0000_0000_0000_0001,
        Clicked = 0b0000_0000_0000_0010,
        MouseDown = 0b0000_0000_0000_0100,
        MouseUp = 0b0000_0000_0000_1000,
        /// <summary>
        /// Composite values cover both members, so checks should test bits rather than equality.
        /// </summary>
        MouseEvents = MouseDown | MouseUp,
        KeyDown = 0b0000_0000_0001_0000,
        KeyUp = 0b0000_0000_0010_0000,
        KeyEvents = KeyDown | KeyUp,
        /// <summary>
        /// Every event: view activation, clicks, mouse and key events.
        /// </summary>
        AllCMD = Activated | Clicked | MouseEvents | KeyEvents
    }
}
