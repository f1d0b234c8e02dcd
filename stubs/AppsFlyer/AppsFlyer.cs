// Stand-in for the AppsFlyer Unity plugin (install and event tracking): nothing is sent; the
// settings and each event it is given are written to the log.
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyer
{
	public static void setAppsFlyerKey(string key)
	{
		Debug.Log("[AppsFlyer stand-in] setAppsFlyerKey " + key);
	}

	public static void setIsDebug(bool shouldEnable)
	{
		Debug.Log("[AppsFlyer stand-in] setIsDebug " + shouldEnable);
	}

	public static void setAppID(string appleAppId)
	{
		Debug.Log("[AppsFlyer stand-in] setAppID " + appleAppId);
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		List<string> values = new List<string>();
		foreach (KeyValuePair<string, string> pair in eventValues)
		{
			values.Add(pair.Key + "=" + pair.Value);
		}
		Debug.Log("[AppsFlyer stand-in] trackRichEvent " + eventName + " {" + string.Join(", ", values) + "}");
	}
}
