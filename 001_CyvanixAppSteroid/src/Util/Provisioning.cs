/*
 * Reports the provisioning environment. GetCertificateType returns Production every time, without
 * checking the platform or build.
 */
using UnityEngine;
using Cyvanix.AppSteroid;

namespace Cyvanix.AppSteroid.Util
{
	public class Provisioning {

		public Provisioning () {
		}

		/// <summary>
		/// プロビジョニング(証明書)を取得します。
		/// </summary>
		/// <returns>プロビジョニング(証明書)</returns>
		public static FAS.ProvisioningEnvironment GetCertificateType()
		{
			return FAS.ProvisioningEnvironment.Production;
		}
	}
}
