namespace JalviBex.Wpf.Behaviors
{
    /// <summary>
    /// This interface allows to send telemetry event.
    /// Use <see cref="UserInterfaceTelemetrySender"/> for sending event.
    /// </summary>
    public interface IUserInterfaceTelemetrySender
    {
        /// <summary>
        /// Sends the view event.
        /// </summary>
        /// <param name="viewId">The view identifier.</param>
        /// <param name="context">The context.</param>
        /// <param name="ignoreConsent">if set to <c>true</c> [ignore consent].</param>
        void SendViewEvent(string viewId, object context, bool ignoreConsent);

        /// <summary>
        /// Sends the click event.
        /// </summary>
        /// <param name="viewId">The view identifier.</param>
        /// <param name="elementId">The element identifier.</param>
        /// <param name="context">The context.</param>
        /// <param name="ignoreConsent">if set to <c>true</c> [ignore consent].</param>
        void SendClickEvent(string viewId, string elementId, object context, bool ignoreConsent);
    }
}
