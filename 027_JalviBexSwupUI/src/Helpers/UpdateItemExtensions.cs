/*
 * Helpers on UpdateItem for checking its category, matching items by UpdateId and filtering by
 * free text. The filter searches the fields a user sees: name, software, vendor and bulletin, plus
 * severity and category as text from their converters, the status text and each CVE id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using JalviBex.SwupUI.Model;

namespace JalviBex.SwupUI.Helpers
{
    internal static class UpdateItemExtensions
    {
        public static bool IsServicePack(this UpdateItem updateItem)
        {
            // Category holds the raw int from JSON, so it is compared with the enum's numeric
            // value, 0 for service packs.
            return updateItem.Category == (int)UpdateCategory.ServicePack;
        }

        public static bool IsContainedIn(this UpdateItem updateItemToMatch,
            IReadOnlyCollection<UpdateItem> updateCollection)
        {
            // A linear scan in which identity is UpdateId alone, so items with the same id but
            // different status still match.
            return updateCollection.Any(
                item => IsSame(item, updateItemToMatch));
        }

        public static bool IsSame(this UpdateItem updateItem, UpdateItem otherUpdateItem)
        {
            return updateItem.UpdateId == otherUpdateItem.UpdateId;
        }

        public static bool MatchesFilteringText(this UpdateItem updateItem, string filteringText)
        {
            // Severity, category and status are searched in their display text form rather than as
            // numbers, so typing the shown severity word finds the item.
            var textsToSearchIn = new[]
            {
                updateItem.Name,
                updateItem.Software,
                updateItem.Vendor,
                updateItem.BulletinId,
                ConvertSeverity(updateItem.Severity),
                ConvertCategory(updateItem.Category),
                GetStatus(updateItem.Status),
            };
            foreach (var text in textsToSearchIn.Concat(ConvertCveInfos(updateItem.CveInfos)).ToArray())
            {
                // The first field containing the filter text ends the search; an empty filter
                // matches every item.
                if (text.ContainsCurrentCultureIgnoreCase(filteringText))
                {
                    return true;
                }
            }
            return false;
        }

        private static string ConvertSeverity(int severity)
        {
            IValueConverter updateSeverityConverter = new UpdateSeverityConverter();
            // Calls the converter directly with the current culture and casts its result to
            // string.
            return (string)updateSeverityConverter.Convert(
                severity, typeof(string), parameter: null, System.Globalization.CultureInfo.CurrentCulture);
        }

        private static string ConvertCategory(int category)
        {
            IValueConverter updateCategoryConverter = new UpdateCategoryConverter();
            return (string)updateCategoryConverter.Convert(
                category, typeof(string), parameter: null, System.Globalization.CultureInfo.CurrentCulture);
        }

        private static string GetStatus(UpdateStatus status)
        {
            return UpdateStatusFormatter.GetText(status);
        }

        private static string[] ConvertCveInfos(CveInfo[] cveInfos)
        {
            return cveInfos.Select(cveInfo => cveInfo.CveId).ToArray();
        }
    }
}
