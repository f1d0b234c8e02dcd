/*
 * Handles the user-account side of the SDK against a remote server: sign-up, log-in with cached or
 * newly issued access tokens, fetching and updating the account, linking and unlinking SNS
 * accounts, searching users, and keeping a local list of signed-up credentials. All instance
 * methods share the client's User and AccessToken, and two static flags stop overlapping sign-up
 * or log-in requests. Most authenticated calls first test AccessToken.IsValid; when it fails they
 * call ReLogIn, which runs LogIn with the stored id and token and then calls the original method
 * again with the same arguments. Each request carries Accept, application-ID and SDK-version
 * headers and is sent through WebClientRunner or FAS.Instance.WWWRunner. The parsed result and an
 * Error are then passed to the caller's callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System;
using System.IO;
using System.Globalization;
using Cyvanix.AppSteroid.Util;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid.Services
{
	/// <summary>
	/// ユーザーに関する処理を提供するサービスです。
	/// </summary>
	public class UserService
	{
		/// <summary>
		/// The client is stored as given and is dereferenced by almost every method (client.User,
		/// client.AccessToken, client.UserServece), so it has to be non-null before any call.
		/// </summary>
		public UserService(FASClient client)
		{
			this.client = client;
		}
		
		/// <summary>
		/// ユーザーアカウント情報をローカルデータベースに保持するための名前。
		/// </summary>
		private static readonly string userDatabaseFileName = "FASSignUpUsers.db";

		/// <summary>
		/// SDK内で通信するアカウントの保持期間のデフォルト値。単位は秒。
		/// 24時間に設定。
		/// </summary>
		public static readonly int DefaultTokenLifeTime = 24 * 60 * 60;

		/// <summary>
		/// サインアップに関わる処理が行われている最中かどうか。
		/// </summary>
		private static bool signUpProccessIsRunning = false;

		/// <summary>
		/// ログインに関わる処理が行われている最中かどうか。
		/// </summary>
		private static bool logInProcessIsRunning = false;

		/// <summary>
		/// FASClient。
		/// </summary>
		protected FASClient client;

		/// <summary>
        /// AppSteroidにユーザーを登録する。
		/// ユーザーのidとトークンは自動生成され、サインアップ後に使用する。
        /// </summary>
		/// <param name="uuid">アプリケーションID。</param>
		/// <param name="name">名前。</param>
		/// <param name="description">自己紹介。</param>
		/// <param name="profileImage">プロフィール画像(小)。</param>
        /// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void SignUp(
			string uuid,
            string name,
            string description,
            Texture2D profileImage,
			System.Action<User, Error> callback)
		{
			// Logging out runs before the busy check, so even a sign-up rejected as already
			// running leaves client.User as a fresh empty User and clears the token and text
			// cache.
			LogOut();

			// The flag is static and is cleared only inside the Post callback below, so a second
			// SignUp from any instance fails fast until the first request has answered.
			if (signUpProccessIsRunning)
			{
				callback(null, new Error(Error.ErrorCode.OtherSignUpProcessIsRunning));
				return;
			}

			// Length is counted in text elements rather than chars, so a base letter plus a
			// combining mark counts as one toward User.NameMaxLength. A null or empty name skips
			// this check and is replaced by the configured default name further down.
			if (!string.IsNullOrEmpty(name) && new StringInfo(name).LengthInTextElements > User.NameMaxLength)
			{
				callback(null, new Error(14, "user name : " + Error.ErrorCode.TextTooLong));
				return;
			}

			if (!string.IsNullOrEmpty(description) && new StringInfo(description).LengthInTextElements > User.DescriptionMaxLength)
			{
				callback(null, new Error(14, "user description : " + Error.ErrorCode.TextTooLong));
				return;
			}

			// Declared outside the lambda so the Error returned by User.ParseJson in the callback
			// can be forwarded to the caller.
			Error error = null;

			// サインアップ用サーバーに送信するデータを保持するオブジェクト。
			WebClientRequest request = new WebClientRequest();
			// ヘッダー情報を設定。
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			// The application ID header comes from the uuid argument here, while the other
			// requests in this class read it from FASConfig.Instance.appId.
			request.Headers.Add(FAS.HeaderApplicationId, uuid);
			// Picks the platform prefix for the SDK-version header, giving "<platform>/<version>".
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			else
			{
				// Any platform that is neither iPhone nor Android, including the editor, sends the
				// Android prefix here.
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			
			// サーバーに送信するフィールド情報を設定。
			if(string.IsNullOrEmpty(name)) request.Fields.Add("name", FASConfig.Instance.defaultUserName);
			else request.Fields.Add("name", name);
			// Description is only sent when non-empty, so the server receives no description field
			// at all for null or "".
			if(!string.IsNullOrEmpty(description)) request.Fields.Add("description", description);
			// name_uniqueness is always sent as "true" with a new account.
			request.Fields.Add("name_uniqueness", "true");
			
			// Sign-up is a POST to /users on the configured host over the HTTPS scheme.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/users";
			
			// サインアップで行うアカウント生成が複数行われないように、サインアップの処理が行われている
			// 最中かどうかを表すフラグを設定している。
			signUpProccessIsRunning = true;
			// The flag is set just before sending, after all validation, so an early return above
			// never leaves it stuck at true.
			WebClientRunner.Post(request, (WebClientResponse response) =>
			{
				// Cleared first so the caller's callback, or anything it triggers, can start a new
				// sign-up.
				signUpProccessIsRunning = false;
				if (response.Status != WebExceptionStatus.Success)
				{
					// The log line is written only when the configured log level's integer value
					// is at or below that of Error.
					if((int)FASConfig.Instance.logLevel <= (int)FAS.LogLevels.Error)
					{
						Debug.LogError("SignUp Error : " + response.Status);
					}

					// A transport failure becomes an Error built from the response, and the
					// callback gets a null user.
					error = new Error(response);
					callback(null, error);
				}
				else
				{
					// サインアップ結果をUserオブジェクトに設定。
					if(client.User != null && FASUser.IsLoggedIn())
					{
						// By the time the response arrives a log-in may have completed elsewhere,
						// so that session is discarded before client.User is replaced with the
						// newly created user.
						LogOut();
					}
	
					// The new user, including the id and token the server generated, becomes
					// client.User; a parse failure is reported through error rather than thrown.
					client.User = User.ParseJson(response.Text, out error);

					// ローカルデータベースにユーザー情報を保持する
					if((int)FASConfig.Instance.logLevel <= (int)FAS.LogLevels.Verbose)
                    {
                        Debug.Log("#########  SaveSignUpUser");
                    }
					// The new credentials are handed to FASUser.SaveSignUpUser right after
					// parsing, so they are recorded even if the profile image upload that may
					// follow fails.
					FASUser.SaveSignUpUser(client.User);
					if(profileImage != null)
					{
						// With an image, the caller's callback is passed on to the image
						// PatchAccount. The caller then receives that upload's user and error
						// instead of the sign-up result.
						PatchAccount(profileImage, callback);
	                }
	                else
	                {
		                // Without an image the parsed user and any parse error go straight back.
		                callback(client.User, error);
					}
				}
			});
		}

		/// <summary>
		/// ユーザー情報から、ユーザーをログインする。
		/// </summary>
		/// <param name="userId">サインアップのコールバックで受け取ったユーザーID。</param>
		/// <param name="userToken">サインアップのコールバックで受け取ったユーザートークン。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void LogIn(string userId, string userToken, System.Action<UserAgreementStatus, Error> callback)
		{
			// Shorthand for a 24-hour lifetime that reuses a stored token while it is still valid.
			LogIn(userId, userToken, DefaultTokenLifeTime, false, callback);
		}

		/// <summary>
		/// ユーザー情報から、ユーザーをログインする。保持期間を引数で指定して使用する。
		/// </summary>
		/// <param name="userId">サインアップのコールバックで受け取ったユーザーID。</param>
		/// <param name="userToken">サインアップのコールバックで受け取ったユーザートークン。</param>
		/// <param name="lifeTime">ログインの保持期間を秒で指定する。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void LogIn(string userId, string userToken, int lifeTime, System.Action<UserAgreementStatus, Error> callback)
		{
			// Same as the shorter overload but with a caller-chosen lifetime, still without
			// forcing a refresh.
			LogIn(userId, userToken, lifeTime, false, callback);
		}

		/// <summary>
		/// ほかのログインのプロセスが終了するまで待機する。
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		private IEnumerator WaitForOtherLogInProcessDone(System.Action<UserAgreementStatus, Error> callback)
		{
			// Polls once per frame (the yielded value only makes the coroutine wait a frame) until
			// the running log-in clears the static flag.
			while (logInProcessIsRunning)
			{
				yield return 1;
			}

			// The waiting caller learns only whether that other log-in left the SDK logged in. The
			// agreement status is always null on this path.
			if (FASUser.IsLoggedIn())
			{
				callback(null, null);
			}
			else
			{
				callback(null, new Error(Error.ErrorCode.NotLogIn));
			}
		}

		/// <summary>
		/// ユーザー情報から、ユーザーをログインする。
		/// </summary>
		/// <param name="userId">サインアップのコールバックで受け取ったユーザーID。</param>
		/// <param name="userToken">サインアップのコールバックで受け取ったユーザートークン。</param>
		/// <param name="refleshAccessToken">
		/// trueの場合はトークンの有効期限が切れていなくても再取得する。
		/// </param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void LogIn(string userId, string userToken, int lifeTime, bool refleshAccessToken, System.Action<UserAgreementStatus, Error> callback)
		{
			// Concurrent log-ins are not queued as new requests. The second caller waits on a
			// coroutine hosted by the client's MonoBehaviour and shares the first one's outcome.
			if (logInProcessIsRunning)
			{
				client.GetMono().StartCoroutine(WaitForOtherLogInProcessDone(callback));
				return;
			}

			// The credentials are written into client.User before anything else, so client.User
			// must already exist. ReLogIn and the re-sign-up branch below depend on these fields.
			client.User.Id = userId;
			client.User.Token = userToken;

			// AccessToken.Load is asynchronous; everything after this point runs in its callback,
			// with the loaded token installed on the client first.
			AccessToken.Load((AccessToken at) =>
			{
				client.AccessToken = at;

				/*AccessTokenが有効期限内ならトークンを再取得せずにアカウント情報を取得する*/
				if (client.AccessToken.IsValid() && !refleshAccessToken)
				{
					// A still-valid token skips authentication and only refreshes the account. The
					// caller receives a null agreement status and whatever error GetAccount
					// reports.
					this.GetAccount((user, e) =>
					{
						callback(null, e);
					});

					// This path never set the flag, so clearing it here only makes sure a
					// valid-token log-in never leaves it set.
					logInProcessIsRunning = false;
					return;
				}

				// ログイン用サーバーに送信するデータを保持するオブジェクト。
				WebClientRequest request = new WebClientRequest();
				// ヘッダー情報を設定。
				request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
				// Unlike SignUp, the application ID here always comes from the configuration.
				request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
				// On platforms other than iPhone and Android this request carries no SDK-version
				// header at all.
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
				}
				else if (Application.platform == RuntimePlatform.Android)
				{
					request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
				}
				// Device model, device ID and platform are sent only with authentication, not with
				// the other requests in this class.
				request.Headers.Add(FAS.HeaderDeviceModel, UnityEngine.SystemInfo.deviceModel);

				// Mac editor and player send the Unity device identifier with the literal "ed"
				// appended and declare the platform as iOS.
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
				{
					request.Headers.Add(FAS.HeaderDeviceId, SystemInfo.deviceUniqueIdentifier + "ed");
					request.Headers.Add(FAS.HeaderDevicePlatform, "iOS");
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					String udid = string.Empty;

					request.Headers.Add(FAS.HeaderDeviceId, udid);
					request.Headers.Add(FAS.HeaderDevicePlatform, "iOS");
				}
				else if (Application.platform == RuntimePlatform.Android)
				{
					// Android sends the Unity device identifier unchanged with platform "Android".
					request.Headers.Add(FAS.HeaderDeviceId, SystemInfo.deviceUniqueIdentifier);
					request.Headers.Add(FAS.HeaderDevicePlatform, "Android");
				}

				// サーバーに送信するフィールド情報を設定。
				request.Fields.Add("user_id", client.User.Id);
				request.Fields.Add("user_token", client.User.Token);
				// Lifetime is only sent when positive, so passing 0 or a negative value omits the
				// field; the default overloads send 86400 (24 × 60 × 60).
				if (lifeTime > 0)
				{
					request.Fields.Add("lifetime", lifeTime.ToString());
				}
				// Locale and operating-system string accompany every authentication request.
				request.Fields.Add("locale", FAS.Instance.locale);
				request.Fields.Add("system_version", SystemInfo.operatingSystem);

				// Authentication is a POST to /account/authenticate.
				request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/account/authenticate";
				request.Method = WebClientRequest.HttpMethod.POST;

				Error error = null;

				// ログインで行うトークン発行が複数行われないように、ログインの処理が行われている
				// 最中かどうかを表すフラグを設定している
				logInProcessIsRunning = true;
				// The flag was set just before this call and covers only the network round trip,
				// not the GetAccount call that follows success.
				WebClientRunner.Post(request, (WebClientResponse response) =>
				{
					// Cleared before any branch runs, so waiting coroutines resume on the next
					// frame whatever the outcome.
					logInProcessIsRunning = false;
					if (response.Status == WebExceptionStatus.Success)
					{
						// The new token is parsed, installed on the client and saved before the
						// account is fetched, so GetAccount's validity check sees it.
						client.AccessToken = AccessToken.ParseJson(response.Text, out error);
						client.AccessToken.Save();
						this.GetAccount((_user, _error) =>
						{
							// The agreement status comes from the freshly issued token, while the
							// error reported is GetAccount's, not the authentication parse error.
							callback(client.AccessToken.UserAgreementState, _error);
						});
					}
					else
					{
						error = new Error(response);
						// Error code 204 is handled as a banned user: an event is raised with the
						// error detail, the SDK logs out and the caller gets the error.
						if (error.Code == 204)
						{
							// ユーザーがBANされた
							UnityEngine.Debug.LogError(response.Text);
							FASEvent.GenerateUserBannedEvent(error.Detail);
							FASUser.LogOut();
							callback(null, error);
						}
						else if (FAS.Instance.environmentChanged)
						{
							// ユーザーを強制的に再作成する。
							UnityEngine.Debug.Log("### Environment changed. Resign up");
							// When the environment has changed, the failed credentials are
							// replaced by a brand-new account created through FASUser.SignUp.
							FASUser.SignUp((_user, _error) =>
								{
									if (_error != null)
									{
										UnityEngine.Debug.LogError(response.Text);
										FASUser.LogOut();
										// If the re-sign-up fails, the caller receives the
										// original authentication error, not the sign-up error.
										callback(null, error);
									}
									else
									{
										FASUser.LogOut();
										// After a successful re-sign-up, the local session is
										// cleared and log-in restarts with the new id and token
										// through the default-lifetime overload.
										this.LogIn(_user.Id, _user.Token, callback);
									}
								});
						}
						else
						{
							// Every other failure logs the response body, logs out and returns the
							// error with a null status.
							UnityEngine.Debug.LogError(response.Text);
							FASUser.LogOut();
							callback(null, error);
						}
					}
				});
			});
		}

		/// <summary>
		/// 再度サーバーに問い合わせてアカウントの認証状態を更新する
		/// </summary>
		/// <param name="callback"></param>
		public void ReLogIn(System.Action<Error> callback)
		{
			// LogOut replaces client.User with an empty User rather than null, so this guard
			// catches only a client that never had a user.
			if (client.User == null)
			{
				callback(new Error(Error.ErrorCode.NotLogIn));
				return;
			}

			// Runs the default log-in with the credentials already held on client.User. Every
			// login-check-and-retry in this class goes through this call.
			LogIn(
				client.User.Id,
				client.User.Token,
				(UserAgreementStatus userAgreementState, Error error) =>
				{
					// A non-null status, set only after a fresh authentication, is passed to
					// FASEvent.ValidateUserAgreement before the caller hears back. Only the error
					// is forwarded.
					if (userAgreementState != null)
					{
						FASEvent.ValidateUserAgreement(userAgreementState);
					}

					callback(error);
				});
		}

		/// <summary>
		/// SDKで扱っているアカウント情報、アクセストークンやキャッシュを初期化する。
		/// </summary>
		public void LogOut()
		{
			// A new empty User is installed rather than null so later reads of client.User.Id or
			// Token do not dereference null; the access token and text cache are cleared as well.
			this.client.User = new User();
			this.client.AccessToken.Clear();
			TextCache.Clear();
		}

		/// <summary>
		/// ログイン情報やキャッシュを初期化する。
		/// </summary>
		public static void ClearAccessTokenAndCache()
		{
			// Static counterpart of LogOut that needs no instance and leaves client.User alone. It
			// clears the text cache and deletes the two PlayerPrefs keys directly.
			TextCache.Clear();
			PlayerPrefs.DeleteKey ("AccessToken");
			PlayerPrefs.DeleteKey ("ExpiresAt");
		}

		/// <summary>
		/// ユーザーに紐付いているソーシャルネットワークサービスのアカウントリストを取得する。
		/// </summary>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。
		/// 処理に失敗した場合や、ソーシャルネットワークサービスのアカウントが1つも存在しなかった場合も、空のリスト、エラー情報を返す。
		/// </param>
		public void LoadSnsAccounts(System.Action<IList<SnsAccount>, Error> callback)
		{
			//ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				// The first of the login-check-and-retry blocks: on success the same call is
				// repeated from the top, on failure the caller gets an empty list and NotLogIn.
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						LoadSnsAccounts(callback);
					}
					else
					{
						// Failure still yields an empty list rather than null, matching the
						// documented contract.
						callback(new List<SnsAccount>(), new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// WWWRequest takes a plain dictionary, so headers are gathered here instead of on a
			// WebClientRequest.
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			WWWRequest request = new WWWRequest(
				url: FAS.SchemeHttps + "://" + FAS.Host + "/account/sns_accounts",
				headers: headers,
				method: Method.GET
				);

			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
			{
				// Both 200 and 201 count as success for the WWW-based calls in this class
				// (GetOfficialUser accepts only 200).
				if (response.Status != 200 && response.Status != 201)
				{
					error = new Error(response.Status, response.Text);
					// An HTTP error returns an empty list and an Error built from status and body.
					callback(new List<SnsAccount>(), error);
				}
				else
				{
					// The parsed list is also stored on client.User, so the account object keeps
					// the last loaded SNS accounts.
					client.User.SnsAccounts = SnsAccount.ParseJsonSnsAccountList(response.Text, out error);
					callback(client.User.SnsAccounts, error);
				}
			});
		}

		/// <summary>
		/// ソーシャルネットワークサービスのアカウントをユーザーに紐付ける。
		/// </summary>
		/// <param name="uid">ソーシャルネットワークサービスが提供するアカウントのユーザーID。FacebookやTwitterから受け取ったアカウント情報から項目を参照して渡すこと。</param>
		/// <param name="provider">SNSの種類を入力する。[SnsAccount.ProviderFacebook],[SnsAccount.ProviderTwitter]。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void SetSnsAccount(string uid, string provider, System.Action<SnsAccount, Error> callback)
		{
			// Both values are required; null or empty returns InvalidParameters without any
			// request.
			if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(provider))
			{
                callback(null, new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			// Unlike user names, uid is limited by string.Length (UTF-16 code units), not by text
			// elements.
			if (uid.Length > SnsAccount.UidMaxLength)
			{
				callback(null, new Error(14, "uid : " + Error.ErrorCode.TextTooLong));
				return;
			}

			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						SetSnsAccount(uid, provider, callback);
					}
					else
					{
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			// The form body carries the same uid and provider pairs that are listed for signing
			// below.
			WWWForm form = new WWWForm();
			form.AddField("uid", uid);
			form.AddField("provider", provider);

			string url = FAS.SchemeHttps + "://" + FAS.Host + "/account/sns_accounts";
			// These "key=value" strings are what GenerateSignature signs along with the method and
			// URL, so they must match the body sent.
			List<string> parameters = new List<string>();
			parameters.Add("uid=" + uid);
			parameters.Add("provider=" + provider);
			// Signing is asynchronous; the request is only built and sent inside this callback,
			// and a signing error ends the call there.
			FAS.Instance.Client.SecurityService.GenerateSignature("POST", url, parameters, delegate(string securityToken, string signature, Error error) {
				if (error != null)
                {
					callback(null, error);
					return;
				}

				// The signature header takes the form
				// security_token="<token>",signature="<signature>" and is added to the shared
				// headers dictionary.
				headers.Add(FAS.HeaderSignature, "security_token=\"" + securityToken + "\",signature=\"" + signature + "\"");

				WWWRequest request = new WWWRequest(
					url: url,
					headers: headers,
					method: Method.POST,
					param: form.data
				);

				SnsAccount snsAccount = null;
				// A success status is parsed into the linked SnsAccount; any parse error is
				// returned alongside it.
				FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
					{
						if (response.Status != 200 && response.Status != 201)
						{
							error = new Error(response.Status, response.Text);
							callback(null, error);
						}
						else
						{
							snsAccount = SnsAccount.ParseJson(response.Text, out error);
							callback(snsAccount, error);
						}
					});
			});
		}
		
		/// <summary>
		/// ユーザーのソーシャルネットワークサービスのアカウントを削除する。
		/// </summary>
		/// <param name="id">ユーザーのソーシャルネットワークサービスアカウント情報を一意に識別するための番号。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void DeleteSnsAccount(string id, System.Action<Error> callback)
		{
			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						DeleteSnsAccount(id, callback);
					}
					else
					{
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			
			WWWForm form = new WWWForm();
			// Sent as a POST whose form carries _method=delete instead of a real HTTP DELETE.
			form.AddField("_method", "delete");
			
			// The id is appended to the path as given, without escaping.
			WWWRequest request = new WWWRequest(
				url: FAS.SchemeHttps + "://" + FAS.Host + "/account/sns_accounts/" + id,
				headers: headers,
				method: Method.POST,
				param: form.data
			);
			
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
			{
				if (response.Status != 200 && response.Status != 201)
				{
					error = new Error(response.Status, response.Text);
				}
				// The callback runs on every outcome, with a null error on 200 or 201.
				callback(error);
			});
		}

		/// <summary>
		/// ログイン中のアカウント情報をサーバから取得する。
		/// </summary>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void GetAccount(System.Action<User, Error> callback)
		{
			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						GetAccount(callback);
					}
					else
					{
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			// GetAccount is used both by LogIn and directly, so it always rechecks the token at
			// the top.
			WebClientRequest request = new WebClientRequest();
			// ヘッダー情報を設定。
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			
			// GET /account/user returns the account of whoever owns the session token.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/account/user";

			User user = null;

			Error error = null;
			WebClientRunner.Get(request, (WebClientResponse response) =>
			{
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
				}
				else
				{
					user = User.ParseJson(response.Text, out error);
					// The current token is carried onto the newly parsed User before client.User
					// is replaced, so the stored credential survives the swap.
					string token = this.client.User.Token;
					this.client.User = user;
					this.client.User.Token = token;
					// The raw response text is cached under the key that GetAccountFromCache
					// reads.
					TextCache.SetString("LatestAccountInformation", response.Text);
				}
				// Called on both paths; user stays null on transport failure.
				callback(user, error);
			});
		}
		
		/// <summary>
		/// キャッシュからアカウント情報取得を行う
		/// </summary>
		/// <param name="callback"></param>
		public void GetAccountFromCache(System.Action<User, Error> callback)
		{
			// Works offline: no token check and no request, only the text cached by the last
			// successful GetAccount.
			TextCache.GetString("LatestAccountInformation", (responseText) => {
				if (string.IsNullOrEmpty(responseText))
				{
					// A missing or empty cache entry is reported as error code -1.
					callback(null, new Error(-1, "Saved account is not found."));
				}
				else
				{
					Error error = null;
					User user = User.ParseJson(responseText, out error);
					// As in GetAccount, the held token is copied onto the user parsed from the
					// cache.
					string token = this.client.User.Token;
					this.client.User = user;
					this.client.User.Token = token;
					callback(user, error);
				}
			});
		}

		/// <summary>
		/// ユーザー名や自己紹介を更新する。
		/// </summary>
		/// <param name="name">どの名前で呼ばれたいか。</param>
		/// <param name="description">自己紹介。</param>
		private void PatchAccount(string name, string description, System.Action<User, Error> callback)
		{
			// This private overload skips the login check; the public PatchAccount does it before
			// calling here.
			WebClientRequest request = new WebClientRequest();

			// ヘッダー情報を設定。
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			// The update is a POST whose fields carry _method=patch.
			request.Fields.Add("_method", "patch");
			// Empty values are left out, so only the fields given are changed on the server.
			if(!string.IsNullOrEmpty(name))request.Fields.Add("name", name);
			if(!string.IsNullOrEmpty(description))request.Fields.Add("description", description);
			request.Fields.Add("name_uniqueness", "true");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/account/user";

			User user = null;

			Error error = null;
			WebClientRunner.Post(request, (WebClientResponse response) =>
			                     {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
				}
				else
				{
					// On success client.User becomes the parsed user, and the same user is
					// returned to the caller.
					user = User.ParseJson(response.Text, out error);
					client.User = user;
				}
				callback(user, error);
			});
		}

		/// <summary>
		/// プロフィール画像を更新する。
		/// </summary>
		/// <param name="profileImage">プロフィール画像。</param>
		private void PatchAccount(Texture2D profileImage, System.Action<User, Error> callback)
		{
            // The image upload goes through the WWW runner because it needs a multipart form body.
            Dictionary<string, string> headers = new Dictionary<string, string>();
			// ヘッダー情報を設定。
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("_method", "patch");
            wwwForm.AddField("name_uniqueness", "true");
            // The texture is encoded to PNG and sent as the file "profile.png"; a null image
            // leaves only the _method and name_uniqueness fields.
            if (profileImage != null)  wwwForm.AddBinaryData("profile_image", profileImage.EncodeToPNG(), "profile.png");

			// UnityEngine.WWWFormのヘッダーを詰める。
			foreach (KeyValuePair<string,string> kvp in wwwForm.headers) {
				// WWWForm.headers includes the form's Content-Type (with the multipart boundary
				// when binary data is present), which must reach the server for the body to be
				// read.
				headers.Add(kvp.Key.ToString(), kvp.Value.ToString());
			}
				
			WWWRequest request = new WWWRequest(
				url:FAS.SchemeHttps + "://" + FAS.Host + "/account/user",
				headers: headers,
				method: Method.POST,
				param: wwwForm.data
			);

			User user = null;
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
			{
				if (response.Status != 200 && response.Status != 201)
				{
					if (response.Status == 401)
					{
						// A 401 from this endpoint is reported as error 402 with the
						// NameHasAlreadyBeenTaken text.
						error = new Error(402, Error.ErrorCode.NameHasAlreadyBeenTaken.ToString());
					}
					else
					{
						error = new Error(response.Status, response.Text);
					}
				}
				else
				{
					// On success the held token is carried onto the parsed user before it replaces
					// client.User.
					user = User.ParseJson(response.Text, out error);
					string token = this.client.User.Token;
					this.client.User = user;
					this.client.User.Token = token;
				}
				callback(user, error);
			});
		}

		/// <summary>
        /// ユーザーの情報を更新する。
		/// ユーザー名、プロフィール画像、自己紹介のいずれか最低1項目に対して、AppSteroidに登録されている情報を変更することが可能。
        /// </summary>
        /// <param name="name">ユーザー名。</param>
		/// <param name="description">自己紹介。</param>
        /// <param name="profileImage">プロフィール画像(小)。</param>
        /// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void PatchAccount(
            string name,
            string description,
            Texture2D profileImage,
			System.Action<User, Error> callback)
		{
			// 引数全てがnullの場合なにもせずエラーを返す。
			if(string.IsNullOrEmpty(name) &&
			   string.IsNullOrEmpty(description) &&
			   profileImage == null)
			{
				// At least one of name, description or image must be given.
				callback(null, new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			// Same text-element length rules as SignUp, checked before any network activity.
			if(!string.IsNullOrEmpty(name) && new StringInfo(name).LengthInTextElements > User.NameMaxLength)
			{
				callback(null, new Error(14, "user name : " + Error.ErrorCode.TextTooLong));
				return;
			}

			if(!string.IsNullOrEmpty(description) && new StringInfo(description).LengthInTextElements > User.DescriptionMaxLength)
			{
				callback(null, new Error(14, "user description : " + Error.ErrorCode.TextTooLong));
				return;
			}

			// ログインチェック＆リトライ。再度PatchAccountが行われる
			if (client.AccessToken.IsValid() == false)
			{
				// After a successful re-login the whole public method runs again, including
				// validation.
				client.UserServece.ReLogIn((loginError) =>
					{
						if (loginError == null)
						{
							PatchAccount(name, description, profileImage, callback);
						}
						else
						{
							callback(null, new Error(Error.ErrorCode.NotLogIn));
						}
					});
				return;
			}

			// パッチを行う。
			if(!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(description))
			{
				// Text fields are updated first. The image upload starts only after that succeeds,
				// so a text failure leaves the image unchanged.
				this.PatchAccount(name, description, (_user, _error) =>
                {
	                if(_error != null)
					{
						callback(null, _error);
						return;
					}
					if(profileImage != null)
					{
						// When an image follows, the caller receives the upload's result, which is
						// the last state of the account.
						PatchAccount(profileImage, callback);
					}
					else
					{
                        callback(_user, _error);
					}
                });
			}
            else if(profileImage != null)
			{
				// With only an image, the text update is skipped entirely.
				PatchAccount(profileImage, callback);
			}
			else
			{
                callback(null, new Error(Error.ErrorCode.Unknown));
            }
		}

		/// <summary>
		/// アカウントの呼び出し回数情報を送信する。
		/// </summary>
		/// <param name="launchCount">呼び出し回数。</param>
		/// <param name="launchTime">最終呼び出し時間。</param>
		public void SendStats(uint launchCount, uint launchTime, System.Action<User, Error> callback)
		{
			// ログインチェック＆リトライ。再度SendStatsが行われる
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						SendStats(launchCount, launchTime, callback);
					}
					else
					{
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

            WebClientRequest request = new WebClientRequest();
			
			// ヘッダー情報を設定。
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			// Launch statistics go to the same account endpoint as a patch, with unsigned values
			// written as decimal strings.
			request.Fields.Add("_method", "patch");
			request.Fields.Add("launch_count", launchCount.ToString());
			request.Fields.Add("launch_time", launchTime.ToString());
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/account/user";
			request.Method = WebClientRequest.HttpMethod.POST;

			Error error = null;
			WebClientRunner.Post(request, (WebClientResponse response) => {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback(null, error);
				}
				else
				{
					User user = User.ParseJson(response.Text, out error);
					// Keeps the held token across the replacement of client.User, as in
					// GetAccount.
					string token = this.client.User.Token;
					this.client.User = user;
					this.client.User.Token = token;
					callback(user, error);
				}
			});
		}
		
		/// <summary>
		/// ユーザーIDから、別のユーザの情報を取得する。
		/// </summary>
		/// <param name="id">ユーザーID。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void GetUser(
			string id,
			System.Action<User, Error> callback)
		{
			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						GetUser(id, callback);
					}
					else
					{
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			// Looks up another user by appending the id to /users/ unescaped; client.User is not
			// touched.
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/users/" + id, headers, Method.GET);

			User user = null;
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
			                                 {
				if (response.Status != 200 && response.Status != 201)
				{
					error = new Error(response.Status, response.Text);
				}
				else
				{
					user = User.ParseJson(response.Text, out error);
				}
				callback(user, error);
			});
		}
		
		/// <summary>
		/// 公式ユーザーの情報を取得する。
		/// </summary>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void GetOfficialUser(
			System.Action<User, Error> callback)
		{
			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						GetOfficialUser(callback);
					}
					else
					{
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			// The official user is fetched from /users/csr.
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/users/csr", headers, Method.GET);

			User user = null;
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
			{
				// Only 200 counts as success here.
				if (response.Status != 200)
				{
					error = new Error(response.Status, response.Text);
				}
				else
				{
					user = User.ParseJson(response.Text, out error);
				}
				callback(user, error);
			});
		}

		/// <summary>
		/// ソーシャルネットワークサービスのアカウントを基に、ユーザーを検索する。
		/// </summary>
		/// <param name="uid">ソーシャルネットワークサービスが提供するアカウントのユーザーID。FacebookやTwitterから受け取ったアカウント情報から項目を参照して渡すこと。</param>
		/// <param name="provider">SNSの種類を入力する。[SnsAccount.ProviderFacebook],[SnsAccount.ProviderTwitter]。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void GetUserList(string uid, string provider, System.Action<IList<User>, Error> callback)
		{
			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						GetUserList(uid, provider, callback);
					}
					else
					{
						callback(new List<User>(), new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}

			// provider and uid go into the query string unescaped, and the page metadata from the
			// response is dropped.
			WWWRequest request = new WWWRequest(
				url: FAS.SchemeHttps + "://" + FAS.Host + "/users?sns[provider]=" + provider + "&sns[uid]=" + uid,
				headers: headers,
				method: Method.GET
				);

			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
			{
				if (response.Status != 200 && response.Status != 201)
				{
					error = new Error(response.Status, response.Text);
					// Errors return an empty list instead of null.
					callback(new List<User>(), error);
				}
				else
				{
					IList<User> users;
					ListMeta meta;
					User.ParseJsonUserList(response.Text, out users, out meta, out error);
					callback(users, error);
				}
			});
		}
		
		/// <summary>
		/// ソーシャルネットワークサービスのアカウントを基に、ユーザーを検索する。
		/// </summary>
		/// <param name="uid">ソーシャルネットワークサービスが提供するアカウントのユーザーID。FacebookやTwitterから受け取ったアカウント情報から項目を参照して渡すこと。</param>
		/// <param name="provider">SNSの種類を入力する。[SnsAccount.ProviderFacebook],[SnsAccount.ProviderTwitter]。</param>
		/// <param name="page">ページ番号。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void GetUserList(string uid, string provider, string query, uint? page, System.Action<IList<User>, ListMeta, Error> callback)
		{
			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				                           {
					if (loginError == null)
					{
						GetUserList(uid, provider, query, page, callback);
					}
					else
					{
						callback(new List<User>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			
			// Each entry is a ready "key=value" fragment; the fragments are joined with "&" below.
			List<string> parameters = new List<string>();

			/// uidまたはproviderのどちらかがNULLだった場合は処理スキップ。
			if (!string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(provider)) {
				// SNS filtering needs both values; one entry holds both pairs, provider first.
				parameters.Add("sns[provider]=" + provider + "&sns[uid]=" + uid);
			}
			
			if (!string.IsNullOrEmpty(query))
			{
				// Only the free-text query is URL-escaped.
				string encodedQuery = UnityEngine.WWW.EscapeURL(query);
				parameters.Add("query=" + encodedQuery);
			}
			
			if (page != null)
			{
				// A page of 2 adds "page=2"; a null page adds nothing.
				parameters.Add("page=" + page);
			}
			
			// With no uid/provider pair, query or page there is nothing to search by, so
			// InvalidParameters is returned without a request.
			if (parameters.Count == 0)
			{
				callback(new List<User>(), null, new Error(Error.ErrorCode.InvalidParameters));
				return;
			}
			
			string parameterString = string.Empty;
			// Joins with "&" between entries only; provider "x", uid "1" and page 2 give
			// "sns[provider]=x&sns[uid]=1&page=2".
			for (int i = 0; i < parameters.Count; i++)
			{
				parameterString += parameters[i];
				if (i != parameters.Count - 1)
				{
					parameterString += "&";
				}
			}
			
			WWWRequest request = new WWWRequest(
										url: FAS.SchemeHttps + "://" + FAS.Host + "/users?" + parameterString,
										headers: headers,
										method: Method.GET
				);
			
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) =>
			{
				if (response.Status != 200 && response.Status != 201)
				{
					error = new Error(response.Status, response.Text);
					callback(new List<User>(), null, error);
				}
				else
				{
					IList<User> users;
					ListMeta meta;
					User.ParseJsonUserList(response.Text, out users, out meta, out error);
					callback(users, meta, error);
				}
			});
		}
		
		/// <summary>
		/// ユーザー名を基に、選択されているアプリケーションで利用しているユーザーを前方一致で検索する。
		/// </summary>
		/// <param name="name">ユーザー名。</param>
		/// <param name="callback">処理完了時に結果が返されるコールバック関数。</param>
		public void GetUserList(string name, uint? page, System.Action<IList<User>, ListMeta, Error> callback)
		{
			// ログインチェック＆リトライ。
			if (client.AccessToken.IsValid() == false)
			{
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						GetUserList(name, page, callback);
					}
					else
					{
						callback(new List<User>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			WebClientRequest request = new WebClientRequest();

			// ヘッダー情報を設定。
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			// Builds a JSON filter using the like operator with "%" appended to the name, a prefix
			// match; name "ab" gives value "ab%".
			string param = "{\"where\":[{\"column\":\"name\",\"operator\":\"like\",\"value\":\"" + name + "%\"}]}";
			// The whole JSON text is URL-escaped so it can travel as the query parameter.
			string query = UnityEngine.WWW.EscapeURL(param);
			// A null page means page 1, so the URL always carries page=…&query=….
			uint pageNum = page == null ? 1 : (uint)page;
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/users?page=" + pageNum.ToString() + "&query=" + query;

			Error error = null;
			WebClientRunner.Get(request, (WebClientResponse response) =>
			                    {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback(new List<User>(), null, error);
				}
				else
				{
					IList<User> users;
					ListMeta meta;
					User.ParseJsonUserList(response.Text, out users, out meta, out error);
					callback(users, meta, error);
				}
			});
		}

		/// <summary>
		/// 対象のユーザをデータベースに追加する。
		/// </summary>
		/// <param name="user">対象のユーザ。</param>
		/// <returns>処理が成功すればtrue、失敗すればfalse。</returns>
		public bool SaveSignUpUser(User user)
		{
			// Editor and macOS player keep the list as JSON in PlayerPrefs: existing entries are
			// loaded, the new user is appended and the whole list is written back.
			if (Application.isEditor ||
			    Application.platform == RuntimePlatform.OSXPlayer)
			{
				List<User> users = this.LoadSignedUpUsers();
				// No duplicate check: saving the same user twice stores two entries.
				users.Add(user);

				Dictionary<string, List<Dictionary<string, string>>> data = new Dictionary<string, List<Dictionary<string, string>>>();
				List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
				foreach (User u in users)
				{
					Dictionary<string, string> userData = new Dictionary<string, string>();
					userData.Add("id", u.Id);
					userData.Add("token", u.Token);
					list.Add(userData);
				}
				data.Add("users", list);
				// The stored shape is {"users":[{"id":…,"token":…}, …]}, the same shape
				// LoadSignedUpUsers reads.
				string jsonText = Json.Serialize(data);
				PlayerPrefs.SetString("FASSignedUpUsers", jsonText);
				return true;
			}
            else if (Application.platform == RuntimePlatform.Android) {
                // Android stores the credentials in the Android persistence layer, keyed by the
                // configured app ID and environment.
                PersistentServiceAndroid.AddUserIdentifier (user.Id, user.Token, FASConfig.Instance.appId, FASConfig.Instance.environment);
                return true;
			}
            else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                // iPhone reports success without storing anything here.
                return true;
            }

			// Any other platform reports failure.
			return false;
		}

		/// <summary>
		/// 前回の記録を呼び出し、ユーザリストにして返却。ユーザリストがローカルデータベースに存在しない場合は、空のリストを返します。
		/// </summary>
		/// <returns>前回の記録から新しくしたユーザリスト。</returns>
		public List<User> LoadSignedUpUsers()
		{
			// The editor and the macOS player read PlayerPrefs first. Only when those hold no users
			// list do they fall back to the SQLite file, then copy its rows into PlayerPrefs.
			if (Application.isEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				List<User> users = new List<User>();
				// An empty default means a missing key is treated the same as no saved users.
				string jsonText = PlayerPrefs.GetString("FASSignedUpUsers", string.Empty);
				if (!string.IsNullOrEmpty(jsonText))
				{
					try
					{
						// JSON without a "users" key falls through to the SQLite file below.
						IDictionary data = (IDictionary)Json.Deserialize(jsonText);
						if (data.Contains("users"))
						{
							IList list = (IList)data["users"];
							foreach (IDictionary d in list)
							{
								User user = new User();
								user.Id = (string)d["id"];
								user.Token = (string)d["token"];
								users.Add(user);
							}
							return users;
						}
					}
					catch
					{
						// Any parse or cast error returns an empty list and does not fall back to
						// SQLite.
						users.Clear();
						return users;
					}
				}

				// SQLite fallback for lists not yet held in PlayerPrefs.
				SQLiteDatabase database = new SQLiteDatabase();					
				try
				{
					string databasePath = Path.Combine(UnityEngine.Application.persistentDataPath, userDatabaseFileName);
					database.Open(databasePath);
					SQLiteQuery query = new SQLiteQuery(database, "select * from users;");
					while(query.Step())
					{
						User user = new User();
						// Each stored value is decrypted and doubled single quotes are collapsed
						// back to one.
						string idValueString = Cipher.Decrypt(query.GetString("id")).Replace("''", "'");	
						user.Id = idValueString;
						string tokenValueString = Cipher.Decrypt(query.GetString("token")).Replace("''", "'");
						user.Token = tokenValueString;
						users.Add(user);
					}
					// Query and database are released before the list is written to PlayerPrefs.
					query.Release();
					database.Close();
					
					// これまではローカルDBに格納したデータを参照していたが、
					// 現在はPlayerPrefsに格納したデータを参照するように方式を変更した。
					Dictionary<string, List<Dictionary<string, string>>> data = new Dictionary<string, List<Dictionary<string, string>>>();
					List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
					foreach (User u in users)
					{
						Dictionary<string, string> userData = new Dictionary<string, string>();
						userData.Add("id", u.Id);
						userData.Add("token", u.Token);
						list.Add(userData);
					}
					data.Add("users", list);
					string jsonText2 = Json.Serialize(data);
					// Written even when the table had no rows, so the next call finds a "users"
					// key and never opens the database again.
					PlayerPrefs.SetString("FASSignedUpUsers", jsonText2);
					return users;
				}
				catch
				{
					// Any failure opening or reading the database closes it and returns an empty
					// list.
					if (database != null)
					{
						database.Close();
					}
					users.Clear();
					return users;
				}
			} 
			else if (Application.platform == RuntimePlatform.Android)
			{
				// A one-time conversion of the Android list runs before the first read.
				if (!PersistentServiceAndroid.IsConvertedV024()) {
					PersistentServiceAndroid.ConvertV024UserList();
				}
				List<Dictionary<string,string>> certifications;
				// Only credentials for the configured app ID and environment are returned.
				PersistentServiceAndroid.UserCertifications(out certifications, FASConfig.Instance.appId, FASConfig.Instance.environment);
					
				List<User> users = new List<User>();
				foreach (Dictionary<string,string> identity in certifications) {
					User user = new User();
					// Each entry must contain both keys; a missing key throws from the dictionary
					// indexer.
					user.Id = identity ["userIdentifier"];
					user.Token = identity ["userToken"];
					users.Add(user);
				}

				return users;
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{				
				// iPhone always returns an empty list here.
				List<User> users = new List<User>();

				return users;
			}
			else
			{			
				List<User> users = new List<User>();
				return users;
			}
		}

		/// <summary>
		/// 前回の記録を削除する。
		/// </summary>
		public static void DeleteSignUpUserList()
		{
			// The warning is logged on every call, whatever the platform.
			UnityEngine.Debug.LogWarning("DeleteSignUpUserList");

			// Only the editor removes anything: the PlayerPrefs list and the SQLite file; other
			// platforms, including the macOS player, keep their data.
			if (Application.isEditor)
			{
				PlayerPrefs.DeleteKey("FASSignedUpUsers");

				string databasePath = Path.Combine(UnityEngine.Application.persistentDataPath, userDatabaseFileName);
				// File.Delete does nothing when the file is already gone, so repeated calls do not
				// throw for that reason.
				File.Delete(databasePath);
			} 
		}
	}
}
