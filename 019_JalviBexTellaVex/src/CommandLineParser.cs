using System;
using System.Text;
using System.Text.RegularExpressions;
using NLog;

namespace JalviBex.TellaVex
{
    /// <summary>
    /// Utility class for parsing command line parameters.
    /// </summary>
    public static class CommandLineParser
    {
        #region Private fields

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Expects --message=&lt;base64&gt; followed by whitespace or the end of the line.
        /// ExplicitCapture keeps only the named group.
        /// </summary>
        private static readonly Regex _messageRegex = new Regex(@"(--message=)(?<message>[A-Za-z0-9+-=]*)($|\s)",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        #endregion

        #region Public methods

        /// <summary>
        /// Extracts the message parameter from command line arguments.
        /// </summary>
        /// <param name="commandLine">The command line arguments.</param>
        /// <returns>the message content or <c>null</c> if the command line is NULL-OR-EMPTY or no 
        /// match was found or a match was found but an exception was thrown during decoding.</returns>
        public static string GetMessage(string commandLine)
        {
            try
            {
                if (string.IsNullOrEmpty(commandLine))
                {
                    return null;
                }

                var matches = _messageRegex.Matches(commandLine);
                if (matches.Count <= 0)
                {
                    return null;
                }

                // The last occurrence wins, so "--message=SGk=" decodes to "Hi". An empty value
                // decodes to an empty string, not null, so no default text is used then.
                var hexValue = matches[matches.Count - 1].Groups["message"].Value;
                return Encoding.UTF8.GetString(Convert.FromBase64String(hexValue));
            }
            catch (Exception e)
            {
                // Invalid base64 ends here. Returning null lets the caller fall back to the
                // default text.
                _logger.Warn(e, @"Failed to get message from command line arguments");
                return null;
            }
        }
        #endregion
    }
}
