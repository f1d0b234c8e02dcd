/*
 * Connects the app to remote push notifications. The constructor creates a hidden receiver
 * component and starts device registration. Register and Unregister send the device token to the
 * server, and GetNotificationMessageV02 fetches one message by id. Each of these first checks the
 * access token and, when it is invalid, re-logs in and retries itself. Process is polled to drain
 * the receiver's queued messages and errors into FASEvent, and it replays a launch-time tapped
 * notification once. The receiver field and the initProcess flag are the shared state.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Util;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid.Services
{
  public class NotificationService
  {
    protected FASClient client;
    private RemoteNotificationAndroid remoteNotificationAndroid;
    private bool initProcess = true;

    public NotificationService(FASClient client)
    {
      this.client = client;
      // HideAndDontSave keeps the receiver object out of the hierarchy and stops it being unloaded
      // with the scene. Each NotificationService instance creates its own receiver.
      GameObject gameObject = new GameObject("GcmReciever");
      gameObject.hideFlags = HideFlags.HideAndDontSave;
      remoteNotificationAndroid = gameObject.AddComponent<RemoteNotificationAndroid>();
      remoteNotificationAndroid.Init();

      // The receiver must be initialised before registration starts. In the editor,
      // RegisterForRemoteNotification returns without doing anything.
      RegisterForRemoteNotification();
    }

    public void Register(Action<Error> callback)
    {
      // This adapts the error-only callback by dropping the registry information.
      Register( (NotificationRegistryInformation information ,Error error)=>{callback(error);});
    }

    public void Register( Action<NotificationRegistryInformation, Error> callback)
    {
      // Only Android and iPhone players can register. Any other platform, the editor included,
      // gets an Unknown error at once.
      if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
      {
        callback(null, new Error(Error.ErrorCode.Unknown));
        return;
      }

      if (!client.AccessToken.IsValid())
      {
        // After a successful re-login the whole method runs again from the top. A failed re-login
        // reports NotLogIn through the callback.
        client.UserServece.ReLogIn((Error loginError) =>
        {
          if (loginError == null){
              Register(callback);
          }else{
            callback(null,new Error(Error.ErrorCode.NotLogIn));
          }
        }
        );
        return;
      }

      // The receiver may not yet have a device token. The caller gets a specific not-ready error
      // instead of a registration attempt.
      if (!remoteNotificationAndroid.TokenIsReady)
      {
        Error notReadyError = new Error(Error.ErrorCode.AndroidNotificationRegisterTokenIsNotReady, Error.ErrorCode.AndroidNotificationRegisterTokenIsNotReady.ToString() );
        callback(null, notReadyError);
        return;
      }

      string token = GetToken();
      if (string.IsNullOrEmpty(token))
      {
        Error tokenError = new Error(Error.ErrorCode.UnableToRegisterNotification, Error.ErrorCode.UnableToRegisterNotification.ToString());
        callback(null, tokenError);
        return;
      }

      WebClientRequest request = new WebClientRequest();
      request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
      request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
      request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
      // The SDK version header always uses the Android platform prefix, whatever the running
      // platform.
      request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
      request.Fields.Add("token", token);
      // The request is posted with a "_method" field of "put" as its method marker.
      request.Fields.Add("_method", "put");
      request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/notification/token/register";

      NotificationRegistryInformation informationRegisterdTime = null;
      Error error = null;
      // The callback runs once, with either a transport error or the result of parsing the body. A
      // body holding an "error" entry also comes back as an error.
      WebClientRunner.Post(request, response =>
      {
        if (response.Status != System.Net.WebExceptionStatus.Success)
        {
          if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
            Debug.LogError("#####  Register error ¥n" + response.Text);
          }
          error = new Error(response);
        }
        else
        {
          if(FASConfig.Instance.logLevel <= FAS.LogLevels.Verbose){
            Debug.Log("#####  Register success ¥n" + response.Text);
          }
          informationRegisterdTime = NotificationRegistryInformation.ParseJson(response.Text, out error);
        }
        callback(informationRegisterdTime, error);
      });
    }


    public void Unregister(Action<Error> callback)
    {
      // Unlike Register, this method has no platform check. In the editor the empty token from
      // GetToken produces UnableToRegisterNotification.
      if (!client.AccessToken.IsValid())
      {
        client.UserServece.ReLogIn((Error loginError) =>
        {
          if(loginError == null){
            Unregister(callback);
          }else{
            callback(new Error(Error.ErrorCode.NotLogIn));
          }
        }
        );
        return;
      }

      string token = GetToken();
      if (string.IsNullOrEmpty(token))
      {
        Error tokenError = new Error(Error.ErrorCode.UnableToRegisterNotification, Error.ErrorCode.UnableToRegisterNotification.ToString());
        callback(tokenError);
        return;
      }


      Dictionary<string, string> headers = new Dictionary<string, string>();
      headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
      headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
      headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
      headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

      WWWForm form = new WWWForm();
      form.AddField("_method", "put");
      form.AddField("token", token);


      WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/notification/token/unregister", headers, Method.POST, form.data);

      Error error = null;

      FAS.Instance.WWWRunner.DoRequest(request, (response) =>
      {
        // Only 200 and 204 count as success, and a successful unregister reports a null error.
        if (response.Status != 200 && response.Status != 204)
        {
          error = new Error(response.Status, response.Text);
        }
        callback(error);
      });
    }


    #region

    public void GetNotificationMessageV02(string id, Action<NotificationMessage, Error> callback)
    {
      
      if (!client.AccessToken.IsValid())
      {
        client.UserServece.ReLogIn((Error loginError) =>
        {
          if(loginError == null){
            GetNotificationMessageV02(id, callback);
          }else{
            callback(null, new Error(Error.ErrorCode.NotLogIn));
          }
        }
        );
        return;
      }

      Dictionary<string, string> headers = new Dictionary<string, string>();
      headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
      headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
      headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
      headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);


      // The id is appended to the path as given, with no encoding.
      WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/notification/messages/" + id, headers, Method.GET);

      NotificationMessage message = null;
      Error error = null;
      FAS.Instance.WWWRunner.DoRequest(request, (response) =>
      {
       // Statuses 200 and 201 are accepted. Any other status becomes an Error built from the
       // status code and body text.
       if (response.Status != 200 && response.Status != 201)
        {
         error = new Error(response.Status, response.Text);
        }
        else
        {
        message = NotificationMessage.ParseJsonV02(response.Text, out error);
        }
        callback(message, error);
      });
    }

    #endregion

    public void Process()
    {
      if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
      {
        return;
      }

      if(remoteNotificationAndroid == null){
        return;
      }

			// On the first Process call only, a notification the app was opened from is read back
			// and queued as if it had just arrived. It then goes through the same handling as the
			// other messages.
			if (initProcess)
			{
				if (!string.IsNullOrEmpty(RemoteNotificationAndroid.GetTappedNotificationId()))
				{
					string tappedJson = RemoteNotificationAndroid.GetTappedJson();

					if (!string.IsNullOrEmpty(tappedJson))
					{
						remoteNotificationAndroid.OnMessage(tappedJson);
					}
				}
				initProcess = false;
			}

      // Message
      if (remoteNotificationAndroid.HasError)
      {
        FASEvent.OnError(remoteNotificationAndroid.Error);
        remoteNotificationAndroid.ErrorProcessed();
      }
      else if (remoteNotificationAndroid.Messages.Count > 0)
      {
        // Messages are de-duplicated by id within one batch. Because a null id is added to the
        // list like any other value, only the first message without an id is raised.
        List<string> processedMessageIds = new List<string>();
        foreach (string message in remoteNotificationAndroid.Messages)
        {
          string id = GetNotificationMessageID(message);
          if (processedMessageIds.Contains(id))
          {
            continue;
          }
          processedMessageIds.Add(id);
          // A message is flagged as tapped when its id matches the id of the tapped notification.
          // Both ids must be non-empty.
          string tappedId = RemoteNotificationAndroid.GetTappedNotificationId();
          if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(tappedId) && id == tappedId)
          {
            FASEvent.OnMessage(message, true);
          }
          else
          {
            FASEvent.OnMessage(message, false);
          }
        }
        remoteNotificationAndroid.MessageProcessed();
      }
    }

    /// <summary>
    /// Returns null when meta or meta.id is missing, or when the payload is not a JSON object.
    /// </summary>
    private string GetNotificationMessageID(string message){
        IDictionary jsonDictionary = Json.Deserialize(message) as IDictionary;
        IDictionary metaDictionary = null;
        if (jsonDictionary != null && jsonDictionary.Contains("meta"))
        {
          metaDictionary = (IDictionary)jsonDictionary["meta"];
          if (metaDictionary.Contains("id"))
          {
            return (string)metaDictionary["id"];
          }
        }
        return null;
    }

    private void RegisterForRemoteNotification()
    {
      if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
      {
        return;
      }

      remoteNotificationAndroid.RegisterForRemoteNotification();
    }

    private string GetToken()
    {
      if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
      {
        // An empty token from the editor makes Register and Unregister stop with
        // UnableToRegisterNotification.
        return string.Empty;
      }
      return remoteNotificationAndroid.GetRegistrationId();
    }
  }

}
