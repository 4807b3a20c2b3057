/*
 * Lists two address parts, host and port, as filter choices.
 */
namespace JalviBex.Settings.Gui.ViewModel
{
    public enum AddressFilter
    {
        Host,
        Port
    }
}
