/*
 * Lists the three color modes that the styles and windows switch between.
 */
using System.Windows;
using System.Windows.Markup;
using JalviBex.Latebound;
using JalviBex.Tools;
using NLog;

namespace JalviBex.Styles
{
    public enum ColorMode
    {
        Light,
        Dark,
        HighContrast
    }
}
