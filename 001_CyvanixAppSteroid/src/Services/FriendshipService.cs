/*
 * Wraps the friendship endpoints in callback-style methods on a shared FASClient. Each request
 * method first checks the client's access token. If the token is not valid, the method calls
 * client.UserServece.ReLogIn and, on success, calls itself again with the same arguments; on
 * failure it reports a NotLogIn error. With a valid token it sends the accept type, session token,
 * application id and SDK version headers and runs the request asynchronously. It then parses the
 * body into a Friend list with ListMeta, into a FriendshipRequest, or checks only the status.
 * Overloads without a page use page 1, and overloads whose callback has no ListMeta drop it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;


namespace Cyvanix.AppSteroid.Services
{
	public class FriendshipService
	{
		/// <summary>
		/// Supplies the access token and UserServece for re-login to every method; it is set once
		/// in the constructor.
		/// </summary>
		protected FASClient client;
		
		public FriendshipService (FASClient client)
		{
			this.client = client;
		}

		/// <summary>
		/// Treated as the server's default page: list URLs leave out the page parameter for it, so
		/// page 1 and no page send the same request.
		/// </summary>
		static readonly uint DefaultPageNumber = 1;


		// 友だち一覧

		/// <summary>
		/// 自分の友だち一覧を取得します
		/// </summary>
		/// <param name="callback"></param>
		public void GetAccountFriendList(Action<IList<Friend>, ListMeta, Error> callback) {
			// Delegates with page 1; the four-argument overload does the login check and the
			// request.
			GetAccountFriendList(DefaultPageNumber, callback);
		}

		public void GetAccountFriendList(Action<IList<Friend>, Error> callback) {
			// Page 1 shorthand whose callback discards the ListMeta returned by the full overload.
			GetAccountFriendList(DefaultPageNumber, (friends, meta, error) => {
				callback(friends, error);
			});
		}

		public void GetAccountFriendList(uint page, Action<IList<Friend>, Error> callback) {
			GetAccountFriendList(page, (friends, meta, error) => {
				callback(friends, error);
			});
		}
		
		/// <summary>
		/// 自分の友達一覧を取得します
		/// </summary>
		/// <param name="page">ページ番号</param>
		/// <param name="callback"></param>
		public void GetAccountFriendList(uint page, Action<IList<Friend>, ListMeta, Error> callback) {
			// Assigned inside the response lambda through the out parameter of
			// Friend.ParseJsonFriendList. Like error and meta, it is captured separately for each
			// call.
			IList<Friend> friends;
			
			// When the token is not valid, this call waits for re-login and then restarts,
			// checking the token again. A failed re-login yields an empty list, null meta and
			// NotLogIn.
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						GetAccountFriendList(page, callback);
					}
					else {
						callback(new List<Friend>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				// Without this return the request would also be sent now with the token that
				// failed the check.
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			// Every request method here builds these same four headers. The SDK version value is
			// FAS.PlatformAndroid and FAS.Version joined by a slash.
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			// For example, page 1 requests /account/friends and page 3 requests
			// /account/friends?page=3. Any other value, 0 included, is appended as it is.
			string url = FAS.SchemeHttps + "://" + FAS.Host + "/account/friends" + (page == DefaultPageNumber ? string.Empty : "?page=" + page.ToString());
			WWWRequest request = new WWWRequest(url, header, Method.GET);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				// Only status 200 counts as success. Any other status builds an Error from the
				// status and body and passes an empty list with null meta.
				if (200 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(new List<Friend>(), null, error);
				}
				else {
					// A parse error is passed on together with whatever list and meta the parser
					// produced.
					Friend.ParseJsonFriendList(response.Text, out friends, out meta, out error);
					callback(friends, meta, error);
				}
			});
		}

		
		/// <summary>
		/// ユーザの友達一覧を取得します
		/// </summary>
		/// <param name="userId">ユーザID</param>
		/// <param name="callback"></param>
		public void GetUserFriendList(string userId, Action<IList<Friend>, Error> callback) {
			// Page 1 shorthand that drops ListMeta. Every GetUserFriendList overload ends in the
			// four-argument one.
			GetUserFriendList(userId, DefaultPageNumber, (friends, meta, error) => {
				callback(friends, error);
			});
		}

		/// <summary>
		/// ユーザの友だち一覧を取得します
		/// </summary>
		/// <param name="userId">ユーザID</param>
		/// <param name="page">ページ番号</param>
		/// <param name="callback"></param>
		public void GetUserFriendList(string userId, uint page, Action<IList<Friend>, Error> callback) {
			GetUserFriendList(userId, page, (friends, meta, error) => {
				callback(friends, error);
			});
		}

		/// <summary>
		/// ユーザの友だち一覧を取得します
		/// </summary>
		/// <param name="userId">ユーザID</param>
		/// <param name="callback"></param>
		public void GetUserFriendList(string userId, Action<IList<Friend>, ListMeta, Error> callback) {
			GetUserFriendList(userId, DefaultPageNumber, callback);
		}
		
		/// <summary>
		/// ユーザの友だち一覧を取得します
		/// </summary>
		/// <param name="userId">ユーザID</param>
		/// <param name="page">ページ番号</param>
		/// <param name="callback"></param>
		public void GetUserFriendList(string userId, uint page, Action<IList<Friend>, ListMeta, Error> callback) {
			IList<Friend> friends;
			
			// Same re-login-and-retry step as the account list; the retry keeps userId and page.
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						GetUserFriendList(userId, page, callback);
					}
					else {
						callback(new List<Friend>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			// Unlike the other methods, this one uses WebClientRequest and WebClientRunner.Get,
			// adding the same headers one by one.
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// For example, userId abc with page 2 gives /users/abc/friends?page=2, and with page 1
			// gives /users/abc/friends.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/users/" + userId + "/friends" + (page == DefaultPageNumber ? string.Empty : "?page=" + page.ToString());
			
			WebClientRunner.Get(request, (response) => {
				// Here a Status of 0 is treated as success. Anything else builds an Error from the
				// whole response and yields an empty list with null meta.
				if (0 != response.Status) {
					error = new Error(response);
					callback(new List<Friend>(), null, error);
				}
				else {
					Friend.ParseJsonFriendList(response.Text, out friends, out meta, out error);
					callback(friends, meta, error);
				}
			});
		}

		//友だち申請
		public void SendFriendshipRequest(string userId, Action<FriendshipRequest, Error> callback) {
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						SendFriendshipRequest(userId, callback);
					}
					else {
						// A failed re-login reports NotLogIn with a null request object.
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			FriendshipRequest friendshipRequest = null;
			Error error = null;
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			UnityEngine.WWWForm form = new UnityEngine.WWWForm();
			// The target user goes in the form body as user_id, and the URL names no user.
			form.AddField("user_id", userId);
			
			string url = FAS.SchemeHttps + "://" + FAS.Host + "/friendships";
			WWWRequest request = new WWWRequest(url, header, Method.POST, form.data);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				// Both 200 and 201 count as success. On failure friendshipRequest is still null
				// when passed to the callback.
				if (200 != response.Status && 201 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(friendshipRequest, error);
				}
				else {
					// A success body is parsed as a FriendshipRequest, and any parse error is
					// passed back beside the parser's result.
					friendshipRequest = FriendshipRequest.ParseJson(response.Text, out error);
					callback(friendshipRequest, error);
				}
			});
		}

		//解除
		public void UnFriend(string userId, Action<Error> callback) {
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						UnFriend(userId, callback);
					}
					else {
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Error error = null;
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			//Rails用のMethodOverwritingを利用
			UnityEngine.WWWForm form = new UnityEngine.WWWForm();
			// This is the only form field; the user to unfriend is named in the path.
			form.AddField("_method", "delete");
			
			string url = FAS.SchemeHttps + "://" + FAS.Host + "/friendships/" + userId;
			WWWRequest request = new WWWRequest(url, header, Method.POST, form.data);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				// 200 and 201 both succeed and the callback gets null; the response body is not
				// read.
				if (200 != response.Status && 201 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(error);
				}
				else {
					callback(null);
				}
			});
		}

		//承認
		public void AcceptFriendshipRequest(string userId, Action<FriendshipRequest, Error> callback) {
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						AcceptFriendshipRequest(userId, callback);
					}
					else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			FriendshipRequest friendshipRequest = null;
			Error error = null;
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			//Rails用のMethodOverwritingを利用
			UnityEngine.WWWForm form = new UnityEngine.WWWForm();
			// The override value is put, and the /accept suffix on the path selects the action.
			form.AddField("_method", "put");
			
			string url =  FAS.SchemeHttps + "://" + FAS.Host + "/friendships/" + userId + "/accept";
			WWWRequest request = new WWWRequest(url, header, Method.POST, form.data);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				// Only 200 counts as success here, while SendFriendshipRequest and UnFriend also
				// take 201.
				if (200 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(friendshipRequest, error);
				}
				else {
					friendshipRequest = FriendshipRequest.ParseJson(response.Text, out error);
					callback(friendshipRequest, error);
				}
			});
		}

		//非表示
		public void HideFriendshipRequest(string userId, Action<FriendshipRequest, Error> callback) {
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						HideFriendshipRequest(userId, callback);
					}
					else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			FriendshipRequest friendshipRequest = null;
			Error error = null;
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			//Rails用のMethodOverwritingを利用
			UnityEngine.WWWForm form = new UnityEngine.WWWForm();
			// Same put override as AcceptFriendshipRequest; only the /hide suffix differs.
			form.AddField("_method", "put");
			
			string url =  FAS.SchemeHttps + "://" + FAS.Host + "/friendships/" + userId + "/hide";
			WWWRequest request = new WWWRequest(url, header, Method.POST, form.data);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				// Only 200 succeeds, and a failing status passes a null request with the built
				// Error.
				if (200 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(friendshipRequest, error);
				}
				else {
					friendshipRequest = FriendshipRequest.ParseJson(response.Text, out error);
					callback(friendshipRequest, error);
				}
			});
		}

		//友だち申請をしたユーザ一覧
		public void GetFriendshipRequestingUsersList(string userId, uint page, Action<IList<Friend>, ListMeta, Error> callback) {
			IList<Friend> friends;
			
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						GetFriendshipRequestingUsersList(userId, page, callback);
					}
					else {
						callback(new List<Friend>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			// For example, page 2 gives /friendships/requesting_users?page=2, and page 1 gives the
			// bare path.
			string url =  FAS.SchemeHttps + "://" + FAS.Host + "/friendships/requesting_users" + (page == DefaultPageNumber ? string.Empty : "?page=" + page.ToString());
			WWWRequest request = new WWWRequest(url, header, Method.GET);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				if (200 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(new List<Friend>(), null, error);
				}
				else {
					Friend.ParseJsonFriendList(response.Text, out friends, out meta, out error);
					callback(friends, meta, error);
				}
			});
		}

		//友だち申請をされたユーザ一覧
		public void GetFriendshipRequestedUsersList(string userId, uint page, bool includeHidden, Action<IList<Friend>, ListMeta, Error> callback) {
			IList<Friend> friends;
			
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						// The retry keeps userId, page and includeHidden unchanged.
						GetFriendshipRequestedUsersList(userId, page, includeHidden, callback);
					}
					else {
						callback(new List<Friend>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			// include_hidden is always present, so the page is joined with an ampersand;
			// bool.ToString gives True or False, which is lowered here. For example, true with
			// page 2 gives requested_users?include_hidden=true&page=2.
			string url =  FAS.SchemeHttps + "://" + FAS.Host + "/friendships/requested_users?include_hidden=" + includeHidden.ToString().ToLower() + (page == DefaultPageNumber ? string.Empty : "&page=" + page.ToString());
			WWWRequest request = new WWWRequest(url, header, Method.GET);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				if (200 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(new List<Friend>(), null, error);
				}
				else {
					Friend.ParseJsonFriendList(response.Text, out friends, out meta, out error);
					callback(friends, meta, error);
				}
			});
		}
		
		//非表示にした友だち申請ユーザ一覧		
		public void GetHiddenFriendshipRequestedUsersList(uint page, Action<IList<Friend>, ListMeta, Error> callback) {
			IList<Friend> friends;
			
			if (false == client.AccessToken.IsValid()) {
				client.UserServece.ReLogIn((Error loginError) => {
					if (null == loginError) {
						GetHiddenFriendshipRequestedUsersList(page, callback);
					}
					else {
						callback(new List<Friend>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			Dictionary<string, string> header = new Dictionary<string, string>() {
				{ FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType },
				{ FAS.HeaderSessionToken, client.AccessToken.Token },
				{ FAS.HeaderApplicationId, FASConfig.Instance.appId },
				{ FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version }
			};
			
			// For example, page 1 requests /friendships/request_hidden_users, and page 4 appends
			// ?page=4.
			string url =  FAS.SchemeHttps + "://" + FAS.Host + "/friendships/request_hidden_users" + (page == DefaultPageNumber ? string.Empty : "?page=" + page.ToString());
			WWWRequest request = new WWWRequest(url, header, Method.GET);
			
			FAS.Instance.WWWRunner.DoRequest(request, (response) => {
				if (200 != response.Status) {
					error = new Error(response.Status, response.Text);
					callback(new List<Friend>(), null, error);
				}
				else {
					// Uses the same Friend list parser as the other list calls, so the callback
					// receives the same list, meta and error shape.
					Friend.ParseJsonFriendList(response.Text, out friends, out meta, out error);
					callback(friends, meta, error);
				}
			});
		}
	}
}
