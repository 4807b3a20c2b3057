/*
 * Checks that a signed file was signed with the same public key as a given certificate, and throws
 * a SecurityException when the keys differ. A null certificate skips the check. When a component
 * list is given, only files whose upper-cased name is in it are checked.
 */
using NLog;
using System;
using System.Linq;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    public static class AssemblyCertificateVerification
    {
        static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public static void Verify(X509Certificate certificate, string filename, IEnumerable<string> components = null)
        {
            if (certificate == null)
                return;

            var name = Path.GetFileName(filename).ToUpper();

            // Contains uses ordinal string equality, so entries in components must already be
            // upper-case file names to match.
            if (components != null && !components.Contains(name))
                return;

            var signerCert = X509Certificate.CreateFromSignedFile(filename);

            var pubkey1 = certificate.GetPublicKey();
            var pubkey2 = signerCert.GetPublicKey();

            if (! pubkey1.SequenceEqual(pubkey2) )
                throw new SecurityException($"Incorrect signature of '{filename}'. Public key should be the same as the main executable has.");
        }
    }
}
