/*
 * Builds a GameContext from a JSON response. ParseJson deserializes the text and sends a document
 * carrying an "error" entry to Error.ParseJson. Otherwise it passes the dictionary to
 * ParseGameContextDictionary, which fills only the fields whose keys are present and gives both
 * user objects to User.ParseUserDictionary. Any failure returns null with the out error set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
	public class GameContext
	{
		public GameContext()
		{
		}
		
		#region Propertiies
		
		/// <summary>
		/// コンテクストの値
		/// </summary>
		/// <value>The value.</value>
		public object Value { get; set; }
		/// <summary>
		/// 更新したユーザー
		/// </summary>
		/// <value>The updated by.</value>
		public User UpdatedBy {get; protected set;}
		/// <summary>
		/// 次のプレイヤー
		/// </summary>
		/// <value>The next player.</value>
		public User NextPlayer {get;	protected set;}
		/// <summary>
		/// 最終更新日時
		/// </summary>
		/// <value>The updated at.</value>
		public DateTime UpdatedAt {get; protected set;}
		/// <summary>
		/// 更新回数
		/// </summary>
		/// <value>The updated count.</value>
		public uint UpdatedCount {get; protected set;}
		
		#endregion
		#region Static methods
		
		public static GameContext ParseJson(string json, out Error error) {
			GameContext context = null;
			try {
				IDictionary dict = (IDictionary)Json.Deserialize(json);
				// A non-null "error" entry means the body is reparsed as an Error and no context
				// is built.
				if (null != dict ["error"]) {
					context = null;
					error = Error.ParseJson(json);
					return null;
				}
				
				context = GameContext.ParseGameContextDictionary(dict, out error);
				if (null != error) {
					if ((int)FASConfig.Instance.logLevel <= 2) {
						UnityEngine.Debug.LogError(json);
					}
					return null;
				}
				
				return context;
			} catch (System.Exception e) {
				// Reached when deserializing, the cast to IDictionary or the key lookup throws, as
				// for text that is not a JSON object.
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}

		public static GameContext ParseGameContextDictionary(IDictionary dict, out Error error) {
			GameContext gameContext = new GameContext();
						
			try {
				error = null;
				
				// Absent keys keep the defaults: null for Value and both users, DateTime.MinValue
				// for UpdatedAt, 0 for UpdatedCount.
				if (dict.Contains("value")) {
					gameContext.Value = dict["value"];
				}
				if (dict.Contains("updated_at")) {
					gameContext.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
				}
				if (dict.Contains("updated_count")) {
					// Unboxing needs the number boxed as long. For example, a boxed long 5 becomes
					// 5u, while any other boxed type throws and ends as InvalidJson.
					gameContext.UpdatedCount = (uint)((long)dict["updated_count"]);
				}
				if (dict.Contains("updated_by")) {
					gameContext.UpdatedBy = User.ParseUserDictionary((IDictionary)dict["updated_by"], out error);
					// A user that fails to parse discards the partly filled context, and the
					// caller gets that user's error.
					if(null != error)
						return null;
				}
				if (dict.Contains("next_player")) {
					gameContext.NextPlayer = User.ParseUserDictionary((IDictionary)dict["next_player"], out error);
					if(null != error)
						return null;
				}
			} catch (System.Exception e) {
						error = new Error(Error.ErrorCode.InvalidJson, e);
						return null;
			}
			return gameContext;
		}
		#endregion
	}
}
