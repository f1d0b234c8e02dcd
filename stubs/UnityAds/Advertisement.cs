// Stand-in for Unity Ads (UnityEngine.Advertisements): no real ads. An ad is always ready; a shown
// ad "plays" for about a second of real time on a hidden object and then finishes through
// ShowOptions.resultCallback with ShowResult.Finished. Each step is logged.
using System;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static bool IsReady()
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("[UnityAds stand-in] Show " + (placementId == null ? "(default placement)" : placementId));
			GameObject player = new GameObject("UnityAdsStandInPlayer");
			Object.DontDestroyOnLoad(player);
			player.AddComponent<AdPlayer>().showOptions = showOptions;
		}
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	// Ads play on real time, so a game paused with Time.timeScale 0 still gets its result.
	class AdPlayer : MonoBehaviour
	{
		public ShowOptions showOptions;
		float shownAt;

		void Start()
		{
			shownAt = Time.realtimeSinceStartup;
		}

		void Update()
		{
			if (Time.realtimeSinceStartup - shownAt < 1f)
			{
				return;
			}
			Debug.Log("[UnityAds stand-in] ad finished");
			Destroy(gameObject);
			if (showOptions != null && showOptions.resultCallback != null)
			{
				showOptions.resultCallback(ShowResult.Finished);
			}
		}
	}
}
