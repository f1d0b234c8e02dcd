using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid
{
	// -----------------------------------------------------------------------------
	/// <summary>FAS.User.</summary>
	/// <remarks>Unity版AppSteroidクライアント ユーザクラス.</remarks>
	public class FASUser
	{

		// -----------------------------------------------------------
		#region member methods

		/// <summary>
		/// ユーザー登録.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void SignUp (Action<User, Error> callback)
		{
			// The overloads fill in an empty name, an empty description and a null image, then all
			// go through the four-argument form.
			SignUp(string.Empty, callback);
		}

		/// <summary>
		/// ユーザー登録.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="callback">Callback.</param>
		public static void SignUp (string userName, Action<User, Error> callback)
		{
			SignUp(userName, string.Empty, null, callback);
		}

		/// <summary>
		/// ユーザー登録.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="description">Description.</param>
		/// <param name="callback">Callback.</param>
		public static void SignUp (string userName, string description, Action<User, Error> callback)
		{
			SignUp(userName, description, null, callback);
		}

		/// <summary>
		/// ユーザー登録.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="profileImage">Profile image.</param>
		/// <param name="callback">Callback.</param>
		public static void SignUp (string userName, Texture2D profileImage, Action<User, Error> callback)
		{
			SignUp(userName, string.Empty, profileImage, callback);
		}

		/// <summary>
		/// ユーザー登録.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="description">Description.</param>
		/// <param name="profileImage">Profile image.</param>
		/// <param name="callback">Callback.</param>
		public static void SignUp (string userName, string description, Texture2D profileImage, Action<User, Error> callback)
		{
			// Before initialisation the callback runs synchronously with a NotInitialized error
			// and no request is made.
			if (FAS.Initialized == false) {
				callback(null, new Error(1, Error.ErrorCode.NotInitialized.ToString()));
			} else {
				FAS.Instance.Client.UserServece.SignUp(FASConfig.Instance.appId, userName, description, profileImage, callback);
			}
		}

		/// <summary>
		/// Does nothing on platforms other than Android and iPhone. On those it deletes the stored
		/// certificate for every saved sign-up, through the Android persistence service in both
		/// cases.
		/// </summary>
		public static void DeleteAllSignedUpUsers ()
		{
			if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
				return;
			}
			List<User> users = LoadSignedUpUsers();
			foreach (User user in users) {
				PersistentServiceAndroid.DeleteUserCertificationWithUserIdentifier(user.Id, FASConfig.Instance.appId, FASConfig.Instance.environment);
			}
		}


		/// <summary>
		/// ログイン.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="userToken">User token.</param>
		/// <param name="callback">Callback.</param>
		public static void LogIn (string userId, string userToken, Action<Error> callback)
		{
			// The shorter overloads use UserService.DefaultTokenLifeTime as the lifetime, and
			// refresh is false unless it is passed in.
			LogIn(userId, userToken, UserService.DefaultTokenLifeTime, false, callback);
		}

		/// <summary>
		/// ログイン.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="userToken">User token.</param>
		/// <param name="refleshAccessToken">If set to <c>true</c> refleshAccessToken.</param>
		/// <param name="callback">Callback.</param>
		public static void LogIn (string userId, string userToken, bool refleshAccessToken, Action<Error> callback)
		{
			LogIn(userId, userToken, UserService.DefaultTokenLifeTime, refleshAccessToken, callback);
		}

		/// <summary>
		/// ログイン.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="userToken">User token.</param>
		/// <param name="lifeTime">Life time.</param>
		/// <param name="refleshAccessToken">If set to <c>true</c> refleshAccessToken.</param>
		/// <param name="callback">Callback.</param>
		public static void LogIn (string userId, string userToken, int lifeTime, bool refleshAccessToken, Action<Error> callback)
		{
			// Only the three-argument overload and this method check initialisation; the other
			// wrappers reach FAS.Instance.Client directly.
			if (FAS.Initialized == false) {
				callback(new Error(1, Error.ErrorCode.NotInitialized.ToString()));
			} else {
				FAS.Instance.Client.UserServece.LogIn(userId, userToken, lifeTime, refleshAccessToken,
					(userAgreementState, error) => {
						// The agreement state is checked before the caller's callback runs, so the
						// callback sees the updated agreement state. This happens even when an
						// error is returned.
						FASEvent.ValidateUserAgreement(userAgreementState);  // 必ずこのタイミングで呼ぶ必要がある
						callback(error);
					}
				);
			}
		}

		/// <summary>
		/// ログイン.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void LogIn (Action<Error> callback)
		{
			// The parameterless login is the same as RelogIn.
			RelogIn (callback);
		}

		/// <summary>
		/// Relogs the in.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void RelogIn(Action<Error> callback)
		{
			// Prefers the in-memory user when it has both an Id and a Token. Otherwise it uses the
			// most recently saved sign-up, the last entry in the list. With neither, it reports
			// NotSignUp without any network call.
			if (FAS.CurrentUser != null && !string.IsNullOrEmpty(FAS.CurrentUser.Id) && !string.IsNullOrEmpty(FAS.CurrentUser.Token)) {
				LogIn(FAS.CurrentUser.Id, FAS.CurrentUser.Token, false, callback);
			} else {
				List<User> users = LoadSignedUpUsers();
				if (users.Count > 0) {
					User signUpInfo = users[users.Count - 1];
					LogIn(signUpInfo.Id, signUpInfo.Token, false, callback);
				} else {
					callback(new Error(Error.ErrorCode.NotSignUp));
				}
			}
		}

		/// <summary>
		/// ログアウト.
		/// </summary>
		public static void LogOut ()
		{
			FAS.Instance.Client.UserServece.LogOut();
		}

		/// <summary>
		/// ログイン済か.
		/// </summary>
		/// <returns>ログイン済かどうか(true: yes, false: no).</returns>
		public static bool IsLoggedIn ()
		{
			// Each link of the chain is checked so that this can be called at any time, even
			// before initialisation, without throwing. It reports only whether the access token is
			// currently valid, not whether the server accepts it.
			if (FAS.Initialized == false)
				return false;
			if (FAS.Instance == null)
				return false;
			if (FAS.Instance.Client == null)
				return false;
			if (FAS.Instance.Client.AccessToken == null)
				return false;

			bool isValid = FAS.Instance.Client.AccessToken.IsValid();

			return isValid;
		}

		/// <summary>
		/// 連携SNS一覧を取得.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetSnsAccountList (Action<IList<SnsAccount>, Error> callback)
		{
			// Like the wrappers below, this forwards straight to the user service with no
			// initialisation check, so calling it before FAS is set up reaches FAS.Instance.Client
			// unguarded.
			FAS.Instance.Client.UserServece.LoadSnsAccounts(callback);
		}

		/// <summary>
		/// 連携SNSを登録.
		/// </summary>
		/// <param name="uid">Uid.</param>
		/// <param name="provider">Provider.</param>
		/// <param name="callback">Callback.</param>
		public static void SetSnsAccount (string uid, string provider, Action<SnsAccount, Error> callback)
		{
			FAS.Instance.Client.UserServece.SetSnsAccount(uid, provider, callback);
		}

		/// <summary>
		/// 連携SNSを削除.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void DeleteSnsAccount (string id, Action<Error> callback)
		{
			FAS.Instance.Client.UserServece.DeleteSnsAccount(id, callback);
		}

		/// <summary>
		/// ユーザ情報取得.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetAccount (Action<User, Error> callback)
		{
			FAS.Instance.Client.UserServece.GetAccount(callback);
		}

		/// <summary>
		/// ユーザ情報取得（キャッシュから）.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetAccountFromCache (Action<User, Error> callback)
		{
			FAS.Instance.Client.UserServece.GetAccountFromCache(callback);
		}

		/// <summary>
		/// ユーザ情報を更新.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="profileImage">Profile image.</param>
		/// <param name="callback">Callback.</param>
		public static void PatchAccount (string name, string description, Texture2D profileImage, Action<User, Error> callback)
		{
			FAS.Instance.Client.UserServece.PatchAccount(name, description, profileImage, callback);
		}

		/// <summary>
		/// ユーザ情報の統計情報を送信.
		/// </summary>
		/// <param name="launchCount">Launch count.</param>
		/// <param name="launchTime">Launch time.</param>
		/// <param name="callback">Callback.</param>
		public static void SendStats (uint launchCount, uint launchTime, Action<User, Error> callback)
		{
			FAS.Instance.Client.UserServece.SendStats(launchCount, launchTime, callback);
		}
		/// <summary>
		/// ユーザ情報を取得.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void GetUser (string id, Action<User, Error> callback)
		{
			FAS.Instance.Client.UserServece.GetUser(id, callback);
		}

		/// <summary>
		/// FAS運営アカウントを取得.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetOfficialUser (Action<User, Error> callback)
		{
			FAS.Instance.Client.UserServece.GetOfficialUser(callback);
		}

		/// <summary>
		/// ユーザ情報一覧を取得.
		/// </summary>
		/// <param name="uid">Uid.</param>
		/// <param name="provider">Provider.</param>
		/// <param name="callback">Callback.</param>
		public static void GetUserList (string uid, string provider, Action<IList<User>, Error> callback)
		{
			FAS.Instance.Client.UserServece.GetUserList(uid, provider, callback);
		}

		/// <summary>
		/// ユーザ情報一覧を取得.
		/// </summary>
		/// <param name="uid">Uid.</param>
		/// <param name="provider">Provider.</param>
		/// <param name="query">Query.</param>
		/// <param name="page">Page.</param>
		/// <param name="callback">Callback.</param>
		public static void GetUserList (string uid, string provider, string query, uint? page, 
			Action<IList<User>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.UserServece.GetUserList(uid, provider, query, page, callback);
		}

		/// <summary>
		/// ユーザ情報一覧を取得.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="page">Page.</param>
		/// <param name="callback">Callback.</param>
		public static void GetUserList (string name, uint? page, 
			Action<IList<User>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.UserServece.GetUserList(name, page, callback);
		}

		/// <summary>
		/// Saved users are what RelogIn and DeleteAllSignedUpUsers read back through
		/// LoadSignedUpUsers. RelogIn treats the last saved entry as the most recent one.
		/// </summary>
		public static void SaveSignUpUser (User user)
		{
			FAS.Instance.Client.UserServece.SaveSignUpUser (user);
		}

		public static List<User> LoadSignedUpUsers ()
		{
			return FAS.Instance.Client.UserServece.LoadSignedUpUsers ();
		}

		#endregion
	}
}
