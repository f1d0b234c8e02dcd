using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Services
{
	public partial class GroupService
	{
		/// <summary>
		/// Send a group message by HTTP POST with 'POST /message/texts' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="text">Text.</param>
		/// <param name="callback">Callback.</param>
		public void SendGroupMessage(string groupId, string text, Action<GroupMessage, Error> callback)
		{
			// Input is checked before the token check, so an empty or over-long text fails at once
			// without ever starting a re-login.
			if (!string.IsNullOrEmpty(text)) {
				// A text of exactly GroupMessage.TextMaxLength characters is still accepted; only
				// longer ones are rejected.
				if (text.Length > GroupMessage.TextMaxLength) {
					callback(null, new Error(Error.ErrorCode.TextTooLong));
					return;
				}
			} else {
				// Null and empty text are both rejected here, so the server never receives an
				// empty "text" field.
				callback(null, new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					// After a successful re-login the whole method runs again from the top,
					// including the input checks. If the token is still not valid, it goes round
					// the re-login path again.
					if (loginError == null) {
						SendGroupMessage(groupId, text, callback);
					} else {
						// The login error itself is dropped; callers only ever see NotLogIn here.
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				// Nothing further runs on this call; the callback is fired later from the re-login
				// path.
				return;
			}

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			// The session token is read only after the validity check, so a re-login always sends
			// the refreshed token.
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			form.AddField("text", text);

			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/message/texts", headers, Method.POST, form.data);
			// --- Create HTTPS request. ---

			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
					response.Status != 201) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
					return;
				}

				// A response can pass the status check and still yield a null message plus a parse
				// error; callers must check the error either way.
				GroupMessage message = GroupMessage.ParseJson(request.Text, out error);
				callback(message, error);
			});
		}

		/// <summary>
		/// Send a group message by HTTP POST with 'POST /message/images' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="clipImage">Clip image.</param>
		/// <param name="callback">Callback.</param>
		public void SendGroupMessage(string groupId, Texture2D clipImage, Action<GroupMessage, Error> callback)
		{
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						// The retry passes the same Texture2D, so the image is encoded to PNG only
						// once the token is valid.
						SendGroupMessage(groupId, clipImage, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			// With a null image the form has no fields, and the request is still posted.
			if (clipImage != null) {
				// EncodeToPNG only works on textures that are readable from script, so this call
				// needs such a texture.
				form.AddBinaryData("image", clipImage.EncodeToPNG(), "clipImage.png");
			}

			// The multipart form supplies its own Content-Type with the boundary; it must travel
			// with form.data, or the server cannot split the body. Dictionary.Add throws if a form
			// header name matches one of the four headers already added.
			foreach (KeyValuePair<string, string> header in form.headers) {
				headers.Add(header.Key.ToString(), header.Value.ToString());
			}

			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/message/images", headers, Method.POST, form.data);
			// --- Create HTTPS request. ---

			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {

				// Check HTTP status code.
				if (response.Status != 200 &&
					response.Status != 201) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
					return;
				}

				GroupMessage message = GroupMessage.ParseJson(request.Text, out error);
				callback(message, error);
			});
		}

		/// <summary>
		/// Send a group message by HTTP POST with 'POST /message/videos' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="videoID">Video I.</param>
		/// <param name="callback">Callback.</param>
		public void SendGroupMessageVideo(string groupId, string videoID, Action<GroupMessage, Error> callback)
		{
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						SendGroupMessageVideo(groupId, videoID, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			// A null or empty video id is not checked here; whatever is given goes to the server
			// as "video_id".
			form.AddField("video_id", videoID);

			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/message/videos", headers, Method.POST, form.data);
			// --- Create HTTPS request. ---

			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {

				// Check HTTP status code.
				if (response.Status != 200 &&
					response.Status != 201) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
					return;
				}

				GroupMessage message = GroupMessage.ParseJson(request.Text, out error);
				callback(message, error);
			});
		}

		/// <summary>
		/// Send a group message by HTTP POST with 'POST /message/stickers' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="stickerID">Sticker id.</param>
		/// <param name="callback">Callback.</param>
		public void SendGroupMessageSticker(string groupId, string stickerID, Action<GroupMessage, Error> callback)
		{
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						SendGroupMessageSticker(groupId, stickerID, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// +++ Create WebClient request. +++
			WebClientRequest request = new WebClientRequest();

			// This path uses WebClientRequest rather than WWWRequest, so success is judged by
			// WebExceptionStatus and not by an HTTP status code.
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			request.Fields.Add("sticker_id", stickerID);

			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/message/stickers";
			// --- Create WebClient request. ---

			// Execute HTTP request.
			WebClientRunner.Post(request, (WebClientResponse response) => {
				
				// Check WebRequest complete status.
				if (response.Status != WebExceptionStatus.Success) {
					error = new Error(response);
					callback(null, error);
					return;
				}

				GroupMessage message = GroupMessage.ParseJson(response.Text, out error);
				callback(message, error);
			});
		}

		/// <summary>
		/// Gets the message list.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="page">Page.</param>
		/// <param name="callback">Callback.</param>
		public void GetGroupMessageList(string groupId, uint page, Action<IList<GroupMessage>, ListMeta, Error> callback)
		{
			// The list is declared outside the lambda so the parser can fill it through an out
			// parameter inside the response handler.
			IList<GroupMessage> messages;
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						GetGroupMessageList(groupId, page, callback);
					} else {
						// On a login failure the callback still gets an empty list rather than
						// null, so callers can iterate it without a null check.
						callback(new List<GroupMessage>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// +++ Create WebClient request. +++
			WebClientRequest request = new WebClientRequest();

			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			// The page is always put in the query string here, even for page 1.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/messages" + "?page=" + page.ToString();
			// --- Create WebClient request. ---

			// Execute HTTP request.
			WebClientRunner.Get(request, (WebClientResponse response) => {
				
				// Check WebRequest complete status.
				if (response.Status != WebExceptionStatus.Success) {
					// A failed request also yields an empty list and null meta.
					messages = new List<GroupMessage>();
					error = new Error(response);
					callback(messages, null, error);
					return;
				}

				ListMeta meta = null;
				GroupMessage.ParseJsonGroupMessageList(response.Text, out messages, out meta, out error);
				callback(messages, meta, error);

				// Only the first page is cached, one entry per group id, and it is written after
				// the callback returns. The raw JSON is stored, not the parsed list, so the cache
				// reader has to parse it again.
				if (page == DefaultPageNumber) {
					TextCache.SetString("GroupMessageList_" + groupId, response.Text);
				}
			});
		}

		/// <summary>
		/// Gets the group message list from cache.
		/// </summary>
		/// <returns>The message list from cache.</returns>
		/// <param name="groupId">Group id.</param>
		/// <param name="callback">Callback.</param>
		public void GetGroupMessageListFromCache(string groupId, Action<IList<GroupMessage>, ListMeta, Error> callback)
		{
			// The cache key must match the one written in GetGroupMessageList; otherwise this
			// always misses.
			TextCache.GetString("GroupMessageList_" + groupId, (string responseText) => {
				// A missing or empty cache entry is reported as error 1001 with an empty list, not
				// as a null list.
				if (string.IsNullOrEmpty(responseText)) {
					callback(new List<GroupMessage>(), null, new Error(1001, "Cached message list does not exist."));
					return;
				}

				ListMeta meta = null;
				IList<GroupMessage> messages;
				Error error = null;
				GroupMessage.ParseJsonGroupMessageList(responseText, out messages, out meta, out error);
				callback(messages, meta, error);
			});
		}

		/// <summary>
		/// Send a group message in Games by HTTP POST with 'POST /message/in_games' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="text">Text.</param>
		/// <param name="callback">Callback.</param>
		public void SendGroupMessageInGames(string groupId, string text, Action<GroupMessage, Error> callback)
		{
			// Same rules as the plain text send: null or empty gives InvalidParameters, and
			// anything over TextMaxLength gives TextTooLong. Both are checked before any login.
			if (!string.IsNullOrEmpty(text)) {
				if (text.Length > GroupMessage.TextMaxLength) {
					callback(null, new Error(Error.ErrorCode.TextTooLong));
					return;
				}
			} else {
				callback(null, new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						SendGroupMessageInGames(groupId, text, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			form.AddField("text", text);

			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/message/in_games", headers, Method.POST, form.data);
			// --- Create HTTPS request. ---

			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
					response.Status != 201) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
					return;
				}

				GroupMessage message = GroupMessage.ParseJson(request.Text, out error);
				callback(message, error);
			});
		}

		/// <summary>
		/// Gets the message group list.
		/// </summary>
		/// <param name="page">Page.</param>
		/// <param name="query">Query.</param>
		/// <param name="callback">Callback.</param>
		public void GetGroupMessageGroupList(uint page, string query, Action<IList<Group>, ListMeta, Error> callback)
		{
			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						GetGroupMessageGroupList(page, query, callback);
					} else {
						callback(new List<Group>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// +++ Create WebClient request. +++
			WebClientRequest request = new WebClientRequest();

			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			// The query is URL-escaped so spaces and '&' in a search term cannot break the query
			// string.
			string escapedQuery = WWW.EscapeURL(query);
			// The query parameter is added only when the query is non-empty, so an empty search
			// lists all groups. For example, page 2 with query "a b" gives "?page=2&query=a+b" or
			// "a%20b", depending on how EscapeURL encodes spaces.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/group/message/groups?page=" + page.ToString() + (!string.IsNullOrEmpty(query) ? "&query=" + escapedQuery : string.Empty);
			// --- Create WebClient request. ---

			// Execute HTTP request.
			WebClientRunner.Get(request, (WebClientResponse response) => {
				// Parsing is moved into a coroutine so the callback is raised from Unity's main
				// loop rather than from the WebClient completion context.
				FAS.Instance.Client.GetMono().StartCoroutine(ParseGroupListCoroutine(response, page, callback));
			});
		}

		/// <summary>
		/// Parses the group list on a worker thread and waits for it one frame at a time, so a
		/// large JSON body does not stall the frame while Unity objects in the callback stay on the
		/// main thread.
		/// </summary>
		IEnumerator ParseGroupListCoroutine(WebClientResponse response, uint page, Action<IList<Group>, ListMeta, Error> callback)
		{
			// This flag is written by the worker thread and polled by the coroutine; it is the
			// only signal that the parsed results are ready.
			bool parsing = true;

			IList<Group> groups = null;
			ListMeta meta = null;
			Error error = null;

			System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(() => {
				if (response.Status != WebExceptionStatus.Success) {
					groups = new List<Group>();
					error = new Error(response);
				} else {
					// The parse and the cache write both run on the worker thread, so
					// TextCache.SetString is called off the main thread here.
					Group.ParseJsonGroupList(response.Text, out groups, out meta, out error);

					if (page == DefaultPageNumber) {
						// Only page DefaultPageNumber is cached, under a single fixed key shared
						// by all queries. A searched first page overwrites the unfiltered one.
						TextCache.SetString("GetGroupMessageGroupListFromCache", response.Text);
					}
				}

				// This must be the last write on the thread. Clearing it earlier would let the
				// coroutine read groups, meta and error before they are set.
				parsing = false;
			}));

			thread.Start();

			// Yields once per frame until the worker finishes. If the thread throws before
			// clearing the flag, this loop never ends and the callback is never called.
			while (parsing) {
				yield return 1;
			}

			// The callback runs here, inside the coroutine, after the worker has finished.
			callback(groups, meta, error);
		}

		/// <summary>
		/// Gets the group message group list from cache.
		/// </summary>
		/// <returns>The message group list from cache.</returns>
		/// <param name="callback">Callback.</param>
		public void GetGroupMessageGroupListFromCache(Action<IList<Group>, ListMeta, Error> callback)
		{
			// The key is the fixed string used by ParseGroupListCoroutine, so it returns whichever
			// first page was fetched last, whatever query was used.
			TextCache.GetString("GetGroupMessageGroupListFromCache", (string responseText) => {
				if (string.IsNullOrEmpty(responseText)) {
					callback(new List<Group>(), null, new Error(1001, "Cached message list does not exist."));
					return;
				}

				ListMeta meta = null;
				IList<Group> groups;
				Error error = null;
				Group.ParseJsonGroupList(responseText, out groups, out meta, out error);
				callback(groups, meta, error);
			});
		}

		/// <summary>
		/// Delete all of group messages by HTTP POST with 'POST /groups/:group_id/messages/delete' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="callback">Callback.</param>
		public void DeleteMessges(string groupId, Action<Error> callback)
		{
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						DeleteMessges(groupId, callback);
					} else {
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			// The request goes out as POST, and the "_method" field asks the server to treat it as
			// DELETE.
			form.AddField("_method", "delete");
			
			WWWRequest request= new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/messages" , headers, Method.POST, form.data);
			// --- Create HTTPS request. ---
			
			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
				    response.Status != 204) {
					error = new Error(response.Status, response.Text);
					callback(error);
					return;
				}
				
				// On success the callback always receives a null error.
				callback(error);
			});
		}

		/// <summary>
		/// Marks as read a single message by HTTP POST with 'POST /message/:message_id/mark_as_read' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="groupMessageId">Group message id.</param>
		/// <param name="callback">Callback.</param>
		public void MarkAsReadGroupMessage(string groupId, string groupMessageId, Action<Error> callback)
		{
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						MarkAsReadGroupMessage(groupId, groupMessageId, callback);
					} else {
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// These ids are checked only after the token check, so empty ids may still trigger a
			// re-login before they are rejected.
			if (string.IsNullOrEmpty(groupId) || string.IsNullOrEmpty(groupMessageId)) {
				callback(new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			WWWForm form = new WWWForm();
			// "_method" set to "put" lets a POST stand in for PUT.
			form.AddField("_method", "put");
			
			WWWRequest request= new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/messages/" + groupMessageId + "/mark_as_read" , headers, Method.POST, form.data);
			// --- Create HTTPS request. ---
			
			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
					response.Status != 204) {
					error = new Error(response.Status, response.Text);
					callback(error);
					return;
				}
				
				callback(error);
			});
		}

		/// <summary>
		/// Hides a group by HTTP POST with 'POST /groups/hide' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="callback">Callback.</param>
		public void HideGroup(string groupId, Action<Group, Error> callback)
		{
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						HideGroup(groupId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// An empty group id is rejected here, so no request is built with "/groups//hide".
			if (string.IsNullOrEmpty(groupId)) {
				callback(null, new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			// +++ Create WebClient request. +++
			WebClientRequest request = new WebClientRequest();
			
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			// The PUT override is sent as a form field through WebClientRequest.Fields, so the
			// server sees a POST body carrying "_method".
			request.Fields.Add("_method", "put");
			
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/hide";
			// --- Create WebClient request. ---
			
			// Execute HTTP request.
			WebClientRunner.Post(request, (WebClientResponse response) => {
				
				// Check WebRequest complete status.
				if (response.Status != WebExceptionStatus.Success) {
					error = new Error(response);
					callback(null, error);
					return;
				}
				
				Group group = Group.ParseJson(response.Text, out error);
				callback(group, error);
			});
		}

		/// <summary>
		/// Shows a group by HTTP POST with 'POST /groups/show' endpoint.
		/// </summary>
		/// <param name="groupId">Group id.</param>
		/// <param name="callback">Callback.</param>
		public void ShowGroup(string groupId, Action<Group, Error> callback)
		{
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						ShowGroup(groupId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			if (string.IsNullOrEmpty(groupId)) {
				callback(null, new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			// +++ Create WebClient request. +++
			WebClientRequest request = new WebClientRequest();
			
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			request.Fields.Add("_method", "put");
			
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/show";
			// --- Create WebClient request. ---
			
			// Execute HTTP request.
			WebClientRunner.Post(request, (WebClientResponse response) => {
				
				// Check WebRequest complete status.
				if (response.Status != WebExceptionStatus.Success) {
					error = new Error(response);
					callback(null, error);
					return;
				}
				
				Group group = Group.ParseJson(response.Text, out error);
				callback(group, error);
			});
		}
	}
}
