/*
 * Binding converter from an integer category code to a localised category name, one way only.
 */
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalviBex.SwupUI
{
    [ValueConversion(typeof(int), typeof(string))]
    public class UpdateCategoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or target type gives null, not an empty string.
            if (value == null || targetType == null)
            {
                return null;
            }

            // The value must be a boxed int, so any other type, even another numeric type, throws
            // InvalidCastException.
            var categoryValue = (int)value;
            // Codes outside the enum give an empty string rather than an exception.
            if (!Enum.IsDefined(typeof(UpdateCategory), categoryValue))
            {
                return string.Empty;
            }

            switch ((UpdateCategory)categoryValue)
            {
                case UpdateCategory.ServicePack:
                    return ResourcesHelper.LoadString("SwupUI.Category_ServicePack");
                case UpdateCategory.SecurityPatch:
                    return ResourcesHelper.LoadString("SwupUI.Category_SecurityPatch");
                case UpdateCategory.SoftwareDistributionAlias:
                    return ResourcesHelper.LoadString("SwupUI.Category_SoftwareDistributionAlias");
                case UpdateCategory.SecurityTool:
                    return ResourcesHelper.LoadString("SwupUI.Category_SecurityTool");
                case UpdateCategory.NonSecurityPatch:
                    return ResourcesHelper.LoadString("SwupUI.Category_NonSecurityPatch");
                case UpdateCategory.CustomAction:
                    return ResourcesHelper.LoadString("SwupUI.Category_CustomAction");
                // Any defined category without a case here also shows as an empty string.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
