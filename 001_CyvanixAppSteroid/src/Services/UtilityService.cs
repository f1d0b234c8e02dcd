/*
 * Wraps the server endpoints for app settings, provisioning, the user agreement, deleted
 * resources, page views, developer apps and skin data. Each method builds headers and a URL, sends
 * the request through either WebClientRunner or the WWWRunner on FAS.Instance, and reports the
 * result only through its callback. Session-bound methods first check the shared client's access
 * token. If the token is invalid they call ReLogIn, then either call themselves again with the
 * same arguments or report NotLogIn. GetAppPreference and GetProvisioning skip that check and
 * identify the app by the uuid passed in rather than by a session token. Accepting or declining
 * the agreement also stores the returned status on the access token, and GetSkin writes the
 * response into TextCache.
 */
using Cyvanix.AppSteroid.Util;
using Cyvanix.AppSteroid.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;
namespace Cyvanix.AppSteroid.Services
{
	/// <summary>
	/// ユーティリティサービス<br />
	/// アプリ設定、利用規約、集計などの共通APIを提供するクラス
	/// </summary>
	public class UtilityService
	{
		/// <summary>
		/// The shared client: its AccessToken supplies the validity check and the session header,
		/// and its UserServece performs re-login.
		/// </summary>
		protected FASClient client;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="client">利用クライアント</param>
		public UtilityService (FASClient client)
		{
			this.client = client;
		}

		/// <summary>
		/// アプリ設定情報を取得する処理に使用されます。
		/// </summary>
		/// <param name="uuid"></param>
		/// <param name="callback"></param>
		public void GetAppPreference (string uuid, Action<AppPreference, Error> callback)
		{
			// Only the uuid argument identifies the app here and no session token is sent, so this
			// call does not depend on being logged in.
			Error error = null;
			WebClientRequest request = new WebClientRequest ();
			request.Headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add (FAS.HeaderApplicationId, uuid);
			// SDK Platform & Version
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			} else if (Application.platform == RuntimePlatform.Android) {
				request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			// Locale
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/app/preference?locale=" + FAS.Instance.locale;  

			// The GET runs asynchronously, and each branch below ends in one call to the callback.
			WebClientRunner.Get (request, (response) => {
				if (response.Status != WebExceptionStatus.Success) {
					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
						Debug.LogError ("GetAppPreference Error : " + response.Status + ", " + response.Text);
					}
					error = new Error (response);
					// Failures pass an empty AppPreference rather than null, so callers can still
					// read defaults alongside the error.
					callback (new AppPreference (), error);
					return;
				}

				AppPreference appSetting = new AppPreference ();
				IDictionary dictionary = (IDictionary)Json.Deserialize (response.Text);
				// An error value in an HTTP-successful response still counts as a failure.
				if (dictionary ["error"] != null) {
					error = Error.ParseJson (response.Text);
					callback (new AppPreference (), error);
					return;
				}
				// Each setting is copied only if its key is present; absent keys keep the defaults
				// of a new AppPreference.
				if (dictionary.Contains ("default_user_name")) 
					appSetting.DefaultUserName = (string)dictionary ["default_user_name"];
				if (dictionary.Contains ("behavior_on_conflict_user_name")) 
					appSetting.BehaviorOnConflictUserName = (string)dictionary ["behavior_on_conflict_user_name"];
				if (dictionary.Contains ("app_share_text"))
					appSetting.AppShareText = (string)dictionary ["app_share_text"];
				if (dictionary.Contains ("event_share_text"))
					appSetting.EventShareText = (string)dictionary ["event_share_text"];
				if (dictionary.Contains ("video_share_text"))
					appSetting.VideoShareText = (string)dictionary ["video_share_text"];
				if (dictionary.Contains ("itunes_url")) 
					appSetting.iTunesUrl = (string)dictionary ["itunes_url"];
				if (dictionary.Contains ("google_play_url"))
					appSetting.GooglePlayUrl = (string)dictionary ["google_play_url"];
				if (dictionary.Contains ("title")) 
					appSetting.Title = (string)dictionary ["title"];
				if (dictionary.Contains ("can_create_threads"))
					appSetting.CanCreateThread = (bool)dictionary ["can_create_threads"];
				if (dictionary.Contains ("send_friend_request_to_csr")) 
					appSetting.SendFriendRequestToCsr = (bool)dictionary ["send_friend_request_to_csr"];
				if (dictionary.Contains ("enable_user_name_generation"))
					appSetting.EnableUserNameGeneration = (bool)dictionary ["enable_user_name_generation"];
				if (dictionary.Contains ("enforce_unique_user_name"))
					appSetting.EnforceUniqueUserName = (bool)dictionary ["enforce_unique_user_name"];

				callback (appSetting, null);
			});
		}
			
