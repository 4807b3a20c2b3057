using System.ComponentModel;

namespace JalviBex.UI.AppFileControl.Model
{
    internal static class ExcludedItemTypeExtensions
    {
        /// <summary>
        /// Application and hash exclusions report false, the path-like kinds true.
        /// </summary>
        public static bool IsAdminControllable(this ExcludedItemType excludedItemType)
        {
            switch (excludedItemType)
            {
                case ExcludedItemType.Application:
                case ExcludedItemType.ApplicationByHash:
                    return false;
                case ExcludedItemType.ApplicationByWholePath:
                case ExcludedItemType.Folder:
                case ExcludedItemType.Object:
                case ExcludedItemType.Path:
                    return true;
            }

            // Reached for values with no case above, including any added to the enum later.
            throw new InvalidEnumArgumentException(nameof(excludedItemType), (int)excludedItemType, typeof(ExcludedItemType));
        }
    }
}
