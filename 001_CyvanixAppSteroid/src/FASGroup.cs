/*
 * Group, membership and group-message operations are exposed as static methods that forward each
 * call to the group service reached through FAS.Instance.Client, with results coming back only
 * through the supplied callbacks. Overloads that omit a page use
 * Services.GroupService.DefaultPageNumber. Overloads whose callback lacks a ListMeta parameter
 * wrap it in a delegate that drops the metadata. One SendGroupMessage overload chains the video
 * service and the group service, sending only after the upload reports no error. Nothing is stored
 * here, and each call reads FAS.Instance.Client when it runs, so that chain must be set up before
 * any method is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// Stateless facade: every member is static and resolves the service afresh on each call, so
	/// the instance constructor below produces an object with nothing to do.
	/// </summary>
	public class FASGroup {
		public FASGroup() { }

		public static void CreateGroup(Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.CreateGroup(callback);
		}

		public static void CreateGroup(string name, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.CreateGroup(name, callback);
		}

		public static void CreateGroup(string[] userIds, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.CreateGroup(userIds, callback);
		}

		public static void CreateGroup(string name, string[] userIds, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.CreateGroup(name, userIds, callback);
		}

		/// <summary>
		/// The service always returns list metadata; this overload passes the default page and
		/// adapts the result so callers who do not need paging info get only the list and error.
		/// </summary>
		public static void GetGroupList(Action<IList<Group>, Error> callback) {
			// The anonymous delegate is the adapter: it receives groups, meta and error and calls
			// the caller's two-argument callback with meta discarded, so page counts are lost on
			// this path.
			FAS.Instance.Client.GroupService.GetGroupList(Services.GroupService.DefaultPageNumber, delegate(IList<Group> groups, ListMeta meta, Error error) {
				callback(groups, error);
			});
		}

		/// <summary>
		/// Same default page as above, but the caller's three-argument callback is passed through
		/// unchanged, so it receives the ListMeta too.
		/// </summary>
		public static void GetGroupList(Action<IList<Group>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupList(Services.GroupService.DefaultPageNumber, callback);
		}

		/// <summary>
		/// An explicit page number is forwarded as given; any range checking on it is left to the
		/// service.
		/// </summary>
		public static void GetGroupList(uint page, Action<IList<Group>, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupList(page, delegate(IList<Group> groups, ListMeta meta, Error error) {
				callback(groups, error);
			});
		}

		public static void GetGroupList(uint page, Action<IList<Group>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupList(page, callback);
		}

		/// <summary>
		/// The group-message group list takes a query; overloads without one pass string.Empty, so
		/// these calls are equivalent to the query overload with an empty query.
		/// </summary>
		public static void GetGroupMessageGroupList(Action<IList<Group>, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageGroupList(Services.GroupService.DefaultPageNumber, string.Empty, delegate(IList<Group> groups, ListMeta meta, Error error) {
				callback(groups, error);
			});
		}

		public static void GetGroupMessageGroupList(uint page, Action<IList<Group>, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageGroupList(page, string.Empty, delegate(IList<Group> groups, ListMeta meta, Error error) {
				callback(groups, error);
			});
		}

		public static void GetGroupMessageGroupList(Action<IList<Group>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageGroupList(Services.GroupService.DefaultPageNumber, string.Empty, callback);
		}

		public static void GetGroupMessageGroupList(uint page, Action<IList<Group>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageGroupList(page, string.Empty, callback);
		}

		/// <summary>
		/// The only overload that forwards a caller-supplied query; the caller chooses page and
		/// query together.
		/// </summary>
		public static void GetGroupMessageGroupList(uint page, string query, Action<IList<Group>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageGroupList(page, query, callback);
		}

		/// <summary>
		/// The cache variant takes neither page nor query and reports through the metadata-carrying
		/// callback shape.
		/// </summary>
		public static void GetGroupMessageGroupListFromCache(Action<IList<Group>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageGroupListFromCache(callback);
		}

		public static void GetGroup(string groupId, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroup(groupId, callback);
		}

		public static void EditGroup(string groupId, string name, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.EditGroup(groupId, name, callback);
		}

		public static void DeleteGroup(string groupId, Action<Error> callback) {
			FAS.Instance.Client.GroupService.DeleteGroup(groupId, callback);
		}

		public static void Subscribe(string groupId, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.Subscribe(groupId, callback);
		}

		public static void Unsubscribe(string groupId, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.Unsubscribe(groupId, callback);
		}

		/// <summary>
		/// Member lists follow the same pattern as group lists: default page when omitted, and
		/// ListMeta dropped by an adapter delegate when the callback has only two parameters.
		/// </summary>
		public static void GetGroupMemberList(string groupId, Action<IList<Member>, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMemberList(groupId, Services.GroupService.DefaultPageNumber, delegate(IList<Member> members, ListMeta meta, Error error) {
				callback(members, error);
			});
		}

		public static void GetGroupMemberList(string groupId, Action<IList<Member>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMemberList(groupId, Services.GroupService.DefaultPageNumber, callback);
		}

		public static void GetGroupMemberList(string groupId, uint page, Action<IList<Member>, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMemberList(groupId, page, delegate(IList<Member> members, ListMeta meta, Error error) {
				callback(members, error);
			});
		}

		public static void GetGroupMemberList(string groupId, uint page, Action<IList<Member>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMemberList(groupId, page, callback);
		}

		public static void AddMember(string groupId, string userId, Action<Member, Error> callback) {
			FAS.Instance.Client.GroupService.AddMember(groupId, userId, callback);
		}

		public static void DeleteMember(string groupId, string userId, Action<Error> callback) {
			FAS.Instance.Client.GroupService.DeleteMember(groupId, userId, callback);
		}

		public static void CreatePair(string userId, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.CreatePair(userId, callback);
		}

		public static void SendGroupMessage(string groupId, string text, Action<GroupMessage, Error> callback) {
			FAS.Instance.Client.GroupService.SendGroupMessage(groupId, text, callback);
		}

		/// <summary>
		/// This overload is chosen by argument type: a Texture2D argument routes here rather than
		/// to the text overload.
		/// </summary>
		public static void SendGroupMessage(string groupId, Texture2D clipImage, Action<GroupMessage, Error> callback) {
			FAS.Instance.Client.GroupService.SendGroupMessage(groupId, clipImage, callback);
		}

		/// <summary>
		/// Only video.Id is sent, so the Video object must be non-null; a null video throws before
		/// the service is reached.
		/// </summary>
		public static void SendGroupMessage(string groupId, Video video, Action<GroupMessage, Error> callback) {
			FAS.Instance.Client.GroupService.SendGroupMessageVideo(groupId, video.Id, callback);
		}

		/// <summary>
		/// Two-step send: the file at videoFilePath is uploaded with its thumbnail, and the message
		/// referencing the new video is sent only from inside the upload callback.
		/// </summary>
		public static void SendGroupMessage(string groupId, string videoFilePath, Texture2D videoThumbnail, Action<GroupMessage, Error> callback, Action<float> uploadProgressCallback) {
			// An empty string is passed as the upload's third argument, and uploadProgressCallback
			// is forwarded unchanged so progress reports come straight from the video service.
			FAS.Instance.Client.VideoService.UploadVideo(videoFilePath, videoThumbnail, string.Empty, delegate(Video video, Error videoUploadError) {
				// On an upload error the caller's callback gets a null message plus the upload
				// error, and the return skips the send, so no message is attempted for a failed
				// upload.
				if (videoUploadError != null) {
					callback(null, videoUploadError);
					return;
				}
				// On success, groupId captured from the outer call and the uploaded video's Id are
				// used, and the caller's callback is handed on, so the final result comes from the
				// send step.
				FAS.Instance.Client.GroupService.SendGroupMessageVideo(groupId, video.Id, callback);
			}, uploadProgressCallback);
		}

		public static void SendGroupMessageVideo(string groupId, string videoId, Action<GroupMessage, Error> callback) {
			FAS.Instance.Client.GroupService.SendGroupMessageVideo(groupId, videoId, callback);
		}

		public static void SendGroupMessageSticker(string groupId, string stickerId, Action<GroupMessage, Error> callback) {
			FAS.Instance.Client.GroupService.SendGroupMessageSticker(groupId, stickerId, callback);
		}

		/// <summary>
		/// Returns only the first default page of messages with metadata dropped; use a
		/// three-argument overload to learn whether more pages exist.
		/// </summary>
		public static void GetGroupMessageList(string groupId, Action<IList<GroupMessage>, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageList(groupId, Services.GroupService.DefaultPageNumber, delegate(IList<GroupMessage> groupMessages, ListMeta meta, Error error) {
				callback(groupMessages, error);
			});
		}

		/// <summary>
		/// Reads cached messages for one group, with the metadata-carrying callback and no page
		/// parameter.
		/// </summary>
		public static void GetGroupMessageListFromCache(string groupId, Action<IList<GroupMessage>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageListFromCache(groupId, callback);
		}

		public static void GetGroupMessageList(string groupId, Action<IList<GroupMessage>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageList(groupId, Services.GroupService.DefaultPageNumber, callback);
		}

		public static void GetGroupMessageList(string groupId, uint page, Action<IList<GroupMessage>, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageList(groupId, page, delegate(IList<GroupMessage> groupMessages, ListMeta meta, Error error) {
				callback(groupMessages, error);
			});
		}

		public static void GetGroupMessageList(string groupId, uint page, Action<IList<GroupMessage>, ListMeta, Error> callback) {
			FAS.Instance.Client.GroupService.GetGroupMessageList(groupId, page, callback);
		}

		public static void SendGroupMessageInGames(string groupId, string text, Action<GroupMessage, Error> callback) {
			FAS.Instance.Client.GroupService.SendGroupMessageInGames(groupId, text, callback);
		}

		/// <summary>
		/// Deletes messages for the whole group identified by groupId; the callback reports only an
		/// error value.
		/// </summary>
		public static void DeleteMessages(string groupId, Action<Error> callback) {
			FAS.Instance.Client.GroupService.DeleteMessges(groupId, callback);
		}

		/// <summary>
		/// Both the group and the specific message id are required; the callback carries only an
		/// error value.
		/// </summary>
		public static void MarkAsReadGroupMessage(string groupId, string groupMessageId, Action<Error> callback) {
			FAS.Instance.Client.GroupService.MarkAsReadGroupMessage(groupId, groupMessageId, callback);
		}

		public static void HideGroup(string groupId, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.HideGroup(groupId, callback);
		}

		public static void ShowGroup(string groupId, Action<Group, Error> callback) {
			FAS.Instance.Client.GroupService.ShowGroup(groupId, callback);
		}
	}
}
