/*
 * Static front through which game code reaches the two ad managers, which register themselves here
 * from their own Awake or Start. i-mobile calls are gated by iMobSetup, which IMobileSetup sets
 * only after the network check passes and the manager's setup runs. Unity Ads results come back
 * through UAdsCallback, which is hooked into the manager's show options at registration. They are
 * forwarded to onUAdsEnd as the strings "ok", "skip" or "fail". CheckNetwork also refreshes
 * networkEnable, so that flag reflects the most recent check.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public static class AdOperator
{
	public static AdiMobileManager	iMobManager;
	public static AdUnityAdsManager	uAdsManager;

	/// <summary>
	/// True only after IMobileSetup succeeds. The banner and popup methods check this flag rather
	/// than iMobManager, and nothing here clears it.
	/// </summary>
	public static	bool	iMobSetup;
	public static	bool	networkEnable = false;

	/// <summary>
	/// Receives "ok", "skip" or "fail" after a Unity Ads attempt; when null, the result is only
	/// logged.
	/// </summary>
	public static	System.Action<string>	onUAdsEnd;

	/// <summary>
	/// UnityAdsの表示状態
	/// </summary>
	public enum UAdsStatus
	{
		OK,
		SOLDOUT,
		OFFLINE,
	}

	/// <summary>
	/// AdiMobileManager登録メソッド
	/// </summary>
	/// <param name="iMM"></param>
	public static void SetIMManager(AdiMobileManager iMM)
	{
		if (iMobManager == null)
		{
			iMobManager = iMM;
			Debug.Log("AdOperatorにAdiMobileManagerを登録しました");
		}
		else
		{
			Debug.Log("AdiMobileManagerは既に登録済みです");
		}
	}

	/// <summary>
	/// i-mobile広告セットアップ
	/// </summary>
	public static void IMobileSetup()
	{
		if (iMobManager != null)
		{
			if (CheckNetwork())
			{
				iMobManager.IMSetup();
				iMobSetup = true;
			}
			else
			{
				// When offline, iMobSetup stays false, so banner and popup calls only log a
				// warning until a later setup call succeeds.
				QuickMessage.Show("ネットワークエラー[0]\nネットワーク接続をご確認ください");
				Debug.LogWarning("[i-mobile] ネットワーク未接続の為セットアップできません");
			}
		}
		else
		{
			Debug.Log("AdiMobileManagerが未登録です");
		}
	}

	/// <summary>
	/// i-mobile広告表示
	/// </summary>
	public static void ShowBanner()
	{
		if (iMobSetup)
		{
			iMobManager.ShowIMBanner();
			Debug.Log("[i-mobile] バナー表示");
		}
		else
		{
			Debug.LogWarning("[i-mobile] バナー表示エラー：未セットアップ");
		}
	}

	/// <summary>
	/// i-mobile広告非表示
	/// </summary>
	public static void HideBanner()
	{
		if (iMobSetup)
		{
			iMobManager.HideIMBanner();
			Debug.Log("[i-mobile] バナー非表示化");
		}
		else
		{
			Debug.LogWarning("[i-mobile] バナー非表示エラー：未セットアップ");
		}
	}

	/// <summary>
	/// テキストポップアップ表示
	/// </summary>
	public static void ShowTextPopup()
	{
		if (iMobSetup)
		{
			iMobManager.ShowIMTextPopup();
			Debug.Log("[i-mobile] テキストポップアップ表示");
		}
		else
		{
			Debug.LogWarning("[i-mobile] テキストポップアップ表示エラー：未セットアップ");
		}
	}

	/// <summary>
	/// フルスクリーン／インステ表示
	/// </summary>
	public static void ShowFullscreenInst()
	{
		if (iMobSetup)
		{
			iMobManager.ShowIMFullscreenInst();
			Debug.Log("[i-mobile] フルスクリーン／インステ表示");
		}
		else
		{
			Debug.LogWarning("[i-mobile] フルスクリーン／インステ表示エラー：未セットアップ");
		}
	}

	/// <summary>
	/// AdUnityAdsManager登録メソッド
	/// </summary>
	/// <param name="uAds"></param>
	public static void SetUAdsManager(AdUnityAdsManager uAds)
	{
		if (uAdsManager == null)
		{
			uAdsManager = uAds;
			Debug.Log("AdOperatorにAdUnityAdsManagerを登録しました");

			// Routes every show result from this manager's options to UAdsCallback. A second
			// manager is never hooked, because its registration is refused above.
			uAdsManager.uAdsOptions.resultCallback = UAdsCallback;
		}
		else
		{
			Debug.Log("AdUnityAdsManagerは既に登録済みです");
		}
	}

	/// <summary>
	/// UnityAds完了イベントコールバック 
	/// </summary>
	/// <param name="result"></param>
	private static void UAdsCallback(ShowResult result)
	{
		switch (result)
		{
			case ShowResult.Finished:
				if (onUAdsEnd != null)
				{
					onUAdsEnd("ok");
				}
				Debug.Log("[unityAds] 広告表示完了");
				break;
			case ShowResult.Skipped:
				if (onUAdsEnd != null)
				{
					onUAdsEnd("skip");
				}
				Debug.Log("[unityAds] 広告がスキップされた");
				break;
			case ShowResult.Failed:
				if (onUAdsEnd != null)
				{
					onUAdsEnd("fail");
				}
				Debug.LogWarning("[unityAds] 広告表示失敗");
				break;
		}
	}

	/// <summary>
	/// UnityAds表示メソッド
	/// </summary>
	public static void ShowUnityAds()
	{
		if (uAdsManager != null)
		{
			uAdsManager.ShowUnityAds();
		}
		else
		{
			// Reports "fail" even with no manager, so a caller waiting on onUAdsEnd still gets an
			// answer.
			Debug.Log("[unityAds] UnityAdsが無効です");
			if (onUAdsEnd != null)
			{
				onUAdsEnd("fail");
			}
		}
	}

	/// <summary>
	/// UnityAds使用確認メソッド
	/// </summary>
	public static bool CheckUAdsEnabled()
	{
		if (Advertisement.IsReady())
		{
			Debug.Log("[unityAds] UnityAds使用可能");
			return true;
		}
		else
		{
			Debug.Log("[unityAds] UnityAdsが使用できません");
			return false;
		}
	}
	
	/// <summary>
	/// 広告の表示可否確認メソッド
	/// </summary>
	public static UAdsStatus CheckUAdsSoldOut()
	{
		// Online and ready gives OK, online but not ready gives SOLDOUT, and unreachable gives
		// OFFLINE with a message shown. CheckNetwork runs a second time on the SOLDOUT and OFFLINE
		// paths.
		if (CheckNetwork() && Advertisement.IsReady())
		{
			Debug.Log("[unityAds] 広告表示可能");
			return UAdsStatus.OK;
		}
		else if (CheckNetwork() && !Advertisement.IsReady())
		{
			Debug.Log("[unityAds] 品切れ、又は、制限オーバー");
			return UAdsStatus.SOLDOUT;
		}
		else
		{
			Debug.Log("[unityAds] ネット未接続");
			QuickMessage.Show("ネットワークエラー\nネットワーク接続をご確認ください");
			return UAdsStatus.OFFLINE;
		}
	}

	/// <summary>
	/// ネットワーク接続確認メソッド
	/// </summary>
	public static bool CheckNetwork()
	{
		switch (Application.internetReachability)
		{
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				Debug.Log("ネットワーク接続中：キャリア接続");
				networkEnable = true;
				return true;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				Debug.Log("ネットワーク接続中：ローカル接続");
				networkEnable = true;
				return true;
			case NetworkReachability.NotReachable:
				Debug.Log("ネットワーク未接続");
				networkEnable = false;
				return false;
			// Any reachability value other than the three named ones counts as offline.
			default:
				Debug.Log("ネットワーク接続確認エラー");
				networkEnable = false;
				return false;
		}
	}
}
