// Unity engine stand-in for System.Net.ICertificatePolicy, which Unity's class library has and .NET 10 does not.
using System.Security.Cryptography.X509Certificates;

namespace System.Net
{
	public interface ICertificatePolicy
	{
		bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem);
	}
}
