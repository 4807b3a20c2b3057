using System.Windows;
using JalviBex.Latebound;

namespace JalviBex.Styles
{
    /// <summary>
    /// Gives access to the style palette; WindowIconProvider reads Palette.Image.ProductIcon late-bound.
    /// </summary>
    public static class StyleManager
    {
        private static readonly StylePalette _palette = new StylePalette();

        public static object Palette
        {
            get { return _palette; }
        }
    }

    public sealed class StylePalette
    {
        private readonly StyleImages _image = new StyleImages();

        public StyleImages Image
        {
            get { return _image; }
        }
    }

    public sealed class StyleImages
    {
        /// <summary>
        /// The product icon of the application resources, under the key JalviBex.Latebound uses.
        /// </summary>
        public WindowIcon ProductIcon
        {
            get { return Application.Current?.TryFindResource("Image.ProductIcon") as WindowIcon; }
        }
    }
}
