/*
 * Connects Unity code to a Java SocialShare class for share sheets, Facebook and Twitter posts,
 * and YouTube uploads. In the editor, calls log their arguments or report success instead. The
 * static share methods store the caller's callback in a static field and, on Android, call the
 * Java method and report Result.Done straight away. The private On... handlers take string
 * messages and turn them into Result values for the stored callbacks. They then clear those
 * callbacks and destroy the matching observer GameObjects. A YouTube upload starts from a login
 * message carrying a token and goes through VideoService, with progress and completion reported
 * through the fasSNS instance's callbacks.
 */
namespace Cyvanix.AppSteroid.Util
{
  using System;
  using System.Security.Cryptography.X509Certificates;
  using UnityEngine;

  public class SocialNetworkingService : MonoBehaviour
  {
    /// <summary>
    /// SNS&#x306E;&#x30b5;&#x30fc;&#x30d3;&#x30b9;&#x306E;&#x7d50;&#x679c;.
    /// </summary>
    public enum Result
    {
      /// <summary>
      /// Success.
      /// </summary>
      Done,
      /// <summary>
      /// Cancel.
      /// </summary>
      Cancel,
      /// <summary>
      /// Error.
      /// </summary>
      Error
    }

    private static readonly string kKeychainItemName = "FASGOAuth";
    private static readonly string scope             = "https://www.googleapis.com/auth/youtube";
    private static readonly string clientId          = "YOUR_GOOGLE_CLIENT_ID";
    private static readonly string clientSecret      = "YOUR_GOOGLE_CLIENT_SECRET";
    private static readonly string hasLoggedIn       = "hasLoggedInKey";

    /// <summary>
    /// The callbacks are static, so only one pending Facebook share and one pending Twitter share
    /// are tracked at a time, and a new share replaces the stored callback.
    /// </summary>
    private static GameObject facebookSharingObserver;
    private static Action<Result> shareFacebookCallback;
    private static GameObject twitterSharingObserver;
    private static Action<Result> shareTwitterCallback;

    private static GameObject sharingObserver;
    /// <summary>
    /// OnShareWithChooserCompleted applies this setting to the device again.
    /// </summary>
    private static DeviceRotationSetting rotationSetting;

    private static GameObject youtubeObserver;
    /// <summary>
    /// The YouTube progress and completion handlers read their callbacks from this instance.
    /// OnLoginGTMCompleted clears it on login failure.
    /// </summary>
    private static SocialNetworkingService fasSNS;

    /// <summary>
    /// These are the inputs for UploadVideoToYoutube and must be set on this component before a
    /// login token arrives.
    /// </summary>
    public string videoPath;
    public string title;
    public string description;
    public Action<float> uploadProgress;
    public Action<Result> shareYoutubeCallback;
    public byte[] data;


    /// <summary>
    /// &#x30b7;&#x30a7;&#x30a2;&#x30b7;&#x30fc;&#x30c8;&#x306e;&#x8868;&#x793a;.
    /// </summary>
    /// <param name="text">&#x30b5;&#x30d6;&#x30b8;&#x30a7;&#x30af;&#x30c8;/&#x30e1;&#x30c3;&#x30bb;&#x30fc;&#x30b8;&#x672c;&#x6587;.</param>
    /// <param name="url">URL.</param>
    /// <param name="imagePath">Image path.</param>
    /// <param name="subject">Subject.</param>
    /// <param name="chooserTitle">Chooser title.</param>
    /// <param name="target">Target.</param>
    public static void ShareWithChooser(
        string text,
        string url              = "",
        string imagePath        = "",
        string subject          = "",
        string chooserTitle     = "",
        RectTransform target    = null
    )
    {
      // The editor only logs the arguments, Android forwards them to the Java ShareWithChooser,
      // and other platforms do nothing.
      if (Application.isEditor)
      {
        Debug.Log(String.Format(
          "text = {0}, url = {1}, image = {2}, subject = {3}, chooserTitle = {4}",
          text, url, imagePath, subject, chooserTitle
        ));
      }
      else if (Application.platform == RuntimePlatform.Android)
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        acl.CallStatic("ShareWithChooser", text, url, imagePath, subject, chooserTitle);
        // Dispose releases the Java class reference right after the static call.
        acl.Dispose();
      }
    }

    /// <summary>
    /// Whether Facebook sharing is available.
    /// </summary>
    /// <returns><c>true</c> available, <c>false</c> otherwise.</returns>
    public static bool IsFacebookEnable()
    {
      // Reports true on every platform without checking anything.
      return true;
    }

