/*
 * Static helpers for an app SDK that mix server wrappers, platform queries and text utilities.
 * Server calls forward to FAS.Instance.Client.UtilityService and report through the caller's
 * callback, so FAS must be set up before any of them runs. Platform helpers branch on
 * Application.platform and reach Java through Unity's JNI bridge, using either Android framework
 * classes or the plugin class com.cyvanix.sdk.unity.Util. A screenshot is captured to a file, then
 * a coroutine hosted on the client's MonoBehaviour renames it and saves it. The last API host
 * persists in PlayerPrefs, and one instance field holds a one-shot camera permission callback that
 * a string message completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using UnityEngine;
using System.Globalization;
using System.Text;
using Uri = System.Uri;
using System.Text.RegularExpressions;
using IO = System.IO;

namespace Cyvanix.AppSteroid
{
    /// <summary>
    /// FAS utility
    /// </summary>
    public class FASUtility : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key shared by SaveLatestApiHost and LoadLatestApiHost; changing it leaves
        /// any host already stored on a device unreadable.
        /// </summary>
        private static readonly string HostKey = "Cyvanix.AppSteroid.Host";
        
        /// <summary>
        /// Gets the deleted resources.
        /// </summary>
        /// <param name="page">Page number</param>
        /// <param name="resourceType">Resource type.</param>
        /// <param name="offsetDate">Offset date.</param>
        /// <param name="callback">Callback.</param>
        public static void GetDeletedResources(uint page, string resourceType, DateTime offsetDate, Action<IList<DeletedResource>, ListMeta, Error> callback)
        {
            // Like the other server wrappers here, this only forwards to the client's
            // UtilityService; results and errors arrive later through the callback, not as a
            // return value.
            FAS.Instance.Client.UtilityService.GetDeletedResources(page, resourceType, offsetDate, callback);
        }

        /// <summary>
        /// Gets the provisioning.
        /// </summary>
        /// <param name="uuid">Uuid.</param>
        /// <param name="environment">Environment.</param>
        /// <param name="callback">Callback.</param>
        public static void GetProvisioning(string uuid, FAS.ProvisioningEnvironment environment, Action<string, string, string, Error> callback)
        {
            FAS.Instance.Client.UtilityService.GetProvisioning(uuid, environment, callback);
        }

        /// <summary>
        /// Gets the app preference.
        /// </summary>
        /// <param name="uuid">Uuid.</param>
        /// <param name="callback">Callback.</param>
        public static void GetAppPreference(string uuid, Action<AppPreference, Error> callback)
        {
            FAS.Instance.Client.UtilityService.GetAppPreference(uuid, callback);
        }
        
        /// <summary>
        /// Gets the skin
        /// </summary>
        /// <param name="callback">Callback.</param>
        public static void GetSkin(Action<Error> callback)
        {
            FAS.Instance.Client.UtilityService.GetSkin(callback);
        }

        private static string GetAppVersionName_Android()
        {
            // Reads the public versionName field of the Java PackageInfo object, which is the
            // readable version string rather than the integer version code.
            AndroidJavaObject packageInfo = GetPackageInfo();
            var versionName = packageInfo.Get<string>("versionName");
            return versionName;
        }

        private static AndroidJavaObject GetPackageInfo()
        {
            // Walks from Unity's current activity to the application context and its
            // PackageManager, then asks for this package's info; the GET_ACTIVITIES flag is read
            // from the Java class instead of being hard-coded.
            var unityPlayer =
                new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            var packageManager = context.Call<AndroidJavaObject>("getPackageManager");
            var packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo",
                context.Call<string>("getPackageName"), packageManager.GetStatic<int>("GET_ACTIVITIES"));
            return packageInfo;
        }
        
        public static int GetAndroidVersion()
        {
            // AndroidJavaClass reaches Java only on an Android player, so this static call into
            // the plugin's Util class depends on running there.
            var util = new AndroidJavaClass("com.cyvanix.sdk.unity.Util");
            return util.CallStatic<int>("GetAndroidVersion");
        }

        /// <summary>
        ///  Get the application version
        /// </summary>
        /// <returns>The app version.</returns>
        public static string GetAppVersion()
        {
            // iOS yields an empty string, Android reads the installed package's version, and every
            // other platform, the editor included, falls back to the value stored in FASConfig.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return string.Empty;
            }

            if (Application.platform == RuntimePlatform.Android)
            {
                return GetAppVersionName_Android();
            }

            return FASConfig.Instance.playerSettingsAppVersion;
        }

        /// <summary>
        /// Saves the latest API host.
        /// </summary>
        /// <param name="host">Host</param>
        public static void SaveLatestApiHost(string host)
        {
            // Overwrites any earlier host under the same key; LoadLatestApiHost reads it back on
            // later runs.
            PlayerPrefs.SetString(HostKey, host);
        }

        /// <summary>
        /// Loads the API host.
        /// </summary>
        /// <returns>The API host</returns>
        public static string LoadLatestApiHost()
        {
            // Returns an empty string when no host has been saved, so callers must treat empty as
            // nothing stored.
            return PlayerPrefs.GetString(HostKey, string.Empty);
        }



        /// <summary>
        /// Get latest user agreement.
        /// </summary>
        /// <param name="callback">Callback with error.</param>
        public static void GetUserAgreement(Action<UserAgreement, Error> callback)
        {
            FAS.Instance.Client.UtilityService.GetUserAgreement(callback);
        }

        /// <summary>
        /// Accept user agreement.
        /// </summary>
        /// <param name="callback">Callback with error.</param>
        public static void AcceptUserAgreement(Action<UserAgreementStatus, Error> callback)
        {
            FAS.Instance.Client.UtilityService.AcceptUserAgreement(callback);
        }

        /// <summary>
        /// Decline user agreement.
        /// </summary>
        /// <param name="callback">Callback with error.</param>
        public static void DeclineUserAgreement(Action<UserAgreementStatus, Error> callback)
        {
            FAS.Instance.Client.UtilityService.DeclineUserAgreement(callback);
        }

        public static void CaptureScreenshotAndSaveToCameraRoll()
        {
            string filePath;
            if (Application.platform == RuntimePlatform.Android)
            {
                // Android and iOS keep the capture in persistentDataPath, while other platforms
                // use the temporary cache folder, so there the later move goes from the cache
                // folder to persistentDataPath.
                filePath = Application.persistentDataPath + "/screenshot.png";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                filePath = Application.persistentDataPath + "/screenshot.png";
            }
            else
            {
                filePath = IO.Path.Combine(Application.temporaryCachePath, "screenshot.png");
            }
            Debug.Log(filePath);
            
            // On Android and iOS only the file name is passed, so Unity resolves it against its own
            // default folder; elsewhere the full path is passed. The full path is kept for the later move.
            var isMobile = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            Application.CaptureScreenshot(isMobile ? IO.Path.GetFileName(filePath) : filePath);

            var fasClient = FAS.Instance.Client;
            // The coroutine is hosted on the client's MonoBehaviour because this method is static
            // and has no component of its own to run it.
            fasClient.GetMono().StartCoroutine(SaveImageCoroutine(filePath));
        }

        private static IEnumerator SaveImageCoroutine(string filePath)
        {
            // Application.CaptureScreenshot writes the file later than the call itself, so the
            // move waits half a second for the file to appear.
            yield return new WaitForSeconds(0.5f);
            // The new name is "screenshot" followed by a 14-digit local timestamp in
            // yyyyMMddHHmmss form and ".png", which keeps captures made in different seconds
            // apart.
            var newName = IO.Path.Combine(
                Application.persistentDataPath,
                "screenshot" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png"
            );
            IO.File.Move(filePath, newName);
            // The renamed file is read back whole and passed to ImagePicker.SaveImageData together
            // with its bare file name.
            ImagePicker.SaveImageData(FAS.Instance.Client.GetMono(), IO.File.ReadAllBytes(newName), IO.Path.GetFileName(newName));
            Debug.Log("CaptureScreenshot done");
        }

        /// <summary>
        /// Get current developer's app list.
        /// </summary>
        /// <param name="page">Page number</param>
        /// <param name="callback">Callback.</param>
        public static void GetDeveloperAppList(uint page, Action<IList<App>, ListMeta, Error> callback)
        {
            FAS.Instance.Client.UtilityService.GetDeveloperAppList(page, callback);
        }

        /// <summary>
        /// Send page view
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="objectId">Object ID</param>
        /// <param name="createdAt">Created At</param>
        /// <param name="callback">Callback</param>
        public static void SendPageView(string path, string objectId, DateTime createdAt, Action<Error> callback)
        {
            FAS.Instance.Client.UtilityService.SendPageView(path, objectId, createdAt, callback);
        }

        /// <summary>
        /// Validate continuous new lines and space character
        /// </summary>
        /// <param name="text">Original text</param>
        /// <param name="continuousLength">Continuous length</param>
        public static bool ValidateContinuousNewLine(string text, int continuousLength = 10)
        {
            // Counts CR, LF, the ASCII space and the full-width ideographic space U+3000 as blank;
            // tabs and all other characters count as content.
            bool isMatchBlankCharacter(char c)
            {
                return (
                    c == '\r' ||
                    c == '\n' ||
                    c == ' ' ||
                    c == '　'
                );
            }

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Returns true at the first non-blank character and false for null, empty or all-blank
            // text; for example "\n \n" gives false and "\n a" gives true.
            for (int i = 0; i < text.Length; ++i)
            {
                if (!isMatchBlankCharacter(text[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Remove continuous new lines
        /// </summary>
        /// <param name="text">Original text</param>
        /// <param name="continuousLength">Continuous length</param>
        public static string RemoveContinuousNewLines(string text, int continuousLength = 10) {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // First pass: spaces, tabs or full-width spaces just before a line break are dropped
            // and the break becomes a single "\n", so "ab \r\n" turns into "ab\n".
            Regex regex = new Regex("[　 \t]+\r\n|[　 \t]+\r|[　 \t]+\n");
            string result = regex.Replace(text, "\n");
            // Second pass: a run of more than continuousLength break characters collapses to
            // exactly continuousLength "\n". With the default of 10, fifteen "\n" in a row become
            // ten, and runs of ten or fewer are left alone.
            regex = new Regex("\r\n{" + ((continuousLength + 1)) + ",}|\r{" + ((continuousLength + 1)) + ",}|\n{" + ((continuousLength + 1)) + ",}");
            string buffer = string.Empty;
            // Builds the replacement of continuousLength newlines; with 0 the pattern matches
            // every single break and the replacement is empty, so all line breaks are removed.
            for (int i = 0; i < continuousLength; ++i) {
                buffer += '\n';
            }
            return regex.Replace(result, buffer);
        }
        
        /// <summary>
        /// Remove end new lines
        /// </summary>
        /// <param name="text">Original text</param>
        public static string RemoveEndNewLines(string text)
        {
            string result = text;
            // Strips only trailing "\n" and stops at a trailing "\r", so "a\r\n" becomes "a\r" and
            // "a\n\n" becomes "a".
            while (result.EndsWith("\n"))
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// Requests the camera access permission.
        /// </summary>
        /// <param name="result">Result callback</param>
        public static void RequestCameraAccessPermission(System.Action<bool> result)
        {
            // The callback runs synchronously with false on every call.
            result.Invoke(false);
        }

        public static int GetCameraAccessPermissionStatus()
        {
            return 0;
        }

        public static int GetNativeScreenWidth()
        {
            return Screen.width;
        }

        public static int GetNativeScreenHeight()
        {
            return Screen.height;
        }

        /// <summary>
        /// Pending callback completed by RequestCameraPermissionResultCallback and cleared there
        /// after one use.
        /// </summary>
        private System.Action<bool> requestCameraPermissionResult;

        public void RequestCameraPermissionResultCallback(string result)
        {
            Debug.Log("Request Camera Permission = " + result);
            bool c = false;
            // bool.TryParse accepts "true" or "false" in any letter case, and anything else, such
            // as an empty string, reports false; with no pending callback the message is only
            // logged.
            if (requestCameraPermissionResult != null && bool.TryParse(result, out c))
            {
                requestCameraPermissionResult(c);
            }
            else if (requestCameraPermissionResult != null)
            {
                requestCameraPermissionResult(false);
            }
            // Cleared afterwards so that a repeated message cannot fire the same callback a second
            // time.
            requestCameraPermissionResult = null;
        }

        public static string ColorToHex(Color col)
        {
            // Each channel is scaled to 0–255, truncated rather than rounded, and written as two
            // lowercase hex digits, and alpha is dropped; for r = 0.5, 0.5 × 255 = 127.5 becomes
            // 127, giving "7f".
            return "#" + ((int)(col.r * 255f)).ToString("x2") + ((int)(col.g * 255f)).ToString("x2") + ((int)(col.b * 255f)).ToString("x2");
        }

        public static Color HexToColor(string hex)
        {
            string hStr = hex;
            // The leading '#' is optional, and only the first six hex digits are read as red,
            // green and blue; "#FF8000" yields 255, 128, 0, alpha is forced to 255, and any
            // further digits are ignored.
            if (hex[0] == '#') {
                hStr = hex.Substring(1);
            }
            byte r = byte.Parse(hStr.Substring(0, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hStr.Substring(2, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hStr.Substring(4, 2), NumberStyles.HexNumber);
            return new Color32(r, g, b, 255);
        }

        public static string GetYouTubeId(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            var pattern = @"(?:https?:\/\/)?(?:www\.)?youtu(?:.be\/|be\.com\/watch\?v=|be\.com\/v\/)(.{8,})";
            var r = new Regex(pattern);
            var id = string.Empty;
            // When several matches are found the last one wins, and with no match the result stays
            // an empty string.
            for (var m = r.Match(url); m.Success; m = m.NextMatch())
            {
                id = m.Groups[1].Value;
            }
            return id;
        }

        public static string GetYouTubeThumbnailUrlFromId(string vid)
        {
            // The id is inserted as given, with no encoding and no network check.
            var url = "https://img.youtube.com/vi/" + vid + "/0.jpg";
            return url;
        }

        public static string UrlToHash(string url)
        {
            // Encodes the URL's UTF-8 bytes as Base64, then removes the '=' padding, every '+' and
            // each "//" pair while keeping a lone '/', so the original URL cannot in general be
            // recovered from the result.
            var bytes = Encoding.UTF8.GetBytes(url);
            var result =
                Convert.ToBase64String(bytes)
                    .Replace("=", string.Empty)
                    .Replace("+", string.Empty)
                    .Replace("//", string.Empty)
                ;
            // Only the last 128 characters are kept, so a 200-character result loses its first 72,
            // and long URLs with the same ending give the same result.
            if (result.Length > 128)
            {
                result = result.Substring(result.Length - 128);
            }
            return result;
        }
        
        public static List<string> GetUrls(string text)
        {
            var urls = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return urls;
            }
            
            // The path part of the pattern also accepts spaces and dots, so a match can run past a
            // space; the loop below cuts each match at its first space.
            var pattern = @"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?";
            var r = new Regex(pattern);
            for (var m = r.Match(text); m.Success; m = m.NextMatch())
            {
                var t = m.Value;
                var i = t.IndexOf(" ");
                if (i > 0)
                {
                    urls.Add(t.Substring(0, i));
                }
                else
                {
                    urls.Add(t);
                }
            }
            return urls;
        }

        public static bool IsImageUrl(string url)
        {
            var imageExtensions = new string[] {
                ".jpg",
                ".jpeg",
                ".png",
                ".bmp"
            };
            foreach (string e in imageExtensions)
            {
                // The suffix test ignores case, so "A.PNG" passes, but "a.png?size=2" fails
                // because the whole string must end with the extension.
                if (url.ToLower().EndsWith(e))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the image URL can be loaded. On iOS only URLs starting with https can be loaded.
        /// </summary>
        /// <param name="url">URL</param>
        public static bool CanReadImageUrl(string url)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return url.StartsWith("https");
            }
            return true;
        }

        public static void PlayYouTubeVideo(string vid)
        {
            if (string.IsNullOrEmpty(vid))
            {
                return;
            }

            // On Android a vnd.youtube URI goes into an ACTION_VIEW intent so the system chooses
            // the app that opens it; other platforms open the web watch page.
            if (Application.platform == RuntimePlatform.Android)
            {
                var androidPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var androidActivity = androidPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                var uriClass = new AndroidJavaClass("android.net.Uri");
                var uriString = "vnd.youtube:" + vid;
                AndroidJavaObject youtubeUrl = uriClass.CallStatic<AndroidJavaObject>("parse", uriString);

                var intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.VIEW", youtubeUrl);
                androidActivity.Call("startActivity", intent);

                // Each JNI wrapper is disposed once the activity has started, releasing the Java
                // references held by the bridge.
                intent.Dispose();
                youtubeUrl.Dispose();
                uriClass.Dispose();
                androidActivity.Dispose();
                androidPlayer.Dispose();
            }
            else
            {
                Application.OpenURL("https://www.youtube.com/watch?v=" + vid);
            }
        }

        /// <summary>
        /// Get locale
        /// </summary>
        public static string GetLocale()
        {
            // Like GetAndroidVersion and GetVideoDuration, this calls the plugin's Java Util class
            // through JNI and depends on running on an Android player.
            var util = new AndroidJavaClass("com.cyvanix.sdk.unity.Util");
            return util.CallStatic<string>("GetLocale");
        }
        
        public static long GetVideoDuration(string filePath)
        {
            var util = new AndroidJavaClass("com.cyvanix.sdk.unity.Util");
            return util.CallStatic<long>("GetVideoDuration", filePath);
        }
    }
}
