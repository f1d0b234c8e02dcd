using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Configures AppsFlyer on Start and sends level, score and tutorial events.
/// </summary>
public class AppsFlyerManager : MonoBehaviour {

	[Header("初期化完了フラグ")]
	public bool	setup = false;

	[SerializeField]
	[Header("AppsFlyer Dev Key")]
	private string devKey = "YOUR_APPSFLYER_DEV_KEY_HERE";
	
	[SerializeField]
	[Header("iOS App ID")]
	private string appID = "YOUR_APP_ID_HERE";
	
	[SerializeField]
	[Header("Android Package Name")]
	private string packageName = "YOUR_ANDROID_PACKAGE_NAME_HERE";

	[SerializeField]
	[Header("デバッグモードフラグ")]
	private bool isDebug = true;

	/// <summary>
	/// Registers in Awake so AFOperator holds the manager before any Start runs.
	/// </summary>
	void Awake ()
	{
		//マネージャ登録
		AFOperator.SetAFManager(this);
	}

	void Start ()
	{
		AppsFlyerSetup();
	}

	private void AppsFlyerSetup()
	{
		Debug.Log("[AppsFlyer] セットアップ");

		AppsFlyer.setAppsFlyerKey(devKey);
		AppsFlyer.setIsDebug(isDebug);
		// setAppID is given appID on iOS and packageName elsewhere.
#if UNITY_IOS
		AppsFlyer.setAppID(appID);
#else
		AppsFlyer.setAppID(packageName);
#endif

		setup = true;
	}

	public void SendPlayerLvAndScore(int lv, int hiscore)
	{
		Debug.Log("[AppsFlyer] プレイヤーのレベルとスコアを記録");

		Dictionary<string, string> eventValues = new Dictionary<string, string>();

		// Values are sent as strings, e.g. lv 12 becomes "12".
		eventValues.Add("af_level", lv.ToString());
		eventValues.Add("af_score", hiscore.ToString());
		
		AppsFlyer.trackRichEvent("af_level_achieved", eventValues);
	}

	public void SendTutorialCompletion(bool skip, int page)
	{
		Debug.Log("[AppsFlyer] チュートリアル閲覧状況を記録");

		Dictionary<string, string> eventValues = new Dictionary<string, string>();
		
		// bool.ToString gives "True" or "False" with a capital letter.
		eventValues.Add("skip", skip.ToString());
		eventValues.Add("page", page.ToString());
		
		AppsFlyer.trackRichEvent("af_tutorial_completion", eventValues);
	}
}
