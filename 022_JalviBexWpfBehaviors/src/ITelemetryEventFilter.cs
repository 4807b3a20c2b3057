using System;

namespace JalviBex.Wpf.Behaviors
{
    /// <summary>
    /// This interface allows to filter events.
    /// </summary>
    public interface ITelemetryEventFilter
    {
        /// <summary>
        /// Filters the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="EventArgs" /> instance containing the event data.</param>
        /// <returns><c>true</c> send that event; otherwise <c>false</c></returns>
        bool FilterEvent(object sender, EventArgs eventArgs);
    }
}
