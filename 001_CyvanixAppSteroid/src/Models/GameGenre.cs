using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;

namespace Cyvanix.AppSteroid.Models
{
	public class GameGenre
	{
		public string Name { get; protected set; }
		public GameGenre ParentGenre { get; protected set; }
		
		public GameGenre () {}

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static GameGenre ParseJson(string json, out Error error)
		{
			GameGenre gameGenre = null;
			try {
				var dict = (IDictionary)Util.Json.Deserialize(json);
				if(dict[Const.Param.error] != null){
					gameGenre = null;
					error = Error.ParseJson(json);
					return null;
				}
				gameGenre = ParseGenreDict(dict, out error);
				if(error != null){
		#if DEBUG
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						Debug.LogError(json);
					}
		#endif
					return null;
				}
				return gameGenre;
			} catch (System.Exception e) {
				error = new Error(Error.ErrorCode.InvalidJson, e);
			} finally {
				
			}
			return null;
		}

		/// <summary>
		/// Parses the genre dict.
		/// </summary>
		/// <returns>The genre dict.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static GameGenre ParseGenreDict(IDictionary dict, out Error error)
		{
			var gameGenre = new GameGenre();
			try {
				if(dict.Contains(Const.Param.name)){
					gameGenre.Name = (string)dict[Const.Param.name];
				}
				if(dict.Contains(Const.Param.parent_genre)){
					gameGenre.ParentGenre = GameGenre.ParseGenreDict((IDictionary)dict[Const.Param.parent_genre], out error);
				}
				error = null;
			} catch (System.Exception e) {
				error = new Error(Error.ErrorCode.InvalidJson, e);
				UnityEngine.Debug.LogException(e);
				return null;
			} finally {
				
			}
			return gameGenre;
		}
	}
}
