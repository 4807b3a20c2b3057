/*
 * Lists the work modes; Unknown, value 0, is the default and precedes the dialog modes.
 */
namespace JalviBex.ActionOnInfectionUI
{
    public enum WorkMode
    {
        Unknown,
        SelectDialog,
        RemoveDialog,
        ExcludeDialog,
        ElevateToExclude
    }
}
