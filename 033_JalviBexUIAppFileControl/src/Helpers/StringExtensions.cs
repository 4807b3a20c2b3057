using System;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Ordinal, ignoring case; two nulls are equal.
        /// </summary>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsUncPath(this string path)
        {
            return path != null && path.StartsWith(@"\\", StringComparison.Ordinal);
        }

        /// <summary>
        /// A drive path such as "C:\..." or a UNC path; registry keys and other names are not.
        /// </summary>
        public static bool LooksLikeFilePath(this string value)
        {
            return value != null && (Regex.IsMatch(value, @"^[A-Za-z]:\\") || value.IsUncPath());
        }

        public static bool IsValidEmailAddress(this string value)
        {
            try
            {
                return new MailAddress(value).Address == value;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
