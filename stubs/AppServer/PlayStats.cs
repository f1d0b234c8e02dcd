// Stand-in for the SDK's backend, in memory: play stats (Services/PlayStatsService.cs), from what the
// store keeps for a user: the launch count ("user"), the used score on each leaderboard the user has
// scores on, by the board's rule, under the board's name ("leaderboard"), and each stored key-value
// pair ("keyvalue"). Values are strings, as Stat reads them. GET /play_stats takes user_id[] (no ids:
// the session user's); GET /account/play_stats gives the session user's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class PlayStats
	{
		static Dictionary<string, object> Stat(string label, string value, string type)
		{
			return new Dictionary<string, object> { { "label", label }, { "value", value }, { "type", type } };
		}

		/// <summary>The user's stats. Call inside store.Gate.</summary>
		static List<Dictionary<string, object>> StatsOf(Store store, UserRecord user)
		{
			List<Dictionary<string, object>> stats = new List<Dictionary<string, object>> { Stat("launch_count", user.LaunchCount.ToString(CultureInfo.InvariantCulture), "user") };
			foreach (LeaderboardRecord board in store.Leaderboards)
			{
				ScoreRecord used = Leaderboards.Ranking(store, board, null, false, user).Find(s => s.UserId == user.Id);
				if (used != null) stats.Add(Stat(board.Name, used.Value.ToString(CultureInfo.InvariantCulture), "leaderboard"));
			}
			foreach (KeyValuePair<string, KeyValueRecord> kv in store.KeyValuesOf(user.Id))
			{
				stats.Add(Stat(kv.Key, kv.Value.Value.ValueKind == JsonValueKind.String ? kv.Value.Value.GetString() : kv.Value.Value.GetRawText(), "keyvalue"));
			}
			return stats;
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/play_stats", (HttpRequest request) => Social.AsUser(store, request, me => {
				string[] ids = request.Query["user_id[]"].ToArray();
				List<UserRecord> users = ids.Length == 0 ? new List<UserRecord> { me } : ids.Where(id => store.Users.ContainsKey(id)).Select(id => store.Users[id]).ToList();
				return Api.List(request, "stats", users.SelectMany(u => StatsOf(store, u)).ToList(), s => s);
			}));

			app.MapGet("/account/play_stats", (HttpRequest request) => Social.AsUser(store, request, me =>
				Api.List(request, "stats", StatsOf(store, me), s => s)));
		}
	}
}
