// Stand-in for Security.SecTrust (Xamarin.iOS): a server's certificate chain, evaluated with X509Chain.
using System.Security.Cryptography.X509Certificates;
using Foundation;

namespace Security
{
    public enum SecTrustResult { Invalid, Proceed, Confirm, Deny, Unspecified, RecoverableTrustFailure, FatalTrustFailure, ResultOtherError }

    public partial class SecTrust : NSObject
    {
        readonly X509Certificate2 certificate;

        public SecTrust(X509Certificate2 certificate) { this.certificate = certificate; }

        public SecTrustResult Evaluate()
        {
            using var chain = new X509Chain();
            // Any failed chain gives RecoverableTrustFailure; iOS may also report
            // FatalTrustFailure.
            return chain.Build(certificate) ? SecTrustResult.Unspecified : SecTrustResult.RecoverableTrustFailure;
        }
    }
}
