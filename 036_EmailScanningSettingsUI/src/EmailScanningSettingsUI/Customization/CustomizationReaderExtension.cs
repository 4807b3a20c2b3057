/*
 * Lets XAML fetch localized text by Id from the customization package. It returns null while no
 * CustomizationReader.Instance is set, and otherwise the reader's value or the marked Default.
 */
using System;
using System.Windows.Markup;

namespace EmailScanningSettingsUI.Customization
{
    public class CustomizationReaderExtension : MarkupExtension
    {
        public string Id { get; set; } = string.Empty;
        public string Default { get; set; } = string.Empty;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var reader = CustomizationReader.Instance;
            if (reader == null) return null;
            return reader.GetString(CustomizationConstants.Package, Id, Default);
        }
    }
}