		/// <summary>
		/// プロビジョニングを取得します。
		/// </summary>
		/// <param name="uuid"></param>
		/// <param name="environment"></param>
		/// <param name="callback"></param>
		public void GetProvisioning(string uuid, FAS.ProvisioningEnvironment environment, Action<string, string, string, Error> callback )
		{
			Error error = null;
			Dictionary<string, string> request_header = new Dictionary<string, string>();
			request_header.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request_header.Add(FAS.HeaderApplicationId, uuid);

			// SDK Platform & Version
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				request_header.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			} else if (Application.platform == RuntimePlatform.Android) {
				request_header.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			// Development appends ?environment=development to the provisioning endpoint; any other
			// environment uses the bare endpoint.
			string url = FAS.ProvisioningEndPoint + (environment == FAS.ProvisioningEnvironment.Development ? "?environment=development" : string.Empty);
			WWWRequest request = new WWWRequest(url, request_header, Method.GET);
			// Unlike GetAppPreference, this goes through the WWWRunner and checks a numeric HTTP
			// status, accepting only 200.
			FAS.Instance.WWWRunner.DoRequest(request, (response)=>
			{
				if (response.Status != 200)
				{
					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
					{
						Debug.LogError("GetProvisioning Error : " + response.Text);
					}
					error = new Error(response.Status, response.Text);
					callback(null, null, null, error);
					return;
				}
				// 成功時処理
				IDictionary dictionary = (IDictionary)Json.Deserialize(response.Text);
				if(dictionary["error"] != null)
				{
					error = Error.ParseJson(response.Text);
					callback(null, null, null, error);
					return;
				}
				string apiHost = null;
				string sipHost = null;
				string uploadHost = null;
				if(dictionary.Contains("sip_host"))
					sipHost = (string)dictionary["sip_host"];
				if(dictionary.Contains("api_host"))
					apiHost = (string)dictionary["api_host"];
				if(dictionary.Contains("upload_host"))
					uploadHost = (string)dictionary["upload_host"];
				// api_host and sip_host are required while upload_host is optional; if either
				// required host is missing or empty, the error callback still receives whatever
				// hosts were found.
				if(string.IsNullOrEmpty(apiHost) || string.IsNullOrEmpty(sipHost))
				{
					//取得に失敗した場合は解析エラー
					error = Error.ParseJson(response.Text);
					callback(apiHost, sipHost, uploadHost, error);
					return;
				}
				callback(apiHost, sipHost, uploadHost, null);
				return;
			});
		}
		/// <summary>
		/// ユーザー利用規約の情報を取得します。
		/// </summary>
		/// <param name="callback">コールバック</param>
		/// <returns>ユーザー利用規約情報</returns>
		public void GetUserAgreement(Action<UserAgreement, Error> callback)
		{
			// An invalid token triggers ReLogIn; on success this method runs again from the top,
			// so the token check and the headers use the refreshed token.
			if (!client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn (reLoginError => {
					if (reLoginError != null) {
						callback (null, new Error (Error.ErrorCode.NotLogIn));
					} else {
						GetUserAgreement (callback);
					}
					return;
				});
				return;
			}
			
			Error error = null;
			UserAgreement userAgreement = null;
			
			// Request Header
			Dictionary<string, string> request_header = new Dictionary<string, string>();
			request_header.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			// The session-bound calls send the Accept type, the session token, the configured app
			// id and the SDK version.
			request_header.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request_header.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request_header.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/user_agreement",request_header,Method.GET);
			
			// The callback receives the request object itself, now holding the response Status and
			// Text.
			FAS.Instance.WWWRunner.DoRequest (request, delegate(WWWRequest response) {
				if (response.Status != 200) {
					error = new Error (response.Status, response.Text);
					callback (null, error);
				} else {
					// UserAgreement.ParseJson reports its own parse error, which is passed along
					// with whatever object it returned.
					userAgreement = UserAgreement.ParseJson(response.Text, out error);
					callback (userAgreement, error);
				}
				return;
			});
			
		}
		
