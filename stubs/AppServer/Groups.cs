// Stand-in for the SDK's backend, in memory: groups and their messages (Services/GroupService.cs and
// GroupService.2.cs). A group is seen by its members only; its creator and the users it was created
// with are members, and members are subscribed when they join. Messages are text, image (a file),
// video (a video id), sticker (a sticker id) or in-game text, listed newest first. Hiding a group,
// deleting its messages and the last read message are each member's own. PUT and DELETE come as POST
// with _method.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Groups
	{
		static List<MessageRecord> Visible(GroupRecord g, string viewer)
		{
			long cleared;
			if (!g.ClearedUpTo.TryGetValue(viewer, out cleared)) cleared = 0;
			return g.Messages.Where(m => m.Seq > cleared).OrderByDescending(m => m.Seq).ToList();
		}

		/// <summary>A message as GroupMessage.ParseGroupMessageDictionary reads it.</summary>
		static Dictionary<string, object> MessageJson(Store store, MessageRecord m, HttpRequest request, string viewer)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", m.Id },
				{ "group_id", m.GroupId },
				{ "type", m.Type },
				{ "text", m.Text },
				{ "created_at", Api.Time(m.CreatedAt) },
				{ "updated_at", Api.Time(m.CreatedAt) },
				{ "user", Social.UserJson(store, m.UserId, request) }
			};
			SocialImages.AddUrls(d, request, m.ImageId);
			if (m.VideoId != null)
			{
				d["video"] = Social.VideoJson(store, m.VideoId, request, viewer);
				d["video_status"] = "ready";
			}
			if (m.StickerId != null) d["sticker"] = Social.StickerJson(store, m.StickerId);
			return d;
		}

		/// <summary>A group as Group.ParseGroupDictionary reads it, seen by the viewer; "members" are users.</summary>
		static Dictionary<string, object> GroupJson(Store store, GroupRecord g, string viewer, HttpRequest request)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", g.Id },
				{ "name", g.Name },
				{ "pair", g.Pair },
				{ "hidden", g.Hidden.Contains(viewer) },
				{ "subscribed", g.Subscribers.Contains(viewer) },
				{ "created_at", Api.Time(g.CreatedAt) },
				{ "updated_at", Api.Time(g.UpdatedAt) },
				{ "members_count", g.Members.Count },
				{ "members", g.Members.Select(id => Social.UserJson(store, id, request)).ToList() }
			};
			MessageRecord latest = Visible(g, viewer).FirstOrDefault();
			if (latest != null) d["latest_message"] = MessageJson(store, latest, request, viewer);
			string read;
			if (g.LastRead.TryGetValue(viewer, out read)) d["last_read_message_id"] = read;
			return d;
		}

		static GroupRecord NewGroup(Store store, string name, bool pair, IEnumerable<string> members)
		{
			DateTime now = DateTime.UtcNow;
			GroupRecord g = new GroupRecord { Id = store.NewId(), Name = name ?? string.Empty, Pair = pair, CreatedAt = now, UpdatedAt = now };
			foreach (string id in members.Distinct())
			{
				g.Members.Add(id);
				g.Subscribers.Add(id);
			}
			store.Groups.Add(g);
			return g;
		}

		/// <summary>The answer for a group the session's user is a member of, or 404.</summary>
		static IResult OnGroup(Store store, HttpRequest request, string id, Func<GroupRecord, UserRecord, IResult> answer)
		{
			return Social.AsUser(store, request, me => {
				GroupRecord g = store.Groups.Find(x => x.Id == id);
				return g == null || !g.Members.Contains(me.Id) ? Api.NotFound("group") : answer(g, me);
			});
		}

		/// <summary>A posted message, kept when it has what its type needs.</summary>
		static IResult Post(Store store, HttpRequest request, string groupId, MessageRecord m, bool complete)
		{
			return OnGroup(store, request, groupId, (g, me) => {
				if (!complete) return Api.BadRequest("the message is empty");
				m.Id = store.NewId();
				m.Seq = long.Parse(m.Id);
				m.GroupId = g.Id;
				m.UserId = me.Id;
				m.CreatedAt = DateTime.UtcNow;
				g.Messages.Add(m);
				g.UpdatedAt = m.CreatedAt;
				return Api.Json(MessageJson(store, m, request, me.Id), 201);
			});
		}

		public static void Map(WebApplication app, Store store)
		{
			// A new group: name, user_id[] (besides the creator).
			app.MapPost("/groups", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					string[] others = form["user_id[]"].ToArray();
					string unknown = others.FirstOrDefault(id => !store.Users.ContainsKey(id));
					if (unknown != null) return Api.NotFound("user " + unknown);
					GroupRecord g = NewGroup(store, form["name"], false, new[] { me.Id }.Concat(others));
					return Api.Json(GroupJson(store, g, me.Id, request), 201);
				});
			});

			// The user's groups, hidden ones too, the last changed first.
			app.MapGet("/groups", (HttpRequest request) => Social.AsUser(store, request, me => {
				List<GroupRecord> mine = store.Groups.Where(g => g.Members.Contains(me.Id)).OrderByDescending(g => g.UpdatedAt).ThenByDescending(g => long.Parse(g.Id)).ToList();
				return Api.List(request, "groups", mine, g => GroupJson(store, g, me.Id, request));
			}));

			app.MapGet("/groups/{id}", (string id, HttpRequest request) =>
				OnGroup(store, request, id, (g, me) => Api.Json(GroupJson(store, g, me.Id, request))));

			app.MapPut("/groups/{id}", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return OnGroup(store, request, id, (g, me) => {
					g.Name = form["name"].ToString();
					g.UpdatedAt = DateTime.UtcNow;
					return Api.Json(GroupJson(store, g, me.Id, request));
				});
			});

			app.MapDelete("/groups/{id}", (string id, HttpRequest request) => OnGroup(store, request, id, (g, me) => {
				store.Groups.Remove(g);
				return Social.Empty();
			}));

			foreach (string change in new[] { "subscribe", "unsubscribe", "hide", "show" })
			{
				string what = change;
				app.MapPut("/groups/{id}/" + what, (string id, HttpRequest request) => OnGroup(store, request, id, (g, me) => {
					if (what == "subscribe") g.Subscribers.Add(me.Id);
					else if (what == "unsubscribe") g.Subscribers.Remove(me.Id);
					else if (what == "hide") g.Hidden.Add(me.Id);
					else g.Hidden.Remove(me.Id);
					return Api.Json(GroupJson(store, g, me.Id, request));
				}));
			}

			app.MapGet("/groups/{id}/members", (string id, HttpRequest request) => OnGroup(store, request, id, (g, me) =>
				Api.List(request, "members", g.Members, uid => Social.UserJson(store, uid, request))));

			app.MapPost("/groups/{id}/members", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return OnGroup(store, request, id, (g, me) => {
					string userId = form["user_id"];
					if (string.IsNullOrEmpty(userId) || !store.Users.ContainsKey(userId)) return Api.NotFound("user");
					if (!g.Members.Contains(userId))
					{
						g.Members.Add(userId);
						g.Subscribers.Add(userId);
						g.UpdatedAt = DateTime.UtcNow;
					}
					return Api.Json(Social.UserJson(store, userId, request), 201);
				});
			});

			app.MapDelete("/groups/{id}/members/{userId}", (string id, string userId, HttpRequest request) => OnGroup(store, request, id, (g, me) => {
				if (!g.Members.Remove(userId)) return Api.NotFound("member");
				g.Subscribers.Remove(userId);
				g.UpdatedAt = DateTime.UtcNow;
				return Social.Empty();
			}));

			// The pair group of the user and another: the one they have, else a new one.
			app.MapPost("/group/pairs", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					string other = form["user_id"];
					if (string.IsNullOrEmpty(other) || !store.Users.ContainsKey(other)) return Api.NotFound("user");
					GroupRecord g = store.Groups.Find(x => x.Pair && x.Members.Count == 2 && x.Members.Contains(me.Id) && x.Members.Contains(other));
					if (g != null) return Api.Json(GroupJson(store, g, me.Id, request));
					return Api.Json(GroupJson(store, NewGroup(store, null, true, new[] { me.Id, other }), me.Id, request), 201);
				});
			});

			app.MapPost("/groups/{id}/message/texts", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Post(store, request, id, new MessageRecord { Type = "text", Text = form["text"] }, !string.IsNullOrEmpty(form["text"]));
			});

			app.MapPost("/groups/{id}/message/in_games", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Post(store, request, id, new MessageRecord { Type = "in_game", Text = form["text"] }, !string.IsNullOrEmpty(form["text"]));
			});

			app.MapPost("/groups/{id}/message/images", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				string imageId = await SocialImages.Keep(store, form);
				return Post(store, request, id, new MessageRecord { Type = "image", ImageId = imageId }, imageId != null);
			});

			app.MapPost("/groups/{id}/message/videos", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				lock (store.Gate)
				{
					if (!Social.KnownVideo(store, form["video_id"])) return Api.NotFound("video");
				}
				return Post(store, request, id, new MessageRecord { Type = "video", VideoId = form["video_id"] }, !string.IsNullOrEmpty(form["video_id"]));
			});

			app.MapPost("/groups/{id}/message/stickers", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				if (!string.IsNullOrEmpty(form["sticker_id"]) && Social.StickerJson(store, form["sticker_id"]) == null) return Api.NotFound("sticker");
				return Post(store, request, id, new MessageRecord { Type = "sticker", StickerId = form["sticker_id"] }, !string.IsNullOrEmpty(form["sticker_id"]));
			});

			app.MapGet("/groups/{id}/messages", (string id, HttpRequest request) => OnGroup(store, request, id, (g, me) =>
				Api.List(request, "messages", Visible(g, me.Id), m => MessageJson(store, m, request, me.Id))));

			// Deletes the group's messages so far from the user's view.
			app.MapDelete("/groups/{id}/messages", (string id, HttpRequest request) => OnGroup(store, request, id, (g, me) => {
				g.ClearedUpTo[me.Id] = g.Messages.Count > 0 ? g.Messages.Max(m => m.Seq) : 0;
				return Social.Empty();
			}));

			app.MapPut("/groups/{id}/messages/{messageId}/mark_as_read", (string id, string messageId, HttpRequest request) => OnGroup(store, request, id, (g, me) => {
				if (!g.Messages.Any(m => m.Id == messageId)) return Api.NotFound("message");
				g.LastRead[me.Id] = messageId;
				return Social.Empty();
			}));

			// The groups the user has messages in, not hidden, the latest message first; query: a part of the group's or a member's name.
			app.MapGet("/group/message/groups", (HttpRequest request) => Social.AsUser(store, request, me => {
				string query = request.Query["query"];
				List<GroupRecord> found = store.Groups
					.Where(g => g.Members.Contains(me.Id) && !g.Hidden.Contains(me.Id) && Visible(g, me.Id).Count > 0)
					.Where(g => string.IsNullOrEmpty(query) || Forum.Contains(g.Name, query) || g.Members.Any(id => store.Users.ContainsKey(id) && Forum.Contains(store.Users[id].Name, query)))
					.OrderByDescending(g => Visible(g, me.Id)[0].Seq).ToList();
				return Api.List(request, "groups", found, g => GroupJson(store, g, me.Id, request));
			}));
		}
	}
}
