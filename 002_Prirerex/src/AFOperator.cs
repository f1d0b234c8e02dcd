/*
 * Holds the one registered AppsFlyerManager: the first registration is kept and sets afEnable, and
 * any later one is only logged.
 */
using UnityEngine;

public static class AFOperator
{
	public static AppsFlyerManager	afManager;

	public static bool afEnable = false;

	/// <summary>
	/// AppsFlyerManager登録メソッド
	/// </summary>
	/// <param name="afM"></param>
	public static void SetAFManager(AppsFlyerManager afM)
	{
		if (afManager == null)
		{
			afManager = afM;
			afEnable = true;
			Debug.Log("AFOperatorにAppsFlyerManagerを登録しました");
		}
		else
		{
			Debug.Log("AppsFlyerManagerは既に登録済みです");
		}
	}
}
