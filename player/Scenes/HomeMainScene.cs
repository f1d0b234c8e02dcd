// The root scene: the HomeMain object (HomeMainManager) with its loading overlay, and the operators the
// game registers in Awake: the SDK's (CyvanixManager), the ads' (i-mobile, Unity Ads), the analytics'
// (AppsFlyer) and the toast (QuickMessage).
using Lobby;
using UnityEngine;

namespace Player.Scenes
{
	static class HomeMainScene
	{
		public const string Name = "HomeMain";
		/// <summary>The leaderboard the game reports its scores to.</summary>
		public const string LeaderboardId = "prirerex_score";

		public static void Build()
		{
			GameObject home = new GameObject("HomeMain");
			AudioListener listener = home.AddComponent<AudioListener>();
			GameObject body;
			UIViewController loading = Kit.View("NowLoading", null, out body);
			Kit.Text("Message", body, "Now Loading...");
			GameObject logView = Kit.Obj("LogView", null, false);

			HomeMainManager manager = home.AddComponent<HomeMainManager>();
			manager.objNowLoading = loading.gameObject;
			manager.objLogView = logView;
			// The debug flags keep the game's Debug.Log output on.
			manager.isDebug = true;
			manager.loggerLogEnabled = true;
			Kit.Set(manager, "homeMainAL", listener);

			new GameObject("CyvanixManager").AddComponent<CyvanixManager>().leaderboard1ID = LeaderboardId;

			AdiMobileManager imobile = new GameObject("AdiMobileManager").AddComponent<AdiMobileManager>();
			imobile.objObserverName = "AdiMobileManager";
			imobile.and_IMobPID = imobile.iOS_IMobPID = "test-partner";
			imobile.and_IMobMID = imobile.iOS_IMobMID = "test-media";
			imobile.and_IMobBanner1SID = imobile.iOS_IMobBanner1SID = "test-banner1";
			imobile.and_IMobBanner2SID = imobile.iOS_IMobBanner2SID = "test-banner2";
			imobile.and_IMobTextPopupSID = imobile.iOS_IMobTextPopupSID = "test-textpopup";
			imobile.and_IMobFullscreenInstSID = imobile.iOS_IMobFullscreenInstSID = "test-fullscreen";
			new GameObject("AdUnityAdsManager").AddComponent<AdUnityAdsManager>();
			new GameObject("AppsFlyerManager").AddComponent<AppsFlyerManager>();

			UIViewController toastView = Kit.View("QuickMessage", null, out body, 0.2f);
			UIQuickMesseage toast = toastView.gameObject.AddComponent<UIQuickMesseage>();
			toast.quickMsgVC = toastView;
			Kit.Set(toast, "textMesseage", Kit.Text("QuickMessageText", body));
		}
	}
}
