/*
 * Stores per-environment lists of user identifiers and tokens through static calls into a Java
 * PersistentService class, and asks an Android backup agent to back up or restore them. Each
 * change loads the current list, edits it in memory, serialises it to JSON, saves it with the
 * password, and then requests a backup. The legacy list without an environment is read by the
 * two-argument UserCertifications overload. ConvertV024UserList copies that legacy list into the
 * configured environment once.
 */
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Services
{
  public class PersistentServiceAndroid
  {
    /// <summary>
    /// The Java class handle is created when this type is first used. The backup agent object is
    /// created lazily and then shared by every method here.
    /// </summary>
    private static AndroidJavaClass clsPersistentService = new AndroidJavaClass("com.cyvanix.sdk.unity.PersistentService");

    private static AndroidJavaObject objBackupManager = null;

    public static void RequestRestoreForBackupManager()
    {
      Debug.Log("RequestRestoreForBackupManager in Unity");
      if (objBackupManager == null)
      {
        objBackupManager = new AndroidJavaObject("com.cyvanix.sdk.unity.TheBackupAgent");
      }
      objBackupManager.Call("RequestRestore");
    }

    public static void AddUserIdentifier(string userIdentifier,string userToken, string password, FAS.ProvisioningEnvironment environment)
    {
      List<Dictionary<string, string>> userIdAndTokenList;
      // No duplicate check is made. Adding an identifier that is already stored appends a second
      // entry.
      UserCertifications(out userIdAndTokenList, password, environment);

      Dictionary<string, string> dict = new Dictionary<string, string>();
      dict.Add("userIdentifier", userIdentifier);
      dict.Add("userToken", userToken);
      userIdAndTokenList.Add(dict);

      string json = Json.Serialize(userIdAndTokenList);

      clsPersistentService.CallStatic("saveUserListWithEnvironment", json, password, (int)environment);

      if (objBackupManager == null)
      {
        objBackupManager = new AndroidJavaObject("com.cyvanix.sdk.unity.TheBackupAgent");
      }
      objBackupManager.Call("RequestBackup");
    }

    public static void DeleteUserCertificationWithUserIdentifier(string userIdentifier, string password, FAS.ProvisioningEnvironment environment)
    {
      List<Dictionary<string, string>> userIdAndTokenList;
      UserCertifications(out userIdAndTokenList, password, environment);

      // Only the first entry whose identifier matches is removed. If none matches, the unchanged
      // list is still saved and a backup is still requested.
      int deleteIndex = -1;
      for (int i = 0; i < userIdAndTokenList.Count; i++)
      {
        Dictionary<string, string> dict = userIdAndTokenList[i];
        if (dict["userIdentifier"] == userIdentifier)
        {
          deleteIndex = i;
          break;
        }
      }
      if (deleteIndex >= 0)
      {
        userIdAndTokenList.RemoveAt(deleteIndex);
      }

      string json = Json.Serialize(userIdAndTokenList);

      clsPersistentService.CallStatic("saveUserListWithEnvironment", json, password, (int)environment);

      if (objBackupManager == null)
      {
        objBackupManager = new AndroidJavaObject("com.cyvanix.sdk.unity.TheBackupAgent");
      }
      objBackupManager.Call("RequestBackup");
    }

    public static void UserCertifications(out List<Dictionary<string, string>> userIdAndTokenList, string password)
    {
      string json = clsPersistentService.CallStatic<string>("loadUserList", password);

      userIdAndTokenList = new List<Dictionary<string, string>>();
      // A null or empty stored list yields an empty list rather than null.
      if (string.IsNullOrEmpty(json)) return;

      try
      {
        IList list = (IList)Json.Deserialize(json);
        foreach (IDictionary dict in list)
        {
          Dictionary<string, string> t = new Dictionary<string, string>();
          t.Add("userIdentifier", (string)dict["userIdentifier"]);
          t.Add("userToken", (string)dict["userToken"]);
          userIdAndTokenList.Add(t);
        }
      }
      catch
      {
        // If any entry fails to deserialise or cast, the entries read so far are dropped too, so
        // the result is either complete or empty.
        userIdAndTokenList.Clear();
      }
    }

    /// <summary>
    /// This overload reads the list for one environment, passing the environment's integer value to
    /// Java.
    /// </summary>
    public static void UserCertifications(out List<Dictionary<string, string>> userIdAndTokenList, string password, FAS.ProvisioningEnvironment environment)
    {
      string json = clsPersistentService.CallStatic<string>("loadUserListWithEnvironment", password, (int)environment);

      userIdAndTokenList = new List<Dictionary<string, string>>();
      if (string.IsNullOrEmpty(json)) return;

      try
      {
        IList list = (IList)Json.Deserialize(json);
        foreach (IDictionary dict in list)
        {
          Dictionary<string, string> t = new Dictionary<string, string>();
          t.Add("userIdentifier", (string)dict["userIdentifier"]);
          t.Add("userToken", (string)dict["userToken"]);
          userIdAndTokenList.Add(t);
        }
      }
      catch
      {
        userIdAndTokenList.Clear();
      }
    }

    public static bool IsConvertedV024()
    {
      return clsPersistentService.CallStatic<bool>("IsConvertedV024");
    }

    public static void ConvertV024UserList()
    {
      List<Dictionary<string, string>> userIdAndTokenList;
      // The legacy list is read using the app id as the password. Each entry is then re-added
      // under the configured environment, and every add saves and requests a backup on its own.
      UserCertifications(out userIdAndTokenList, FASConfig.Instance.appId);

      foreach (Dictionary<string, string> dict in userIdAndTokenList)
      {
        AddUserIdentifier(dict["userIdentifier"], dict["userToken"], FASConfig.Instance.appId, FASConfig.Instance.environment);
      }

      // The legacy list is removed and the conversion flag is set only after all entries have been
      // copied.
      clsPersistentService.CallStatic("RemoveV024UserList");
      clsPersistentService.CallStatic("SetV024IsConverted");
    }

  }
}
