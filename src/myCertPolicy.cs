using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace QBWebConnector
{
    /// <summary>
    /// Certificate policy that records the server certificate and accepts it
    /// only when it was verified without a problem.
    /// </summary>
    public class myCertPolicy : ICertificatePolicy
    {
        public string certName = "";
        public string certIssuer = "";
        public string certExpires = "";

        /// <summary>
        /// Records the certificate's subject, issuer and expiry date.
        /// </summary>
        /// <returns>True if the certificate has no problem</returns>
        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            certName = certificate.Subject;
            certIssuer = certificate.Issuer;
            certExpires = certificate.GetExpirationDateString();
            return certificateProblem == 0;
        }
    }
}
