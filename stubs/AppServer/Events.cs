// Stand-in for the SDK's backend, in memory: events and eventboards (the event calls of
// Services/LeaderboardService.cs), from the seed's "events" (id, name, description, start_at, end_at,
// eventboards: [{id, leaderboard_id}]). Event lists by status (upcoming, ongoing, past, not_finished:
// upcoming or ongoing), one event, an event's eventboards, all eventboards of events that have begun,
// one eventboard, its ranking and a user's rank in it. An eventboard ranks the scores reported on its
// leaderboard from the event's start to its end, by the leaderboard's rule (Leaderboards.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Events
	{
		static List<JsonNode> SeededEvents(Store store)
		{
			JsonArray events = store.Seed["events"] as JsonArray;
			return events == null ? new List<JsonNode>() : events.ToList();
		}

		static DateTime Date(JsonNode e, string key)
		{
			return DateTime.Parse((string)e[key], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		static Dictionary<string, object> EventJson(JsonNode e)
		{
			return new Dictionary<string, object> {
				{ "id", (string)e["id"] },
				{ "name", (string)e["name"] },
				{ "description", (string)e["description"] },
				{ "start_at", Api.Time(Date(e, "start_at")) },
				{ "end_at", Api.Time(Date(e, "end_at")) },
				{ "created_at", Api.Time(Date(e, "start_at")) }
			};
		}

		/// <summary>Each eventboard with its event.</summary>
		static List<KeyValuePair<JsonNode, JsonNode>> Eventboards(Store store)
		{
			return SeededEvents(store).SelectMany(e => e["eventboards"].AsArray().Select(b => new KeyValuePair<JsonNode, JsonNode>(b, e))).ToList();
		}

		static Dictionary<string, object> EventboardJson(Store store, KeyValuePair<JsonNode, JsonNode> board)
		{
			return new Dictionary<string, object> {
				{ "id", (string)board.Key["id"] },
				{ "leaderboard", Leaderboards.Json(store.Leaderboard((string)board.Key["leaderboard_id"])) },
				{ "event", EventJson(board.Value) }
			};
		}

		static bool HasStatus(JsonNode e, string status, DateTime now)
		{
			bool begun = Date(e, "start_at") <= now, ended = Date(e, "end_at") <= now;
			if (status == "upcoming") return !begun;
			if (status == "ongoing") return begun && !ended;
			if (status == "past") return ended;
			return status == "not_finished" && !ended;
		}

		/// <summary>The eventboard's ranking: each user's used score reported within the event, in rank order. Call inside store.Gate.</summary>
		static List<ScoreRecord> Ranking(Store store, KeyValuePair<JsonNode, JsonNode> board, bool onlyFriends, UserRecord viewer)
		{
			LeaderboardRecord leaderboard = store.Leaderboard((string)board.Key["leaderboard_id"]);
			DateTime start = Date(board.Value, "start_at"), end = Date(board.Value, "end_at");
			HashSet<string> friends;
			HashSet<string> circle = new HashSet<string>(store.Friends.TryGetValue(viewer.Id, out friends) ? friends : new HashSet<string>()) { viewer.Id };
			Comparison<ScoreRecord> order = (a, b) => Leaderboards.Compare(leaderboard, a, b);
			List<ScoreRecord> used = store.Scores
				.Where(s => s.LeaderboardId == leaderboard.Id && s.CreatedAt >= start && s.CreatedAt < end && (!onlyFriends || circle.Contains(s.UserId)))
				.GroupBy(s => s.UserId)
				.Select(g => leaderboard.UsedScoreType == "recent_score" ? g.OrderByDescending(s => s.Seq).First() : g.OrderBy(s => s, Comparer<ScoreRecord>.Create(order)).First())
				.ToList();
			used.Sort(order);
			return used;
		}

		/// <summary>The answer for the eventboard, or 404.</summary>
		static IResult OnEventboard(Store store, HttpRequest request, string id, Func<KeyValuePair<JsonNode, JsonNode>, UserRecord, IResult> answer)
		{
			return Social.AsUser(store, request, me => {
				List<KeyValuePair<JsonNode, JsonNode>> found = Eventboards(store).Where(b => (string)b.Key["id"] == id).ToList();
				return found.Count == 0 ? Api.NotFound("eventboard") : answer(found[0], me);
			});
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/leaderboard/events", (HttpRequest request) => Social.AsUser(store, request, me => {
				string status = request.Query["status"];
				if (!new[] { "upcoming", "ongoing", "past", "not_finished" }.Contains(status)) return Api.BadRequest("status must be upcoming, ongoing, past or not_finished");
				DateTime now = DateTime.UtcNow;
				return Api.List(request, "events", SeededEvents(store).Where(e => HasStatus(e, status, now)).ToList(), e => EventJson(e));
			}));

			app.MapGet("/leaderboard/events/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				JsonNode e = SeededEvents(store).Find(x => (string)x["id"] == id);
				return e == null ? Api.NotFound("event") : Api.Json(EventJson(e));
			}));

			app.MapGet("/leaderboard/events/{id}/eventboards", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				if (SeededEvents(store).Find(x => (string)x["id"] == id) == null) return Api.NotFound("event");
				return Api.List(request, "eventboards", Eventboards(store).Where(b => (string)b.Value["id"] == id).ToList(), b => EventboardJson(store, b));
			}));

			app.MapGet("/leaderboard/eventboards", (HttpRequest request) => Social.AsUser(store, request, me => {
				DateTime now = DateTime.UtcNow;
				return Api.List(request, "eventboards", Eventboards(store).Where(b => Date(b.Value, "start_at") <= now).ToList(), b => EventboardJson(store, b));
			}));

			app.MapGet("/leaderboard/eventboards/{id}", (string id, HttpRequest request) => OnEventboard(store, request, id, (board, me) =>
				Api.Json(EventboardJson(store, board))));

			// The ranking: only_friends, page.
			app.MapGet("/leaderboard/eventboards/{id}/ranking", (string id, HttpRequest request) => OnEventboard(store, request, id, (board, me) =>
				Api.List(request, "scores", Ranking(store, board, request.Query["only_friends"] == "true", me), s => Leaderboards.ScoreJson(store, s, request))));

			// A user's rank: {"rank", "score"}, or a null rank when the user has no score in the ranking.
			app.MapGet("/leaderboard/eventboards/{id}/users/{userId}/rank", (string id, string userId, HttpRequest request) => OnEventboard(store, request, id, (board, me) =>
				Leaderboards.Rank(store, Ranking(store, board, request.Query["only_friends"] == "true", me), userId, request)));
		}
	}
}
