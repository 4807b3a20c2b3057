/*
 * Scan actions numbered 0 to 3, from None through Rename.
 */
namespace JalviBex.Sp.Api
{
    public enum FsSpScanAction
    {
        None,
        Disinfect,
        Delete,
        Rename
    }
}
