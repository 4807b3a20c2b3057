/*
 * Checks a password typed before quarantined items are restored against a salted SHA-256 digest
 * kept in the releasing-password setting. The stored value is split into a 64-character hash and a
 * 64-character salt. The input with the salt appended is hashed and compared as lowercase hex. The
 * dialog title and wrong-password text are loaded once in the constructor.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace JalviBex.UI.AppFileControl
{
    internal class QuarantineConfirmationPassword : IConfirmationPassword
    {
        public QuarantineConfirmationPassword(IResourceLoader resourceLoader, QuarantineSettings settings)
        {
            _resourceLoader = resourceLoader;

            Title = _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestorePasswordTitle");
            WrongPaswordText = _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestorePasswordWrong");

            _settings = settings;
        }

        /// <summary>
        /// False when settings are missing or the stored value is empty; the stored value's format
        /// is not checked here.
        /// </summary>
        public bool HasPassword => _settings != null && !string.IsNullOrEmpty(_settings.ReleasingPassword.GetValue());
        public string Title { get; }
        public string WrongPaswordText { get; }

        public bool CheckPassword(string input)
        {
            if (_settings != null)
            {
                var pass = _settings.ReleasingPassword.GetValue();

                string hash = string.Empty;
                string salt = string.Empty;
                if (!string.IsNullOrEmpty(pass))
                {
                    var value = ExtractHashAndSalt(pass);
                    if (value.HasValue)
                    {
                        hash = value?.Item1.ToLowerInvariant();
                        salt = value?.Item2;
                    }
                }

                // Reached when the stored value is empty or not exactly 128 characters long; then
                // only an empty input is accepted.
                if (string.IsNullOrEmpty(hash))
                    return input.Length == 0;

                using (var sha = SHA256.Create())
                {
                    var inHash = sha.ComputeHash(Encoding.UTF8.GetBytes(input + salt));
                    // BitConverter produces dash-separated byte pairs; lowercasing and removing
                    // the dashes yields 64 hex characters, matching the lowercased stored hash.
                    var stringHash = BitConverter.ToString(inHash).ToLowerInvariant().Replace("-", string.Empty);

                    return hash.Equals(stringHash);
                }
            }

            // Without settings, every input is accepted.
            return true;
        }

        private static (string, string)? ExtractHashAndSalt(string input)
        {
            const int keySize = 64;
            // Any length other than 128 is logged and rejected as a whole.
            if (input.Length != (keySize * 2))
            {
                _logger.Error($"Bad string received. Length: {input.Length}");
                return null;
            }

            var hash = input.Substring(0, keySize);
            var salt = input.Substring(hash.Length, keySize);

            return (hash, salt);
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IResourceLoader _resourceLoader;
        private readonly QuarantineSettings _settings;
    }
}
