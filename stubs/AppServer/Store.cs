// Stand-in for the SDK's backend, in memory: the store. Everything posted is kept here for the life of
// the process; the seed file gives what an app's backend is set up with (leaderboards, the official
// user, the app's preference and skin, and sections other areas read). Lock Gate around every read or
// change. Other areas keep their records in a named Table, or add their own partial Store file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading;

namespace AppServer
{
	public class UserRecord
	{
		public string Id;
		public string Token;
		public string Name = string.Empty;
		public string Description = string.Empty;
		public string UserCode;
		public bool Official;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
		public long LaunchCount;
		public long LaunchTime;
		public byte[] ProfileImage;
		public List<SnsAccountRecord> SnsAccounts = new List<SnsAccountRecord>();
	}

	public class SnsAccountRecord
	{
		public string Id;
		public string Provider;
		public string Uid;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
	}

	public class SessionRecord
	{
		public string UserId;
		public DateTime ExpiresAt;
	}

	public class LeaderboardRecord
	{
		public string Id;
		public string Name = string.Empty;
		public string Description = string.Empty;
		/// <summary>"best_score" or "recent_score": which of a user's scores the ranking uses.</summary>
		public string UsedScoreType = "best_score";
		/// <summary>True: the lower value ranks first.</summary>
		public bool Ascend;
		public string IconUrl;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
	}

	public class ScoreRecord
	{
		public string Id;
		public long Seq;
		public string LeaderboardId;
		public string UserId;
		public int Value;
		public DateTime CreatedAt;
	}

	public partial class Store
	{
		public readonly object Gate = new object();
		/// <summary>The seed file's content; areas read their own sections.</summary>
		public readonly JsonObject Seed;

		public readonly Dictionary<string, UserRecord> Users = new Dictionary<string, UserRecord>();
		/// <summary>Session token (X-Cyvanix-Session-Token) → its user and expiry.</summary>
		public readonly Dictionary<string, SessionRecord> Sessions = new Dictionary<string, SessionRecord>();
		public readonly List<LeaderboardRecord> Leaderboards = new List<LeaderboardRecord>();
		public readonly List<ScoreRecord> Scores = new List<ScoreRecord>();
		/// <summary>User id → the ids of that user's friends (filled by the friendship area; read by "only friends" rankings).</summary>
		public readonly Dictionary<string, HashSet<string>> Friends = new Dictionary<string, HashSet<string>>();
		public readonly string OfficialUserId;

		readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> tables = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
		long nextId;

		public Store(string seedFile)
		{
			Seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
			DateTime now = DateTime.UtcNow;
			JsonObject official = Seed["official_user"] as JsonObject;
			if (official != null)
			{
				UserRecord user = new UserRecord {
					Id = (string)official["id"],
					Name = (string)official["name"] ?? string.Empty,
					Description = (string)official["description"] ?? string.Empty,
					UserCode = (string)official["user_code"] ?? NewToken().Substring(0, 8),
					Official = true,
					CreatedAt = now,
					UpdatedAt = now
				};
				Users[user.Id] = user;
				OfficialUserId = user.Id;
			}
			JsonArray boards = Seed["leaderboards"] as JsonArray;
			if (boards != null)
			{
				foreach (JsonNode b in boards)
				{
					Leaderboards.Add(new LeaderboardRecord {
						Id = (string)b["id"],
						Name = (string)b["name"] ?? string.Empty,
						Description = (string)b["description"] ?? string.Empty,
						UsedScoreType = (string)b["used_score_type"] ?? "best_score",
						Ascend = b["ascend"] != null && (bool)b["ascend"],
						IconUrl = (string)b["icon_url"],
						CreatedAt = now,
						UpdatedAt = now
					});
				}
			}
		}

		/// <summary>A new id, unique in this store (all kinds share one counter).</summary>
		public string NewId()
		{
			return Interlocked.Increment(ref nextId).ToString();
		}

		/// <summary>A new random token (32 hex digits).</summary>
		public string NewToken()
		{
			return RandomNumberGenerator.GetHexString(32, true);
		}

		/// <summary>The records of another area, by id; created empty on first use. Lock Gate while using it.</summary>
		public Dictionary<string, Dictionary<string, object>> Table(string name)
		{
			Dictionary<string, Dictionary<string, object>> table;
			if (!tables.TryGetValue(name, out table))
			{
				table = new Dictionary<string, Dictionary<string, object>>();
				tables[name] = table;
			}
			return table;
		}

		/// <summary>The user whose live session the token is, or null. Call inside Gate.</summary>
		public UserRecord UserBySession(string token)
		{
			SessionRecord session;
			if (string.IsNullOrEmpty(token) || !Sessions.TryGetValue(token, out session) || session.ExpiresAt <= DateTime.UtcNow)
			{
				return null;
			}
			UserRecord user;
			return Users.TryGetValue(session.UserId, out user) ? user : null;
		}

		public LeaderboardRecord Leaderboard(string id)
		{
			return Leaderboards.Find(b => b.Id == id);
		}
	}
}
