/*
 * Builds a GameDeveloper from JSON. ParseJson deserializes the text and routes a document with an
 * "error" entry to Error.ParseJson; otherwise ParseGameDeveloperDict copies the "name" string.
 * Failures return null with the out error set, and a success returns the object with error null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
	public class GameDeveloper
	{
		public GameDeveloper ()
		{
		}
		
		#region Properties
		/// <summary>
		/// 名前
		/// </summary>
		public string Name {
			get;
			protected set;
		}
		/// <summary>
		/// ジャンル
		/// </summary>
		public string ParentGenre {
			get;
			protected set;
		}
		#endregion

		#region Static methods
		public static GameDeveloper ParseJson(string json, out Error error) {
			GameDeveloper gameDeveloper = null;
			try {
				IDictionary dict = (IDictionary)Json.Deserialize(json);
				if (null != dict ["error"]) {
					gameDeveloper = null;
					error = Error.ParseJson(json);
					return null;
				}
				
				gameDeveloper = GameDeveloper.ParseGameDeveloperDict(dict, out error);
				if (null != error) {
					if ((int)FASConfig.Instance.logLevel <= 2) {
						UnityEngine.Debug.LogError(json);
					}
					return null;
				}
				
				return gameDeveloper;
			} catch (System.Exception e) {
				// Exceptions from deserializing, casting to IDictionary or looking up "error"
				// become InvalidJson, including text that is not a JSON object.
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}

		public static GameDeveloper ParseGameDeveloperDict(IDictionary dict, out Error error) {
			GameDeveloper gameDeveloper = new GameDeveloper();
						
			try {
				// A missing name leaves Name null. A non-string value throws on the cast and ends
				// as InvalidJson.
				if (dict.Contains("name")) {
					gameDeveloper.Name = (string)dict["name"];
				}
				error = null;
			} catch (System.Exception e) {
						error = new Error(Error.ErrorCode.InvalidJson, e);
						return null;
			}
			return gameDeveloper;
		}
		#endregion
	}
}
