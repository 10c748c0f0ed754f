using System;
using System.Security.Cryptography.X509Certificates;

namespace HPSACommand
{
    static class Validation
    {
        /// <summary>
        /// True only when the file's Authenticode signer certificate is one of the vendor's known
        /// certificates and carries the vendor's subject; false for an unsigned or unreadable file.
        /// </summary>
        internal static bool VerifyHPSignature(string path)
        {
            try
            {
                X509Certificate certificate = X509Certificate.CreateFromSignedFile(path);
                return CertVerify.IsCertDataValid(certificate.GetRawCertData()) && CertVerify.IsCertSubject(certificate.Subject);
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Validation - VerifyHPSignature() - " + path + " - Exception: " + exc.Message);
                }
                return false;
            }
        }
    }
}
