// Stand-in for the SDK's backend, in memory: the records of the social areas — forum threads and
// comments, groups and their messages, friendship requests, the users' reads of the developer's direct
// messages, custom messages, and the images posted with comments and messages. Lock Store.Gate around
// every use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public class ImageRecord
	{
		public string Id;
		public byte[] Bytes;
		public string ContentType;
	}

	public class CommentRecord
	{
		public string Id;
		public string ThreadId;
		public string UserId;
		public string Text;
		public string ImageId;
		public string VideoId;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
		public HashSet<string> Likes = new HashSet<string>();
		public List<string[]> Reports = new List<string[]>();
	}

	public class ThreadRecord
	{
		public string Id;
		public string Title;
		public string UserId;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
		/// <summary>The thread's comments in order; the first is the one it was started with.</summary>
		public List<CommentRecord> Comments = new List<CommentRecord>();
		public HashSet<string> Subscribers = new HashSet<string>();
		/// <summary>User id → the comment the user last marked as read.</summary>
		public Dictionary<string, string> LastRead = new Dictionary<string, string>();
		/// <summary>User id → how many comments there were when the user last opened the thread.</summary>
		public Dictionary<string, int> Opened = new Dictionary<string, int>();
	}

	public class MessageRecord
	{
		public string Id;
		public long Seq;
		public string GroupId;
		public string UserId;
		/// <summary>text, image, video, sticker or in_game.</summary>
		public string Type;
		public string Text;
		public string ImageId;
		public string VideoId;
		public string StickerId;
		public DateTime CreatedAt;
	}

	public class GroupRecord
	{
		public string Id;
		public string Name;
		public bool Pair;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
		public List<string> Members = new List<string>();
		public HashSet<string> Subscribers = new HashSet<string>();
		public HashSet<string> Hidden = new HashSet<string>();
		public List<MessageRecord> Messages = new List<MessageRecord>();
		/// <summary>User id → the message the user last marked as read.</summary>
		public Dictionary<string, string> LastRead = new Dictionary<string, string>();
		/// <summary>User id → the Seq of the last message the user deleted the history up to.</summary>
		public Dictionary<string, long> ClearedUpTo = new Dictionary<string, long>();
	}

	public class FriendshipRequestRecord
	{
		public string From;
		public string To;
		public bool Hidden;
	}

	public class CustomMessageRecord
	{
		public string Id;
		public string UserId;
		public string ChannelName;
		public string Action;
		public string ChannelParams;
		public string Params;
		public string Subject;
		public string Sound;
		public bool ApnsEnabled;
		public bool GcmEnabled;
		public DateTime CreatedAt;
	}

	public partial class Store
	{
		public readonly Dictionary<string, ImageRecord> Images = new Dictionary<string, ImageRecord>();
		public readonly List<ThreadRecord> Threads = new List<ThreadRecord>();
		public readonly List<GroupRecord> Groups = new List<GroupRecord>();
		/// <summary>Pending and hidden requests; an accepted one moves to Friends.</summary>
		public readonly List<FriendshipRequestRecord> FriendshipRequests = new List<FriendshipRequestRecord>();
		/// <summary>User id → the ids of the direct messages the user has read.</summary>
		public readonly Dictionary<string, HashSet<string>> DirectMessagesRead = new Dictionary<string, HashSet<string>>();
		public readonly List<CustomMessageRecord> CustomMessages = new List<CustomMessageRecord>();
	}

	/// <summary>What the social areas share: the session check, users, videos, stickers and plain answers.</summary>
	public static class Social
	{
		/// <summary>Inside Gate: the answer for the session's user, or 401 (code 100) without a live session.</summary>
		public static IResult AsUser(Store store, HttpRequest request, Func<UserRecord, IResult> answer)
		{
			lock (store.Gate)
			{
				UserRecord me = Api.SessionUser(request, store);
				return me == null ? Api.NotAuthorized() : answer(me);
			}
		}

		public static Dictionary<string, object> UserJson(Store store, string id, HttpRequest request)
		{
			UserRecord user;
			return store.Users.TryGetValue(id, out user) ? Users.Json(user, request, false) : new Dictionary<string, object> { { "id", id } };
		}

		/// <summary>A posted video id is one of the uploaded videos (the video area's), or none was posted.</summary>
		public static bool KnownVideo(Store store, string videoId)
		{
			return string.IsNullOrEmpty(videoId) || store.Videos.Exists(v => v.Id == videoId);
		}

		/// <summary>An uploaded video as the video area answers it to the viewer; its id alone once it is deleted.</summary>
		public static Dictionary<string, object> VideoJson(Store store, string videoId, HttpRequest request, string viewer)
		{
			UserRecord user;
			store.Users.TryGetValue(viewer, out user);
			VideoRecord video = store.Videos.Find(v => v.Id == videoId);
			return video == null ? new Dictionary<string, object> { { "id", videoId } } : Videos.Json(store, video, request, user);
		}

		/// <summary>A sticker of the seed's "sticker_sets" as Sticker.ParseStickerDict reads it, or null.</summary>
		public static Dictionary<string, object> StickerJson(Store store, string stickerId)
		{
			foreach (JsonNode set in (store.Seed["sticker_sets"] as JsonArray) ?? new JsonArray())
			{
				JsonNode sticker = set["stickers"].AsArray().FirstOrDefault(s => (string)s["id"] == stickerId);
				if (sticker != null) return new Dictionary<string, object> { { "id", stickerId }, { "name", (string)sticker["name"] }, { "url", (string)sticker["url"] }, { "sticker_set_id", (string)set["id"] } };
			}
			return null;
		}

		public static IResult Empty()
		{
			return Api.Json(new Dictionary<string, object>());
		}

		public static IResult Forbidden(string what)
		{
			return Api.Error(403, 403, "forbidden", what);
		}
	}
}
