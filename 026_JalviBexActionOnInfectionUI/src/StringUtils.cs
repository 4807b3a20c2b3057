/*
 * Extension methods that convert a string to and from Base64 through its UTF-8 bytes, so "hi"
 * becomes "aGk="; FromBase64 throws FormatException on input that is not valid Base64.
 */
using System;
using System.Text;

namespace JalviBex.ActionOnInfectionUI
{
    internal static class StringUtils
    {
        public static string ToBase64(this string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public static string FromBase64(this string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
