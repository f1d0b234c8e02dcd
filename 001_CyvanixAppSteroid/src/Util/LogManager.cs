/*
 * Reads, clears and saves the native log through a Java LogManager class on Android. On other
 * platforms GetLog returns an empty string, and Clear and SaveLog do nothing.
 */
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
	public class LogManager : MonoBehaviour
    {
        public static string GetLog()
        {
            if (Application.platform == RuntimePlatform.Android) {
                 // A new AndroidJavaClass wrapper is created on every call.
                 AndroidJavaClass logManager = new AndroidJavaClass("com.cyvanix.sdk.unity.LogManager");
                return logManager.CallStatic<string>("GetLog");
            }else{
                return string.Empty;
            }
        }
		
		public static void Clear()
        {
            if (Application.platform == RuntimePlatform.Android) {
                AndroidJavaClass logManager = new AndroidJavaClass("com.cyvanix.sdk.unity.LogManager");
                logManager.CallStatic("Clear");
            }
        }
        
        public static void SaveLog(string path)
        {
            if (Application.platform == RuntimePlatform.Android) {
                // WriteAllText overwrites any existing file at path.
                System.IO.File.WriteAllText(path, GetLog());
            }
        }
    }
}
