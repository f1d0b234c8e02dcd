/*
 * Turns ranking responses in JSON into Rank objects that each hold a position and a nested Score.
 * ParseJson reads a single object and ParseJsonRankList reads a list, and both hand each entry to
 * ParseRankDictionary, which passes the "score" part to Score.ParseScoreDictionary. An "error" key
 * from the server becomes Error.ParseJson of the whole text, and exceptions become InvalidJson.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
	public class Rank
	{
		public Rank ()
		{
		}

		/// <summary>
		/// Gets or sets the ranking.
		/// </summary>
		/// <value>The ranking.</value>
		public int Ranking { get; set; }

		/// <summary>
		/// Gets or sets the score.
		/// </summary>
		/// <value>The score.</value>
		public Score Score { get; set; }

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static Rank ParseJson(string json, out Error error)
		{
			Rank rank = null;
			try{
				IDictionary dict=(IDictionary) Json.Deserialize(json);
				if(dict["error"] != null) {
					rank = null;
					error = Error.ParseJson(json);
					return null;
				}
				// This can return null with a null error when the entry has no usable "rank", so
				// callers must check both the result and the error.
				rank = ParseRankDictionary(dict , out error);
				if(error != null) {
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
						Debug.LogError(json);
					}
					return null;
				}
				return rank;
			}catch(Exception e){
				error = new Error(Error.ErrorCode.InvalidJson , e);
				return null;
			}
		}

		/// <summary>
		/// Returns null with a null error when "rank" is missing or null, or when "score" is
		/// present but null. A missing "score" key leaves Score null.
		/// </summary>
		public static Rank ParseRankDictionary(IDictionary dict, out Error error){
			Rank rank = new Rank ();
			try{
				if (dict.Contains("rank")) {
					if(dict["rank"] == null){
						error = null;
						return null;
					}
					// Unboxing needs the exact boxed type, so a rank that was not deserialized as
					// a long throws and is reported as InvalidJson.
					rank.Ranking = (int)(long)dict["rank"];
				} else {
					error = null;
					return null;
				}
				if (dict.Contains("score")) {
					if(dict["score"] == null){
						error = null;
						return null;
					}
					IDictionary score = (IDictionary)dict["score"];
					rank.Score = Cyvanix.AppSteroid.Models.Score.ParseScoreDictionary(score, out error);
				}
				error = null;
			}catch(Exception e) {
				error = new Error(Error.ErrorCode.InvalidJson , e);
				return null;
			}
			return rank;
		}

		/// <summary>
		/// ランキングリストAPIのレスポンス(json)をパースして返します。
		/// </summary>
		/// <returns>パースしたランキング</returns>
		/// <param name="json">Json</param>
		/// <param name="ranking">ランキング結果</param>
		/// <param name="error">エラー情報</param>
		public static bool ParseJsonRankList(string json , out IList<Rank> ranking , out Error error)
		{
			ranking = new List<Rank>();
			try{
				IDictionary jsonResult=(IDictionary) Json.Deserialize(json);
				IList dictScores = null;
				if(jsonResult.Contains("scores")) {
					dictScores = (IList) jsonResult["scores"];
				} else {
					dictScores = (IList) jsonResult;
				}

				// One entry with an "error" key discards the entries parsed so far and fails the
				// whole list.
				foreach (IDictionary dict in dictScores) {
					if(dict.Contains("error")) {
						//エラー
						ranking.Clear();
						error = Error.ParseJson(json);
						return false;
					}
					Rank r = ParseRankDictionary(dict, out error);
					if(error != null) {
						//エラー
						ranking.Clear();
						if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
							Debug.LogError(json);
						}
						return false;
					} else {
						// Entries without a rank are skipped. For example,
						// [{rank:1,score:{...}},{rank:null}] gives a list of one.
						if(r != null) {
							ranking.Add(r);
						}
					}
				}
				error = null;
				return true;
			}catch(Exception e){
				error = new Error(Error.ErrorCode.InvalidJson , e);
				return false;
			}	
		}
	}
}
