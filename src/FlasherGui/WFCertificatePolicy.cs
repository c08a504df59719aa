/*
 * Decides whether a server certificate is accepted, using the signature of a
 * RemoteCertificateValidationCallback. It accepts only when the framework reports no SSL policy
 * errors, and otherwise logs the reason for the rejection.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using log4net;

namespace FlasherGui
{
    class WFCertificatePolicy
    {
        private static ILog log = LogManager.GetLogger(typeof(WFCertificatePolicy));

        /// <summary>
        /// The flags are tested in the order missing, chain, name. When several are set, only the
        /// first is named in the log. Any other nonzero value is logged as its flag list.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // a missing or untrusted certificate, or a certificate issued
            // for a different host name, is rejected
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                log.Error("Server rejected due to missing certificate");
                return false;
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                log.Error("Server rejected due to untrusted certificate");
                return false;
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                log.Error("Server rejected due to certificate name mismatch");
                return false;
            }
            else if (sslPolicyErrors != SslPolicyErrors.None)
            {
                log.Error("Server rejected due to certificate errors: " + sslPolicyErrors);
                return false;
            }
            else
            {
                log.Debug("Certificate accepted");
                return true;
            }
        }
    }
    
}
