using System.Windows.Media;

namespace JalviBex.ScanWizard
{
    /// <summary>
    /// Lightens or darkens a colour by the same amount on each RGB channel, clamped to 0..255;
    /// alpha is kept.
    /// </summary>
    public static class ColorExtensions
    {
        public static Color Lighten(this Color color, uint amount)
        {
            return Color.FromArgb(color.A, Add(color.R, amount), Add(color.G, amount), Add(color.B, amount));
        }

        public static Color Darken(this Color color, uint amount)
        {
            return Color.FromArgb(color.A, Subtract(color.R, amount), Subtract(color.G, amount), Subtract(color.B, amount));
        }

        private static byte Add(byte channel, uint amount)
        {
            return (byte)System.Math.Min(255u, channel + amount);
        }

        private static byte Subtract(byte channel, uint amount)
        {
            return channel > amount ? (byte)(channel - amount) : (byte)0;
        }
    }
}
