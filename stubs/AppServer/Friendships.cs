// Stand-in for the SDK's backend, in memory: friendships (Services/FriendshipService.cs). A request
// waits until the user it was sent to accepts it (then both are friends, in Store.Friends, which the
// "only friends" rankings read) or hides it; a request to a user who has already asked makes them
// friends at once. Users come with their friend_status as the session's user sees them: friend,
// requesting (asked by the viewer), requested (asking the viewer), hidden (asking, hidden by the
// viewer) or none. PUT and DELETE come as POST with _method.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Friendships
	{
		static HashSet<string> FriendsOf(Store store, string id)
		{
			HashSet<string> friends;
			if (!store.Friends.TryGetValue(id, out friends))
			{
				friends = new HashSet<string>();
				store.Friends[id] = friends;
			}
			return friends;
		}

		static FriendshipRequestRecord Request(Store store, string from, string to)
		{
			return store.FriendshipRequests.Find(r => r.From == from && r.To == to);
		}

		static string Status(Store store, string viewer, string other)
		{
			if (FriendsOf(store, viewer).Contains(other)) return "friend";
			if (Request(store, viewer, other) != null) return "requesting";
			FriendshipRequestRecord asking = Request(store, other, viewer);
			if (asking != null) return asking.Hidden ? "hidden" : "requested";
			return "none";
		}

		/// <summary>A user as Friend.ParseFriendDict reads it, with the viewer's friend_status.</summary>
		static Dictionary<string, object> FriendJson(Store store, string id, string viewer, HttpRequest request)
		{
			Dictionary<string, object> d = Social.UserJson(store, id, request);
			d["friend_status"] = Status(store, viewer, id);
			return d;
		}

		/// <summary>A request as FriendshipRequest.ParseFriendshipDictionary reads it: status requesting, friend or hidden.</summary>
		static IResult RequestAnswer(Store store, string status, string from, string to, string viewer, HttpRequest request, int code)
		{
			return Api.Json(new Dictionary<string, object> {
				{ "status", status },
				{ "inviting_user", FriendJson(store, from, viewer, request) },
				{ "invited_user", FriendJson(store, to, viewer, request) }
			}, code);
		}

		static void MakeFriends(Store store, string a, string b)
		{
			store.FriendshipRequests.RemoveAll(r => (r.From == a && r.To == b) || (r.From == b && r.To == a));
			FriendsOf(store, a).Add(b);
			FriendsOf(store, b).Add(a);
		}

		static IResult UserList(Store store, HttpRequest request, IEnumerable<string> ids, string viewer)
		{
			List<string> sorted = ids.Where(id => store.Users.ContainsKey(id)).OrderBy(id => store.Users[id].CreatedAt).ThenBy(id => id, StringComparer.Ordinal).ToList();
			return Api.List(request, "friends", sorted, id => FriendJson(store, id, viewer, request));
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/account/friends", (HttpRequest request) => Social.AsUser(store, request, me =>
				UserList(store, request, FriendsOf(store, me.Id), me.Id)));

			app.MapGet("/users/{id}/friends", (string id, HttpRequest request) => Social.AsUser(store, request, me =>
				store.Users.ContainsKey(id) ? UserList(store, request, FriendsOf(store, id), me.Id) : Api.NotFound("user")));

			// A request: user_id.
			app.MapPost("/friendships", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					string other = form["user_id"];
					if (string.IsNullOrEmpty(other) || !store.Users.ContainsKey(other)) return Api.NotFound("user");
					if (other == me.Id) return Api.BadRequest("a user cannot ask themselves");
					if (Request(store, other, me.Id) != null) MakeFriends(store, me.Id, other);
					if (FriendsOf(store, me.Id).Contains(other)) return RequestAnswer(store, "friend", me.Id, other, me.Id, request, 200);
					if (Request(store, me.Id, other) == null) store.FriendshipRequests.Add(new FriendshipRequestRecord { From = me.Id, To = other });
					return RequestAnswer(store, "requesting", me.Id, other, me.Id, request, 201);
				});
			});

			// The session's user accepts the request of the user in the path.
			app.MapPut("/friendships/{id}/accept", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				if (Request(store, id, me.Id) == null) return Api.NotFound("friendship request");
				MakeFriends(store, me.Id, id);
				return RequestAnswer(store, "friend", id, me.Id, me.Id, request, 200);
			}));

			app.MapPut("/friendships/{id}/hide", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				FriendshipRequestRecord asking = Request(store, id, me.Id);
				if (asking == null) return Api.NotFound("friendship request");
				asking.Hidden = true;
				return RequestAnswer(store, "hidden", id, me.Id, me.Id, request, 200);
			}));

			// Ends a friendship, or withdraws a request either way.
			app.MapDelete("/friendships/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				bool friends = FriendsOf(store, me.Id).Remove(id);
				FriendsOf(store, id).Remove(me.Id);
				int requests = store.FriendshipRequests.RemoveAll(r => (r.From == me.Id && r.To == id) || (r.From == id && r.To == me.Id));
				return friends || requests > 0 ? Social.Empty() : Api.NotFound("friendship");
			}));

			// The users the session's user has asked.
			app.MapGet("/friendships/requesting_users", (HttpRequest request) => Social.AsUser(store, request, me =>
				UserList(store, request, store.FriendshipRequests.Where(r => r.From == me.Id).Select(r => r.To), me.Id)));

			// The users asking the session's user; include_hidden=true adds the hidden ones.
			app.MapGet("/friendships/requested_users", (HttpRequest request) => Social.AsUser(store, request, me => {
				bool includeHidden = request.Query["include_hidden"] == "true";
				return UserList(store, request, store.FriendshipRequests.Where(r => r.To == me.Id && (includeHidden || !r.Hidden)).Select(r => r.From), me.Id);
			}));

			app.MapGet("/friendships/request_hidden_users", (HttpRequest request) => Social.AsUser(store, request, me =>
				UserList(store, request, store.FriendshipRequests.Where(r => r.To == me.Id && r.Hidden).Select(r => r.From), me.Id)));
		}
	}
}