		/// <summary> 
		/// ユーザ利用規約に同意したことを記録します。 
		/// <para>accept操作によって更新された最新の合意ユーザ利用規約ステータスを返します。</para>
		/// </summary>
		/// <param name="callback">コールバック</param>
		public void AcceptUserAgreement(Action<UserAgreementStatus, Error> callback)
		{
			if (!client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn (reLoginError => {
					if (reLoginError != null) {
						callback (null, new Error (Error.ErrorCode.NotLogIn));
					} else {
						AcceptUserAgreement (callback);
					}
					return;
				});
				return;
			}
			
			Error error = null;
			
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// The form field _method=put travels on a POST, the common convention for asking the
			// server to treat the request as a PUT.
			request.Fields.Add("_method","put");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/user_agreement/accept";
			
			
			// WebClientRunner reports the outcome as a WebExceptionStatus; only Success is treated
			// as a response to parse, and Error(response) builds the error otherwise.
			WebClientRunner.Post (request, delegate(WebClientResponse response) {
				if (response.Status == WebExceptionStatus.Success) {
					UserAgreementStatus state = UserAgreementStatus.ParseJson(response.Text, out error);
					if(error == null){
						// The status is stored on the client's access token only when parsing
						// succeeded, so later code sees the accepted state; the parsed state goes
						// to the callback either way.
						FAS.Instance.Client.AccessToken.UserAgreementState = state;
					}
					callback(state, error);

				} else {
					error = new Error(response);
					callback (null, error);
				}
				return;
			});
		}
		
		/// <summary> 
		/// ユーザー利用規約を拒否したことを記録します。 
		/// <para>decline操作によって更新された最新の合意ユーザ利用規約ステータスを返します。</para>
		/// </summary>
		/// <param name="callback">コールバック</param>
		public void DeclineUserAgreement(Action<UserAgreementStatus, Error> callback)
		{
			if (!client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn (reLoginError => {
					if (reLoginError != null) {
						callback (null, new Error (Error.ErrorCode.NotLogIn));
					} else {
						DeclineUserAgreement (callback);
					}
					return;
				});
				return;
			}
			
			Error error = null;

			// Request Header
			Dictionary<string, string> request_header = new Dictionary<string, string>();
			request_header.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request_header.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request_header.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request_header.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			// Uses the same _method override as AcceptUserAgreement, built with WWWForm because
			// this call uses WWWRequest.
			WWWForm arguments = new WWWForm ();
			arguments.AddField ("_method", "put");

			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/user_agreement/decline", request_header, Method.POST, arguments.data);

			FAS.Instance.WWWRunner.DoRequest (request, delegate(WWWRequest response) {
				if (response.Status == 200) {
					UserAgreementStatus state = UserAgreementStatus.ParseJson (response.Text, out error);
					if (error == null) {
						// As with acceptance, a successfully parsed decline status replaces the
						// one held on the access token.
						FAS.Instance.Client.AccessToken.UserAgreementState = state;
					}
					callback (state, error);	
				} else {
					error = new Error(response.Status, response.Text);
					callback (null, error); 
				}
				return;
			});
		}

		/// <summary>
		/// 削除されたリソース一覧取得処理に使用されます。
		/// 削除されたリソースは、いくつかリソースタイプのいずれかである。
		/// リソースタイプ毎に、それぞれの条件により削除されたと判断されます。
		/// * Event…終了日時を過ぎたか、終了したとき
		/// * Channel…終了日時を過ぎたとき
		/// * Highlight…期限を過ぎたとき
		/// * Video…動画のステータスが「非公開」となったとき
		/// * 上記以外は活動を停止したり、運営により削除されたとき
		/// </summary>
		/// <param name="page">ページ番号。ページ番号は1以上、省略した場合は1が指定されたと見なす。</param>
		/// <param name="resourceType">リソースタイプ</param> 
		/// <param name="offsetDate">この日付以降が更新されているリソースを求める</param>
		/// <param name="callback">コールバック</param>
		public void GetDeletedResources(uint page ,string resourceType, DateTime offsetDate, Action<IList<DeletedResource>, ListMeta, Error> callback)
		{
			if (!client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn (reLoginError => {
					if (reLoginError != null) {
						// Failure paths hand back an empty list rather than null, together with a
						// null meta.
						callback (new List<DeletedResource> (), null, new Error (Error.ErrorCode.NotLogIn));
					} else {
						GetDeletedResources (page, resourceType, offsetDate, callback);
					}
					return;
				});
				return;
			}

			IList<DeletedResource> deletedResources = null;
			Error error = null;
			
			// Request Header
			Dictionary<string, string> request_header = new Dictionary<string, string>();
			request_header.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request_header.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request_header.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request_header.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			// offsetDate is written in the round-trip "O" format and escaped, because characters
			// such as ':' would otherwise be read as URL syntax; resourceType is escaped the same
			// way.
			WWWRequest request = new WWWRequest(
				FAS.SchemeHttps + "://" + FAS.Host + "/deleted_resources?page=" + page.ToString () + "&offset_date=" + Uri.EscapeDataString (offsetDate.ToString ("O")) + "&resource_type=" + Uri.EscapeDataString (resourceType),
				request_header, Method.GET);
			
			FAS.Instance.WWWRunner.DoRequest (request, delegate(WWWRequest response) {
				// Both 200 and 201 count as success here.
				if (response.Status != 200 && response.Status != 201) {
					error = new Error(response.Status, response.Text);
					callback (new List<DeletedResource> (), null, error);
				} else {
					ListMeta listMeta = null;
					// Parsing fills deletedResources, listMeta and error through out parameters,
					// and all three go to the callback unchanged.
					DeletedResource.ParseJsonDeletedResourceList (request.Text, out deletedResources, out listMeta, out error);
					callback (deletedResources, listMeta, error);
				}
				return;
			});
		}

