/*
 * Accepts a certificate only when the reported problem code is zero; any non-zero code rejects it.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace Cyvanix.AppSteroid.Util
{
	public class TrustAllCertificatePolicy : ICertificatePolicy
	{
		public TrustAllCertificatePolicy ()
		{
		}

		public bool CheckValidationResult(
			ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
		{
			return problem == 0;
		}
	}
}
