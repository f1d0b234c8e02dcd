using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{
	/// <summary>
	/// A score stored in the leaderboard.
	/// </summary>
	public class Score
	{
		/// <summary>
		/// Score's Identifier
		/// </summary>
		/// <value>The identifier.</value>
		public string Id { get; protected set; }

		/// <summary>
		/// Score Value
		/// </summary>
		/// <value>The value.</value>
		public int Value { get; protected set; }

		/// <summary>
		/// Score Formatted Value
		/// </summary>
		/// <value>The value.</value>
		public string FormattedValue { get; protected set; }

		/// <summary>
		/// Submit date
		/// </summary>
		/// <value>The value.</value>
		public DateTime CreatedAt { get; protected set; }

		/// <summary>
		/// Leaderboard of the score
		/// </summary>
		/// <value>The leaderboard.</value>
		public Leaderboard Leaderboard { get; protected set; }

		/// <summary>
		/// Gets or sets the user.
		/// </summary>
		/// <value>The user.</value>
		public User User { get; set; }

		/// <summary>
		/// Parses the score from.
		/// </summary>
		/// <returns>The score from.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static Score ParseJson(string json, out Error error)
		{
			Score score = null;
			try
			{
				// A reply that is not a JSON object fails this cast and is reported as InvalidJson
				// by the catch.
				IDictionary dict = (IDictionary)Util.Json.Deserialize(json);

                // A server error object becomes the returned Error instead of a score.
                if (dict.Contains("error"))
				{
					score = null;
					error = Error.ParseJson(json);
					return null;
				}

				score = ParseScoreDictionary(dict, out error);

				if (error != null)
				{
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
					    UnityEngine.Debug.LogError(json);
					return null;
				}

				return score;
			}
			catch (Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}

		/// <summary>
		/// Parses the score dictionary.
		/// </summary>
		/// <returns>The score dictionary.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static Score ParseScoreDictionary(IDictionary dict, out Error error)
		{
			Score score = new Score();
			try
			{
				if (dict.Contains("id"))
				{
					score.Id = (string)dict["id"];
				}

				if (dict.Contains("value"))
				{
					// Integers arrive boxed as long, and unboxing straight to int would throw. So
					// unbox to long first, then narrow; values outside the int range are truncated
					// without error.
					score.Value = (int)(long)dict["value"];
				}

				if (dict.Contains("formatted_value"))
				{
					score.FormattedValue = (string)dict["formatted_value"];
				}

				if (dict.Contains("created_at"))
				{
					// The date is parsed with the current culture. A malformed date throws and
					// discards the whole score.
					score.CreatedAt = DateTime.Parse((string)dict["created_at"]);
				}

				if (dict.Contains("leaderboard"))
				{
					IDictionary leaderboardDict = (IDictionary)dict["leaderboard"];
					score.Leaderboard = Leaderboard.ParseLeaderboardDictionary(leaderboardDict, out error);
				}

				if (dict.Contains("user"))
				{
					IDictionary userDict = (IDictionary)dict["user"];
					score.User = User.ParseUserDictionary(userDict, out error);
				}

				error = null;

			}
			catch (Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}

			return score;
		}


		/// <summary>
		/// Parses the json score list.
		/// </summary>
		/// <returns><c>true</c>, if json score list was parsed, <c>false</c> otherwise.</returns>
		/// <param name="json">Json.</param>
		/// <param name="meta">Meta.</param>
		/// <param name="scores">Scores.</param>
		/// <param name="error">Error.</param>
		public static bool ParseJsonScoreList(string json, out ListMeta meta, out IList<Score> scores, out Error error)
		{
			scores = new List<Score>();

			try
			{
				IDictionary dict = (IDictionary)Util.Json.Deserialize(json);
				IList dscoreList;
				meta = null;

				if (dict.Contains("meta"))
				{
					meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
				}
				if (dict.Contains("scores"))
				{
					dscoreList = (IList)(dict["scores"]);
				}
				else
				{
					dscoreList = (IList)(dict);
				}

				foreach (IDictionary scoreDict in dscoreList)
				{
                    // The non-generic IDictionary indexer gives null for an absent key, so only an
                    // entry that actually carries "error" stops the parse.
                    if (scoreDict["error"] != null)
					{
						// This is all or nothing: one bad entry empties the list, so callers never
						// see a partial page. scores itself is never null.
						scores.Clear();
						error = Error.ParseJson(json);
						return false;
					}

					Score score = ParseScoreDictionary(scoreDict, out error);

					if (error != null)
					{
						scores.Clear();
                        if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                            UnityEngine.Debug.LogError(json);
						return false;
					}

					scores.Add(score);
				}

				error = null;
				return true;

			}
			catch (Exception e)
			{
				// Out parameters must be set on every path, so meta is reset here.
				meta = null;
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return false;
			}
		}
	}
}
