/*
 * Maps each exclusion type to whether an admin controls it, using a switch that lists every case
 * explicitly.
 */
using System.ComponentModel;

namespace JalviBex.UI.AppFileControl.Model
{
    internal static class ExcludedItemTypeExtensions
    {
        /// <summary>
        /// User entries report false, admin entries true.
        /// </summary>
        public static bool IsAdminControllable(this ExcludedItemType excludedItemType)
        {
            switch (excludedItemType)
            {
                case ExcludedItemType.Path:
                case ExcludedItemType.App:
                    return false;
                case ExcludedItemType.PathByAdmin:
                case ExcludedItemType.PathByAdminManual:
                case ExcludedItemType.PathByAdminRealtime:
                case ExcludedItemType.AppByAdmin:
                    return true;
            }

            // Any value not listed above, such as an arbitrary integer cast to the enum, throws
            // instead of falling back to either answer.
            throw new InvalidEnumArgumentException(nameof(excludedItemType), (int)excludedItemType, typeof(ExcludedItemType));
        }
    }
}
