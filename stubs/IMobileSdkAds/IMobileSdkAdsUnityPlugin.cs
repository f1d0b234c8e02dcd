// Stand-in for the i-mobile ads Unity plugin (IMobileSdkAdsUnityPlugin): no real ads. Each call is
// logged, and the observers named by addObserver are called back by SendMessage from the frame loop,
// as the native side would: imobileSdkAdsSpotDidReady(spotId) when a spot starts,
// imobileSdkAdsSpotDidShow(spotId) when shown, imobileSdkAdsSpotDidClose(spotId) a second after a
// full-screen ad shows, imobileSdkAdsSpotDidFail("spotId,reason") for a spot shown before start.
using System.Collections.Generic;
using UnityEngine;

public class IMobileSdkAdsUnityPlugin
{
	public enum AdType
	{
		Banner,
	}

	public enum AdAlignPosition
	{
		Center,
	}

	public enum AdValignPosition
	{
		Top,
		Bottom,
	}

	// the plugin's failure reason for a spot that is not ready (data incomplete)
	const int FailReasonIncompleteData = 2;

	static List<string> observers = new List<string>();
	static List<string> startedSpots = new List<string>();
	static int lastAdViewId;
	static Messenger messenger;

	public static void setTestMode(bool testMode)
	{
		Debug.Log("[i-mobile stand-in] setTestMode " + testMode);
	}

	public static void addObserver(string gameObjectName)
	{
		Debug.Log("[i-mobile stand-in] addObserver " + gameObjectName);
		observers.Add(gameObjectName);
	}

	public static void registerInline(string partnerId, string mediaId, string spotId)
	{
		Debug.Log("[i-mobile stand-in] registerInline " + spotId);
	}

	public static void registerFullScreen(string partnerId, string mediaId, string spotId)
	{
		Debug.Log("[i-mobile stand-in] registerFullScreen " + spotId);
	}

	public static void start(string spotId)
	{
		Debug.Log("[i-mobile stand-in] start " + spotId);
		startedSpots.Add(spotId);
		Post(0f, "imobileSdkAdsSpotDidReady", spotId);
	}

	// A full-screen ad: shown, then closed a second later.
	public static void show(string spotId)
	{
		Debug.Log("[i-mobile stand-in] show full-screen ad " + spotId);
		if (!startedSpots.Contains(spotId))
		{
			Post(0f, "imobileSdkAdsSpotDidFail", spotId + "," + FailReasonIncompleteData);
			return;
		}
		Post(0f, "imobileSdkAdsSpotDidShow", spotId);
		Post(1f, "imobileSdkAdsSpotDidClose", spotId);
	}

	// An inline ad: shown as a view whose id setVisibility takes; ids start at 1.
	public static int show(string spotId, AdType adType, AdAlignPosition alignPosition, AdValignPosition valignPosition, bool sizeAdjust)
	{
		lastAdViewId++;
		Debug.Log("[i-mobile stand-in] show " + adType + " " + spotId + " at " + alignPosition + " " + valignPosition + " as view " + lastAdViewId);
		if (!startedSpots.Contains(spotId))
		{
			Post(0f, "imobileSdkAdsSpotDidFail", spotId + "," + FailReasonIncompleteData);
		}
		else
		{
			Post(0f, "imobileSdkAdsSpotDidShow", spotId);
		}
		return lastAdViewId;
	}

	public static void setVisibility(int adViewId, bool visible)
	{
		Debug.Log("[i-mobile stand-in] " + (visible ? "show" : "hide") + " view " + adViewId);
	}

	static void Post(float delay, string message, string argument)
	{
		if (messenger == null)
		{
			GameObject obj = new GameObject("IMobileSdkAdsStandIn");
			Object.DontDestroyOnLoad(obj);
			messenger = obj.AddComponent<Messenger>();
		}
		messenger.Post(Time.realtimeSinceStartup + delay, message, argument);
	}

	// Delivers the callbacks from the frame loop, on real time as the native side does.
	class Messenger : MonoBehaviour
	{
		class Pending
		{
			public float at;
			public string message;
			public string argument;
		}

		List<Pending> pending = new List<Pending>();

		public void Post(float at, string message, string argument)
		{
			pending.Add(new Pending { at = at, message = message, argument = argument });
		}

		void Update()
		{
			foreach (Pending p in pending.ToArray())
			{
				if (p.at > Time.realtimeSinceStartup)
				{
					continue;
				}
				pending.Remove(p);
				foreach (string name in observers)
				{
					GameObject observer = GameObject.Find(name);
					if (observer == null)
					{
						Debug.LogWarning("[i-mobile stand-in] observer " + name + " not found for " + p.message);
						continue;
					}
					observer.SendMessage(p.message, p.argument, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
