// Stand-in for the SDK's backend, in memory: leaderboards (Services/LeaderboardService.cs). The list and
// one board (from the seed), scores (report, get, delete — sent as POST with _method=delete), a user's
// scores, the ranking by period (daily from 00:00 UTC, weekly from Monday 00:00 UTC, whole) with
// "only friends" and pages, and a user's rank. A ranking holds each user's used score — the best
// (lowest when the board ascends, else highest) or the most recent, by the board's used_score_type —
// ordered by value, ascending or not; equal values rank the earlier score first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Leaderboards
	{
		public static Dictionary<string, object> Json(LeaderboardRecord b)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", b.Id },
				{ "name", b.Name },
				{ "description", b.Description },
				{ "used_score_type", b.UsedScoreType },
				{ "ascend", b.Ascend },
				{ "created_at", Api.Time(b.CreatedAt) },
				{ "updated_at", Api.Time(b.UpdatedAt) }
			};
			if (b.IconUrl != null) d["icon_url"] = b.IconUrl;
			return d;
		}

		/// <summary>A score as Score.ParseScoreDictionary reads it, with its board and user. Call inside store.Gate.</summary>
		public static Dictionary<string, object> ScoreJson(Store store, ScoreRecord s, HttpRequest request)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", s.Id },
				{ "value", s.Value },
				{ "formatted_value", s.Value.ToString(CultureInfo.InvariantCulture) },
				{ "created_at", Api.Time(s.CreatedAt) }
			};
			LeaderboardRecord board = store.Leaderboard(s.LeaderboardId);
			if (board != null) d["leaderboard"] = Json(board);
			UserRecord user;
			if (store.Users.TryGetValue(s.UserId, out user)) d["user"] = Users.Json(user, request, false);
			return d;
		}

		/// <summary>Below zero when a ranks before b by value on this board; equal values: the earlier first.</summary>
		public static int Compare(LeaderboardRecord board, ScoreRecord a, ScoreRecord b)
		{
			int byValue = board.Ascend ? a.Value.CompareTo(b.Value) : b.Value.CompareTo(a.Value);
			return byValue != 0 ? byValue : a.Seq.CompareTo(b.Seq);
		}

		static DateTime PeriodStart(string period)
		{
			DateTime today = DateTime.UtcNow.Date;
			if (period == "daily") return today;
			if (period == "weekly") return today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
			return DateTime.MinValue;
		}

		/// <summary>The ranking: each user's used score in the period (of the viewer and friends only, if asked), in rank order. Call inside store.Gate.</summary>
		public static List<ScoreRecord> Ranking(Store store, LeaderboardRecord board, string period, bool onlyFriends, UserRecord viewer)
		{
			DateTime start = PeriodStart(period);
			HashSet<string> circle = null;
			if (onlyFriends)
			{
				HashSet<string> friends;
				circle = store.Friends.TryGetValue(viewer.Id, out friends) ? new HashSet<string>(friends) : new HashSet<string>();
				circle.Add(viewer.Id);
			}
			bool recent = board.UsedScoreType == "recent_score";
			List<ScoreRecord> used = store.Scores
				.Where(s => s.LeaderboardId == board.Id && s.CreatedAt >= start && (circle == null || circle.Contains(s.UserId)))
				.GroupBy(s => s.UserId)
				.Select(g => recent
					? g.OrderByDescending(s => s.CreatedAt).ThenByDescending(s => s.Seq).First()
					: g.OrderBy(s => s, Comparer<ScoreRecord>.Create((a, b) => Compare(board, a, b))).First())
				.ToList();
			used.Sort((a, b) => Compare(board, a, b));
			return used;
		}

		/// <summary>The answer for the board's ranking (period, only_friends) as the session's user sees it, or 404.</summary>
		static IResult OnRanking(Store store, HttpRequest request, string id, Func<List<ScoreRecord>, IResult> answer)
		{
			return Social.AsUser(store, request, me => {
				LeaderboardRecord board = store.Leaderboard(id);
				return board == null ? Api.NotFound("leaderboard") : answer(Ranking(store, board, request.Query["period"], request.Query["only_friends"] == "true", me));
			});
		}

		/// <summary>A user's rank in a ranking: {"rank", "score"}, or a null rank when the user has no score in it.</summary>
		public static IResult Rank(Store store, List<ScoreRecord> ranking, string userId, HttpRequest request)
		{
			int at = ranking.FindIndex(s => s.UserId == userId);
			if (at < 0) return Api.Json(new Dictionary<string, object> { { "rank", null } });
			return Api.Json(new Dictionary<string, object> { { "rank", at + 1 }, { "score", ScoreJson(store, ranking[at], request) } });
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/leaderboards", (HttpRequest request) => Social.AsUser(store, request, me =>
				Api.List(request, "leaderboards", store.Leaderboards, b => Json(b))));

			app.MapGet("/leaderboards/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				LeaderboardRecord board = store.Leaderboard(id);
				if (board == null) return Api.NotFound("leaderboard");
				return Api.Json(Json(board));
			}));

			// Report: value, created_at ("s" format, taken as UTC) — leaderbord_id and the signature header are not needed.
			app.MapPost("/leaderboards/{id}/scores", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					LeaderboardRecord board = store.Leaderboard(id);
					if (board == null) return Api.NotFound("leaderboard");
					int value;
					if (!int.TryParse(form["value"], NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return Api.BadRequest("value must be a whole number");
					DateTime createdAt;
					if (!DateTime.TryParse(form["created_at"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out createdAt)) createdAt = DateTime.UtcNow;
					string scoreId = store.NewId();
					ScoreRecord score = new ScoreRecord { Id = scoreId, Seq = long.Parse(scoreId), LeaderboardId = id, UserId = me.Id, Value = value, CreatedAt = createdAt };
					store.Scores.Add(score);
					return Api.Json(ScoreJson(store, score, request), 201);
				});
			});

			app.MapGet("/leaderboards/{id}/scores/{scoreId}", (string id, string scoreId, HttpRequest request) => Social.AsUser(store, request, me => {
				ScoreRecord score = store.Scores.Find(s => s.Id == scoreId && s.LeaderboardId == id);
				if (score == null) return Api.NotFound("score");
				return Api.Json(ScoreJson(store, score, request));
			}));

			// A user deletes only their own scores.
			app.MapDelete("/leaderboards/{id}/scores/{scoreId}", (string id, string scoreId, HttpRequest request) => Social.AsUser(store, request, me => {
				ScoreRecord score = store.Scores.Find(s => s.Id == scoreId && s.LeaderboardId == id);
				if (score == null) return Api.NotFound("score");
				if (score.UserId != me.Id) return Social.Forbidden("the score is another user's");
				store.Scores.Remove(score);
				return Results.NoContent();
			}));

			// A user's scores on a board: start_time ("O" format), sort_by (best first by default, or
			// recent_score: the newest first), page.
			app.MapGet("/leaderboards/{id}/users/{userId}/scores", (string id, string userId, HttpRequest request) => Social.AsUser(store, request, me => {
				LeaderboardRecord board = store.Leaderboard(id);
				if (board == null) return Api.NotFound("leaderboard");
				DateTime start = DateTime.MinValue;
				string startTime = request.Query["start_time"];
				if (!string.IsNullOrEmpty(startTime)) start = DateTime.Parse(startTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				List<ScoreRecord> scores = store.Scores.Where(s => s.LeaderboardId == id && s.UserId == userId && s.CreatedAt >= start).ToList();
				if (request.Query["sort_by"] == "recent_score") scores = scores.OrderByDescending(s => s.CreatedAt).ThenByDescending(s => s.Seq).ToList();
				else scores.Sort((a, b) => Compare(board, a, b));
				return Api.List(request, "scores", scores, s => ScoreJson(store, s, request));
			}));

			// The ranking: period (daily, weekly; none is whole), only_friends, page.
			app.MapGet("/leaderboards/{id}/ranking", (string id, HttpRequest request) => OnRanking(store, request, id, ranking =>
				Api.List(request, "scores", ranking, s => ScoreJson(store, s, request))));

			// A user's rank in the same ranking: {"rank", "score"}, or a null rank when the user has no score in it.
			app.MapGet("/leaderboards/{id}/users/{userId}/rank", (string id, string userId, HttpRequest request) => OnRanking(store, request, id, ranking =>
				Rank(store, ranking, userId, request)));
		}
	}
}
