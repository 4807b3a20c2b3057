/*
 * Holds a protected folder's full path and whether an admin controls it; both can be changed after
 * construction.
 */
namespace JalviBex.UI.AppFileControl.Model
{
    internal class ProtectedFolder
    {
        public ProtectedFolder(string fullPath, bool isAdminControllable)
        {
            FullPath = fullPath;
            IsAdminControllable = isAdminControllable;
        }

        public string FullPath { get; set; }
        public bool IsAdminControllable { get; set; }
    }
}
