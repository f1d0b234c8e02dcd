using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid.Services
{
	public partial class GroupService
	{
		/// <summary>
		/// All requests read the access token and re-login service from this client, so it must be
		/// set before any call.
		/// </summary>
		protected FASClient client;

		/// <summary>
		/// Initializes a new instance of the <see cref="Cyvanix.AppSteroid.Services.GroupService"/> class.
		/// </summary>
		public GroupService(FASClient client)
		{
			this.client = client;
		}

		/// <summary>
		/// Page 1 is the page that gets cached and, in GetGroupList, the page whose URL has no page
		/// parameter.
		/// </summary>
		public static readonly uint DefaultPageNumber = 1;

		/// <summary>
		/// Create a group by HTTP POST with 'POST /groups' endpoint.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void CreateGroup(Action<Group, Error> callback)
		{
			// Null name and null user ids mean neither field is sent, so the server receives an
			// empty form.
			CreateGroup(null, null, callback);
		}

		/// <summary>
		/// Create a group by HTTP POST with 'POST /groups' endpoint.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="callback">Callback.</param>
		public void CreateGroup(string name, Action<Group, Error> callback)
		{
			CreateGroup(name, null, callback);
		}

		/// <summary>
		/// Create a group by HTTP POST with 'POST /groups' endpoint.
		/// </summary>
		/// <param name="userIds">User identifiers.</param>
		/// <param name="callback">Callback.</param>
		public void CreateGroup(string[] userIds, Action<Group, Error> callback)
		{
			CreateGroup(null, userIds, callback);
		}

		/// <summary>
		/// Create a group by HTTP POST with 'POST /groups' endpoint.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="userIds">User identifiers.</param>
		/// <param name="callback">Callback.</param>
		public void CreateGroup(string name, string[] userIds, Action<Group, Error> callback)
		{
			// The name and member limits are checked before login, so over-limit input fails
			// without a network call. A name of exactly NameMaxLength characters passes.
			if (!string.IsNullOrEmpty(name) && name.Length > Group.NameMaxLength) {
				callback(null, new Error((int)Error.ErrorCode.TextTooLong, "Group name : " + Error.ErrorCode.TextTooLong));
				return;
			}

			// A member count equal to MemberMaxCount is allowed; an empty array passes and adds no
			// user fields.
			if (userIds != null && userIds.Length > Group.MemberMaxCount) {
				callback(null, new Error((int)Error.ErrorCode.TooManyGroupMember, "Group member : " + Error.ErrorCode.TooManyGroupMember));
				return;
			}

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						CreateGroup(name, userIds, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Group group = null;
			Error error = null;

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			// An empty name is left out of the form rather than sent as an empty value.
			if (!string.IsNullOrEmpty(name)) {
				form.AddField("name", name);
			}
			if (userIds != null) {
				foreach (string userId in userIds) {
					// Each id is sent under the same "user_id[]" key so the server reads them as
					// one array. Duplicate ids are sent as given.
					form.AddField("user_id[]", userId);
				}
			}

			// Copies the form's own Content-Type into the request headers; a form header with the
			// same name as an existing header would make Dictionary.Add throw.
			foreach (KeyValuePair<string, string> header in form.headers) {
				headers.Add(header.Key.ToString(), header.Value.ToString());
			}

			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups", headers, Method.POST, form.data);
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
				
				group = Group.ParseJson(response.Text, out error);
				callback(group, error);
			});
		}

		/// <summary>
		/// Gets the group list.
		/// </summary>
		/// <param name="page">Page.</param>
		/// <param name="callback">Callback.</param>
		public void GetGroupList(uint page, Action<IList<Group>, ListMeta, Error> callback)
		{
			IList<Group> groups;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						GetGroupList(page, callback);
					} else {
						callback(new List<Group>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Error error = null;

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			// Page 1 is requested as plain "/groups" and other pages as, for example,
			// "/groups?page=3".
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups" + (page == DefaultPageNumber ? string.Empty : "?page=" + page.ToString()), headers, Method.GET);
			// --- Create HTTPS request. ---
			
			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
				    response.Status != 201) {
					error = new Error(response.Status, response.Text);
					// A failed request gives an empty list and null meta, never a null list.
					callback(new List<Group>(), null, error);
					return;
				}

				ListMeta meta = null;
				Group.ParseJsonGroupList(response.Text, out groups, out meta, out error);
				callback(groups, meta, error);
			});
		}

		/// <summary>
		/// Gets the group.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="callback">Callback.</param>
		public void GetGroup(string groupId, Action<Group, Error> callback)
		{
			Group group = null;
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						GetGroup(groupId, callback);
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
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId, headers, Method.GET);
			// --- Create HTTPS request. ---
			
			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
				    response.Status != 201) {
					error = new Error(response.Status, response.Text);
					// The group is still null at this point, so a failure always yields a null
					// group.
					callback(group, error);
					return;
				}
				
				group = Group.ParseJson(request.Text, out error);
				callback(group, error);
			});
		}

		/// <summary>
		/// Edit a group by HTTP POST with 'POST /groups/:group_id' endpoint.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="name">Name.</param>
		/// <param name="callback">Callback.</param>
		public void EditGroup(string groupId, string name, Action<Group, Error> callback)
		{
			// Only a name longer than NameMaxLength is rejected. A null or empty name passes and
			// is still sent as the "name" field.
			if (!string.IsNullOrEmpty(name) && name.Length > Group.NameMaxLength) {
				callback(null, new Error((int)Error.ErrorCode.TextTooLong, "Group name : " + Error.ErrorCode.TextTooLong));
				return;
			}

			Group group = null;
			Error error = null;
			
			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						EditGroup(groupId, name, callback);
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
			form.AddField("name", name);
			// POST with "_method"=put updates the group; the same URL with "_method"=delete
			// removes it.
			form.AddField("_method", "put");
			
			foreach (KeyValuePair<string, string> header in form.headers) {
				headers.Add(header.Key.ToString(), header.Value.ToString());
			}
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId, headers, Method.POST, form.data);
			// --- Create HTTPS request. ---
			
			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
				    response.Status != 201) {
					error = new Error(response.Status, response.Text);
					callback(group, error);
					return;
				}
				
				group = Group.ParseJson(request.Text, out error);
				callback(group, error);
			});
		}

		/// <summary>
		/// Deletes a group by HTTP POST with 'POST /groups/:group_id' endpoint.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="callback">Callback.</param>
		public void DeleteGroup(string groupId, Action<Error> callback)
		{
			Error error = null;
			
			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						DeleteGroup(groupId, callback);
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
			// The URL is the same as EditGroup's; only the "_method" value decides that this is a
			// delete.
			form.AddField("_method", "delete");
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId, headers, Method.POST, form.data);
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
		/// Subscribe the specified by HTTP POST with 'POST /groups/:group_id/subscribe' endpoint.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="callback">Callback.</param>
		public void Subscribe(string groupId, Action<Group, Error> callback)
		{
			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						Subscribe(groupId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Group group = null;
			Error error = null;

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			// Subscribe and Unsubscribe differ only in the URL suffix; both send "_method"=put.
			form.AddField("_method", "put");
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/subscribe", headers, Method.POST, form.data);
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
				
				group = Group.ParseJson(response.Text, out error);
				callback(group, error);
			});
		}

		/// <summary>
		/// Unsubscribe the specified by HTTP POST with 'POST /groups/:group_id/unsubscribe' endpoint.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="callback">Callback.</param>
		public void Unsubscribe(string groupId, Action<Group, Error> callback)
		{
			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						Unsubscribe(groupId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Group group = null;
			Error error = null;

			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			form.AddField("_method", "put");
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/unsubscribe", headers, Method.POST, form.data);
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
				
				group = Group.ParseJson(response.Text, out error);
				callback(group, error);
			});
		}

		/// <summary>
		/// Gets the group member list.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="page">Page.</param>
		/// <param name="callback">Callback.</param>
		public void GetGroupMemberList(string groupId, uint page, Action<IList<Member>, ListMeta, Error> callback)
		{
			IList<Member> members;
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						GetGroupMemberList(groupId, page, callback);
					} else {
						callback(new List<Member>(), null, new Error(Error.ErrorCode.NotLogIn));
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
			
			// The page is always sent here, including page 1, and member lists are never cached.
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/members?page=" + page.ToString(), headers, Method.GET);
			// --- Create HTTPS request. ---
			
			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
				    response.Status != 201) {
					error = new Error(response.Status, response.Text);
					// On failure the callback gets an empty list with null meta.
					callback(new List<Member>(), null, error);
					return;
				}
				
				ListMeta meta = null;
				Member.ParseJsonMemberList(request.Text, out members, out meta, out error);
				callback(members, meta, error);
			});
		}

		/// <summary>
		/// Add new the specified member to the group by HTTP POST with 'POST /groups/:group_id/members' endpoint.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="userId">User identifier.</param>
		/// <param name="callback">Callback.</param>
		public void AddMember(string groupId, string userId, Action<Member, Error> callback)
		{
			Member member = null;
			Error error = null;

			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						AddMember(groupId, userId, callback);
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
			// A single user is added per call; the id is sent as it is, without checks.
			form.AddField("user_id", userId);
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/members", headers, Method.POST, form.data);
			// --- Create HTTPS request. ---
			
			// Execute HTTP request.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				
				// Check HTTP status code.
				if (response.Status != 200 &&
				    response.Status != 201) {
					error = new Error(response.Status, response.Text);
					callback(member, error);
					return;
				}
				
				member = Member.ParseJson(request.Text, out error);
				callback(member, error);
			});
		}

		/// <summary>
		/// Deletes the specified member of the group by HTTP POST with 'POST /groups/:group_id/members/:user_id' endpoint.
		/// </summary>
		/// <param name="groupId">Group identifier.</param>
		/// <param name="userId">User identifier.</param>
		/// <param name="callback">Callback.</param>
		public void DeleteMember(string groupId, string userId, Action<Error> callback)
		{
			Error error = null;
			
			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						DeleteMember(groupId, userId, callback);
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
			form.AddField("_method", "delete");
			
			// The user id is part of the path, so it names the member to remove. An empty id gives
			// a URL ending in "/members/".
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/groups/" + groupId + "/members/" + userId, headers, Method.POST, form.data);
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
		/// Create a pair by HTTP POST with 'POST /group/pairs' endpoint.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="callback">Callback.</param>
		public void CreatePair(string userId, Action<Group, Error> callback)
		{
			// Check if user has valid access token.
			if (!client.AccessToken.IsValid()) {
				// Automatic Login
				client.UserServece.ReLogIn((Error loginError) => {
					if (loginError == null) {
						CreatePair(userId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			
			Group group = null;
			Error error = null;
			
			// +++ Create HTTPS request. +++
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			WWWForm form = new WWWForm();
			// A pair is created from one user id, and the server answers with the resulting group.
			form.AddField("user_id", userId);

			// The form's Content-Type is copied into the headers here; a duplicate header name
			// would make Dictionary.Add throw.
			foreach (KeyValuePair<string, string> header in form.headers) {
				headers.Add(header.Key.ToString(), header.Value.ToString());
			}
			
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/group/pairs", headers, Method.POST, form.data);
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
				
				group = Group.ParseJson(response.Text, out error);
				callback(group, error);
			});
		}
	}
}
