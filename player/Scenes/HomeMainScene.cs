// The root scene: the HomeMain object (HomeMainManager) with its loading overlay, and the operators the
// game registers in Awake: the SDK's (CyvanixManager), the ads' (i-mobile, Unity Ads), the analytics'
// (AppsFlyer), the toast (QuickMessage), and the debug tools the game's debug mode shows: the log view
// (UILogView, its panel opened by LogButton) and the debug buttons (UIDebugButtons).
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
			GameObject logView = Kit.Obj("LogView", null);
			UILogView log = logView.AddComponent<UILogView>();
			log.objLogView = Kit.Obj("LogPanel", logView, false);
			log.logText = Kit.Text("LogText", log.objLogView);
			log.stackTraceMode = true;
			Kit.Button("LogButton", logView, log.ChangeView);
			UIDebugButtons debug = Kit.Obj("DebugButtons", logView).AddComponent<UIDebugButtons>();
			Kit.Button("DebugAddHeart", debug.gameObject, debug.SetAddHart);
			Kit.Button("DebugSubHeart", debug.gameObject, debug.SetSubHart);
			Kit.Button("DebugMaxHeart", debug.gameObject, debug.SetMaxHart);
			Kit.Button("DebugDataReset", debug.gameObject, debug.DataReset);
			Kit.Button("DebugShowBanner", debug.gameObject, debug.ShowBanner);
			Kit.Button("DebugHideBanner", debug.gameObject, debug.HideBanner);
			Kit.Button("DebugUnityAds", debug.gameObject, debug.ShowUnityAds);

			HomeMainManager manager = home.AddComponent<HomeMainManager>();
			manager.objNowLoading = loading.gameObject;
			manager.objLogView = logView;
			// The debug flags keep the game's Debug.Log output on and show the debug tools.
			manager.isDebug = true;
			manager.loggerLogEnabled = true;
			manager.showLogView = true;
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
