/*
 * Builds Leaderboard objects from the server's JSON text. ParseJson handles one object.
 * ParseJsonLeaderboardList handles either an object holding "meta" and "leaderboards" or a bare
 * array, and both hand each object to ParseLeaderboardDictionary. Failures come back through an
 * out Error with a null or false result, and a response carrying an "error" key is parsed as an
 * Error instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
	public class Leaderboard
	{
		public Leaderboard () {}

		public string Id { get; protected set; }
		public DateTime CreatedAt { get; protected set; }
		public DateTime UpdatedAt { get; protected set; }
		public string Name { get; protected set; }
		public UsedScoreTypes UsedScoreType { get; protected set; }
		public bool Ascend { get; protected set; }
		public string Description { get; protected set; }
		public string IconUrl { get; protected set; }

		public enum UsedScoreTypes
		{
			BestScore,
			RecentScore
		}

		/// <summary>
		/// Any string other than the two known values maps to BestScore, including null. A missing
		/// "used_score_type" key also leaves BestScore, since it is the enum's first and default
		/// member.
		/// </summary>
		private static UsedScoreTypes ParseSubmissionType(string submission)
		{
			if (submission == "best_score") return UsedScoreTypes.BestScore;
			if (submission == "recent_score") return UsedScoreTypes.RecentScore;
			return UsedScoreTypes.BestScore;
		}

		public static Leaderboard ParseJson(string json, out Error error)
		{
			Leaderboard Leaderboard = null;
			try {
				IDictionary dict = (IDictionary)Json.Deserialize(json);
				// An "error" key marks an error body, so the whole text is re-parsed by
				// Error.ParseJson rather than read as a leaderboard.
				if (dict.Contains("error")) {
					Leaderboard = null;
					error = Error.ParseJson(json);
					return null;
				} else {
					Leaderboard = ParseLeaderboardDictionary (dict, out error);
					if (error != null) {
						if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
							Debug.LogError (json);
						}
						return null;
					}
					return Leaderboard;
				}
			} catch (Exception e) {
				// A null or non-object result from Json.Deserialize fails on the cast or on
				// Contains and ends here as InvalidJson.
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}

		/// <summary>
		/// Every key is optional: absent keys leave strings null, dates at DateTime.MinValue and
		/// Ascend false. A value of the wrong JSON type, such as a number under "name", throws on
		/// its cast and turns the entry into an InvalidJson error with a null result.
		/// </summary>
		public static Leaderboard ParseLeaderboardDictionary(IDictionary dict, out Error error)
		{
			Leaderboard Leaderboard = new Leaderboard();

			try {
				if (dict.Contains("id")) {
					Leaderboard.Id = (string)dict["id"];
				}
				if (dict.Contains("created_at")) {
					Leaderboard.CreatedAt = DateTime.Parse((string)dict["created_at"]);
				}
				if (dict.Contains("updated_at")) {
					Leaderboard.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
				}
				if (dict.Contains("name")) {
					Leaderboard.Name = (string)dict["name"];
				}
				if (dict.Contains("used_score_type")) {
					Leaderboard.UsedScoreType = ParseSubmissionType ((string)dict["used_score_type"]);
				}
				if (dict.Contains("ascend")) {
					Leaderboard.Ascend = (bool)dict["ascend"];
				}
				if (dict.Contains("description")) {
					Leaderboard.Description = (string)dict["description"];
				}
				if (dict.Contains("icon_url")) {
					Leaderboard.IconUrl = (string)dict["icon_url"];
				}
				error = null;
				return Leaderboard;
			} catch (Exception e) {
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}

		public static bool ParseJsonLeaderboardList(string json, out IList<Leaderboard> leaderboards, out ListMeta meta, out Error error)
		{
			leaderboards = new List<Leaderboard>();
			try {
				object json_o = Json.Deserialize(json);
				IDictionary dict = null;
				IList list = null;
				meta = null;
				// GetGenericTypeDefinition throws for a non-generic result such as a string or
				// number, and the catch reports that as InvalidJson. A JSON object yields meta and
				// the list under "leaderboards", while a bare array is the list itself.
				Type type = json_o.GetType().GetGenericTypeDefinition();
				if (type == typeof(Dictionary<,>)) {
					dict = (IDictionary)json_o;
					if (dict.Contains("meta")) {
						meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
					}
					if (dict.Contains("leaderboards")) {
						list = (IList)dict["leaderboards"];
					}
				} else if (type == typeof(List<>)) {
					list = (IList)json_o;
				}

				foreach (IDictionary ent in list) {
					// An error entry or a failing entry clears the boards already added, so that
					// path returns false with an empty list.
					if (ent.Contains("error")) {
						leaderboards.Clear ();
						error = Error.ParseJson (json);
						return false;
					} else {
						Leaderboard board = ParseLeaderboardDictionary (ent, out error);
						if (error != null) {
							leaderboards.Clear ();
							if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
								Debug.LogError (json);
							}
							return false;
						}
						leaderboards.Add (board);
					}
				}
				error = null;
				return true;
			} catch (Exception e) {
				error = new Error (Error.ErrorCode.InvalidJson, e);
				meta = null;
				return false;
			}
		}
	}
}