		/// <summary>
		/// アプリケーションの集計に使う、画面表示情報を送信します。
		/// </summary>
		/// <param name="path">スクリーン名</param>
		/// <param name="objectId">表示したコンテンツID</param>
		/// <param name="createdAt">表示日</param>
		/// <param name="callback">成功時に呼び出すコールバック</param>
		public void SendPageView (string path, string objectId, DateTime createdAt, Action<Error> callback)
		{
			if (!client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn(reLoginError => {
					if (reLoginError != null) {
						callback (new Error (Error.ErrorCode.NotLogIn));
					} else {
						SendPageView (path, objectId, createdAt, callback);
					}
					return;
				});
				return;
			}

			// An empty path reports InvalidParameters once and sends no request.
			if (string.IsNullOrEmpty(path)) {
				callback (new Error (Error.ErrorCode.InvalidParameters));
				return;
			}
			
			Error error = null;

			WebClientRequest request = new WebClientRequest ();
			request.Headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add (FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add( FAS.HeaderSDKVersion,FAS.PlatformAndroid + "/" + FAS.Version );
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/ui/page_views";
			if (!string.IsNullOrEmpty (path)) {
				request.Fields.Add ("path", path);
			}
			// object_id is optional and is left out of the form when empty.
			if (!string.IsNullOrEmpty (objectId)) {
				request.Fields.Add ("object_id", objectId);
			}
			// The "s" format gives yyyy-MM-ddTHH:mm:ss with no time zone, so the server receives
			// createdAt's clock time as-is, whatever its Kind.
			request.Fields.Add ("created_at", createdAt.ToString ("s"));
			
			WebClientRunner.Post(request, delegate(WebClientResponse response) {
				if(response.Status == WebExceptionStatus.Success){
					// Success reports a null error; the response body is not read.
					callback(null);
				}else{
					error = new Error(response);
					callback(error);
				}
				return;
			});
		}

		/// <summary>
		/// 開発者のアプリ一覧取得処理に使用されます。
		/// </summary>
		/// <param name="page">ページ番号。1の場合はページ指定なしで取得する。</param>
		/// <param name="callback">コールバック</param>
		public void GetDeveloperAppList(uint page, Action<IList<App>, ListMeta, Error> callback){
			if (!client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn (reLoginError => {
					if (reLoginError != null) {
						callback (new List<App> (), null, new Error (Error.ErrorCode.NotLogIn));
					} else {
						GetDeveloperAppList (page, callback);
					}
					return;
				});
				return;
			}


			IList<App> addApps;
			Error error = null;
			ListMeta meta = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// Page 1 requests the bare path, and any other value adds a query; for example, page 3
			// gives /developer/apps?page=3.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/developer/apps" + (page == 1 ? string.Empty : "?page=" + page.ToString());


			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if(response.Status == WebExceptionStatus.Success){
					// Parse errors come back through out error and are forwarded together with the
					// parsed list and meta.
					App.ParseJsonAdAppList(response.Text, out addApps, out meta, out error);
					callback(addApps, meta, error);
				}else{
					error = new Error(response);
					callback (new List<App> (), null, error);
				}
				return;
			});

		}	
			
		/// <summary>
		/// スキンの取得処理に使用されます。
		/// </summary>
		/// returns void
		public void GetSkin (Action<Error> callback )
		{
			if (!client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn (reLoginError => {
					if (reLoginError != null) {
						callback (new Error (Error.ErrorCode.NotLogIn));
					} else {
						GetSkin (callback);
					}
					return;
				});
				return;
			}


			WebClientRequest request = new WebClientRequest ();
			request.Headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add (FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/app/skin_set";

			WebClientRunner.Get (request, delegate(WebClientResponse response) {
				if (response.Status == WebExceptionStatus.Success) {
					// The raw skin JSON is cached under FASTheme.SkinCacheKey, and the callback
					// carries only success or failure.
					TextCache.SetString(FASTheme.SkinCacheKey,response.Text);
					callback (null);
				}else{
					// Failure reports the fixed GetSkinFailed code and drops the transport status
					// and body.
					callback( new Error(Error.ErrorCode.GetSkinFailed));
				}
				return;
			});
		}
	}
}
