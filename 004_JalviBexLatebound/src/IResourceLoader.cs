using System.Windows;

namespace JalviBex.Latebound
{
    /// <summary>
    /// Interface for classes loading files.
    /// </summary>
    internal interface IResourceLoader
    {
        /// <summary>
        /// Returns the dictionary built from the given file; each implementation handles one file
        /// format.
        /// </summary>
        ResourceDictionary Load(string fileName);
    }
}
