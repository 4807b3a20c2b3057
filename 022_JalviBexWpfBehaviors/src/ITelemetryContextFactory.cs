using System;

namespace JalviBex.Wpf.Behaviors
{
    /// <summary>
    /// This interface allows to create context for a trigger event.
    /// </summary>
    public interface ITelemetryContextFactory
    {
        /// <summary>
        /// Creates the telemetry context.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="EventArgs" /> instance containing the event data.</param>
        /// <param name="defaultContext">The default context.</param>
        /// <returns>object which is treated as telemetry context.</returns>
        object CreateContext(object sender, EventArgs eventArgs, object defaultContext);
    }
}
