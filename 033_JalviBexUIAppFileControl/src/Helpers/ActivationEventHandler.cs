/*
 * Declares the handler signature for activation events, which receive the sender plus an
 * ActivationEventArgs.
 */
namespace JalviBex.UI.AppFileControl.Helpers {
	public delegate void ActivationEventHandler(object sender, ActivationEventArgs e);
}
