/*
 * Culture-aware, case-insensitive substring test; an empty substring always matches, and a null
 * receiver throws NullReferenceException.
 */
using System;

namespace JalviBex.SwupUI.Helpers
{
    internal static class StringExtensions
    {
        public static bool ContainsCurrentCultureIgnoreCase(this string @string, string substring)
        {
            return @string.IndexOf(substring, StringComparison.CurrentCultureIgnoreCase) != -1;
        }
    }
}