    /// <summary>
    /// Facebook&#x30b7;&#x30a7;&#x30a2;&#x30b7;&#x30fc;&#x30c8;&#x306e;&#x8868;&#x793a;.
    /// </summary>
    /// <param name="text">&#x30b5;&#x30d6;&#x30b8;&#x30a7;&#x30af;&#x30c8;/&#x30e1;&#x30c3;&#x30bb;&#x30fc;&#x30b8;&#x672c;&#x6587;.</param>
    /// <param name="urls">urls URLs.</param>
    /// <param name="callback">Callback callback.</param>
    public static void ShareFacebook(
        string text,
        string[] urls,
        Action<Result> callback
    )
    {
      // Stored before the platform check, so that OnFacebookSharingCompleted can report to it
      // later.
      shareFacebookCallback = callback;

      if (Application.platform == RuntimePlatform.Android)
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        acl.CallStatic("ShareFacebook", text, urls);
        acl.Dispose();
        // Done is reported as soon as the Java call returns, not when the user finishes sharing.
        // Off Android this method never invokes the callback.
        callback(Result.Done);
      }
    }

    /// <summary>
    /// Facebook&#x30b7;&#x30a7;&#x30a2;&#x30b7;&#x30fc;&#x30c8;&#x306e;&#x8868;&#x793a;.
    /// </summary>
    /// <param name="text">&#x30b5;&#x30d6;&#x30b8;&#x30a7;&#x30af;&#x30c8;/&#x30e1;&#x30c3;&#x30bb;&#x30fc;&#x30b8;&#x672c;&#x6587;.</param>
    /// <param name="url">URL.</param>
    /// <param name="callback">Callback callback.</param>
    public static void ShareFacebook(
        string text,
        string url,
        Action<Result> callback
    )
    {
      shareFacebookCallback = callback;

      if (Application.platform == RuntimePlatform.Android)
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        // Same as the array overload, but passes a single URL string to the Java ShareFacebook.
        acl.CallStatic("ShareFacebook", text, url);
        acl.Dispose();
        callback(Result.Done);
      }
    }

    /// <summary>
    /// Whether Twitter sharing is available.
    /// </summary>
    /// <returns><c>true</c> available, <c>false</c> otherwise.</returns>
    public static bool IsTwitterEnable()
    {
      // Like IsFacebookEnable, this answers true on every platform.
      return true;
    }

    /// <summary>
    /// Twitter&#x30b7;&#x30a7;&#x30a2;&#x30b7;&#x30fc;&#x30c8;&#x306e;&#x8868;&#x793a;.
    /// </summary>
    /// <param name="text">&#x30b5;&#x30d6;&#x30b8;&#x30a7;&#x30af;&#x30c8;/&#x30e1;&#x30c3;&#x30bb;&#x30fc;&#x30b8;&#x672c;&#x6587;.</param>
    /// <param name="callback">Callback callback.</param>
    public static void ShareTwitter(
        string text,
        Action<Result> callback
    )
    {
      shareTwitterCallback = callback;

      if (Application.platform == RuntimePlatform.Android)
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        // Uses the same Java ShareTwitter method as ShareTwitterWithUI, with an empty string in
        // place of the URL.
        acl.CallStatic("ShareTwitter", text, string.Empty);
        acl.Dispose();
        callback(Result.Done);
      }
    }

    /// <summary>
    /// Twitter&#x30b7;&#x30a7;&#x30a2;&#x30b7;&#x30fc;&#x30c8;&#x306e;&#x8868;&#x793a;.
    /// </summary>
    /// <param name="text">&#x30b5;&#x30d6;&#x30b8;&#x30a7;&#x30af;&#x30c8;/&#x30e1;&#x30c3;&#x30bb;&#x30fc;&#x30b8;&#x672c;&#x6587;.</param>
    /// <param name="url">URL.</param>
    /// <param name="callback">Callback callback.</param>
    public static void ShareTwitterWithUI(
        string text,
        string url,
        Action<Result> callback
    )
    {
      shareTwitterCallback = callback;

      if (Application.platform == RuntimePlatform.Android)
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        acl.CallStatic("ShareTwitter", text, url);
        acl.Dispose();
        callback(Result.Done);
      }
    }

    /// <summary>
    /// Twitter&#x30b7;&#x30a7;&#x30a2;&#x30b7;&#x30fc;&#x30c8;&#x306e;&#x8868;&#x793a;.
    /// </summary>
    /// <param name="text">&#x30b5;&#x30d6;&#x30b8;&#x30a7;&#x30af;&#x30c8;/&#x30e1;&#x30c3;&#x30bb;&#x30fc;&#x30b8;&#x672c;&#x6587;.</param>
    /// <param name="urls">URL.</param>
    /// <param name="callback">Callback callback.</param>
    public static void ShareTwitterWithUI(
        string text,
        string[] urls,
        Action<Result> callback
    )
    {
      shareTwitterCallback = callback;

      if (Application.platform == RuntimePlatform.Android)
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        // The array goes to the same Java method name as the single-URL overload.
        acl.CallStatic("ShareTwitter", text, urls);
        acl.Dispose();
        callback(Result.Done);
      }
    }

    public static void ShareYoutube(
        string videoPath,
        string title,
        string description,
        Action<Result> callback,
        Action<float> uploadProgress
    )
    {
      // Every non-editor platform takes the Java path here, not just Android, and only the video
      // path and title are passed to uploadToYoutube.
      if (Application.isEditor)
      {
        callback(Result.Done);
      }
      else
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        acl.CallStatic("uploadToYoutube", videoPath, title);
        // Done is reported right after the Java call returns.
        callback(Result.Done);
      }
    }

    public static bool IsYouTubeInstalled()
    {
      if (Application.isEditor)
      {
        return true;
      }
      else
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        // Outside the editor, the Java side answers the question directly; inside the editor the
        // answer is true.
        return acl.CallStatic<bool>("isYouTubeInstalled");
      }
    }

    /// <summary>
    /// Can Upload To Youtube.
    /// </summary>
    public static bool CanUploadToYoutube()
    {
      if (Application.isEditor)
      {
        return true;
      }
      else
      {
        AndroidJavaClass acl = new AndroidJavaClass("com.cyvanix.sdk.unity.SocialShare");
        // Same pattern as IsYouTubeInstalled, with the editor answering true.
        return acl.CallStatic<bool>("canUploadToYoutube");
      }
    }

    public static void ShareYoutube(
        byte[] data,
        string title,
        string description,
        Action<Result> callback,
        Action<float> uploadProgress
    )
    {
      // Reports Done immediately on every platform.
      callback(Result.Done);
    }

    /// <summary>
    /// Reads videoPath, title, description and uploadProgress from this instance, so they must be
    /// filled before the token arrives. A null error from VideoService maps to Done, and anything
    /// else maps to Error.
    /// </summary>
    private void UploadVideoToYoutube(string token)
    {
      FAS.Instance.Client.VideoService.UploadVideoToYoutube(videoPath, token, title, description, (Models.Error error) =>
      {
        if (shareYoutubeCallback != null)
        {
          shareYoutubeCallback(error == null ? Result.Done : Result.Error);
        }
      }, uploadProgress);
    }

    private void OnLoginGTMCompleted(string msg)
    {
      // The literal "failure" is the only failure signal, and every other message is taken as the
      // access token for the upload.
      if (msg == "failure")
      {
        if (shareYoutubeCallback != null)
        {
          shareYoutubeCallback(Result.Error);
        }
        // Cleared here, so a later upload through this instance finds no callback to report to.
        shareYoutubeCallback = null;
        if (youtubeObserver != null)
        {
          // fasSNS is reset only when the observer object exists.
          Destroy(youtubeObserver);
          fasSNS = null;
        }
      }
      else
      {
        UploadVideoToYoutube(msg);
      }
    }

    private void OnYoutubeSharingProgress(string msg)
    {
      if ((fasSNS != null) && (fasSNS.uploadProgress != null))
      {
        // The message is the progress number as text, so "0.25" becomes 0.25f. float.Parse reads
        // it using the current culture.
        fasSNS.uploadProgress(float.Parse(msg));
      }
    }

    private void OnYoutubeSharingCompleted(string msg)
    {
      Debug.Log("OnYoutubeSharingCompleted : " + msg);
      // Matches are exact and case-sensitive, and any other message does nothing. This handler
      // expects "Canceled", while the Facebook and Twitter handlers expect a Result name such as
      // "Cancel".
      if (msg == "Error")
      {
        fasSNS.shareYoutubeCallback(Result.Error);
      }
      else if (msg == "Canceled")
      {
        fasSNS.shareYoutubeCallback(Result.Cancel);
      }
      else if (msg == "Done")
      {
        fasSNS.shareYoutubeCallback(Result.Done);
      }
    }

    private void OnFacebookSharingCompleted(string msg)
    {
      if (shareFacebookCallback != null)
      {
        try
        {
          // Parsing ignores case, so "done" or "CANCEL" map to Done and Cancel. Anything that
          // fails to parse, such as "Canceled", reports Error.
          Result result = (Result)Enum.Parse(typeof(Result), msg, true);
          shareFacebookCallback(result);
        }
        catch
        {
          shareFacebookCallback(Result.Error);
        }
      }

      // Cleared unconditionally, so a repeated message reports nothing.
      shareFacebookCallback = null;

      if (facebookSharingObserver != null)
      {
        Destroy(facebookSharingObserver);
      }
    }

    private void OnTwitterSharingCompleted(string msg)
    {
      Debug.Log("OnTwitterSharingCompleted " + msg);
      if (shareTwitterCallback != null)
      {
        try
        {
          Result result = (Result)Enum.Parse(typeof(Result), msg, true);
          shareTwitterCallback(result);
        }
        catch
        {
          shareTwitterCallback(Result.Error);
        }
      }

      // As with Facebook, the callback fires once and the observer is destroyed afterwards.
      shareTwitterCallback = null;

      if (twitterSharingObserver != null)
      {
        Destroy(twitterSharingObserver);
      }
    }

    private void OnShareWithChooserCompleted(string msg)
    {
      // The message text is ignored. Completion only restores the saved rotation setting and
      // removes the observer.
      DeviceRotationControll.Set(rotationSetting);
      if (sharingObserver != null)
      {
        Destroy(sharingObserver);
      }
    }
  }
}
