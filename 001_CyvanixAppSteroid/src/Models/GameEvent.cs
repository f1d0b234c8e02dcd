using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;

namespace Cyvanix.AppSteroid.Models
{
	public class GameEvent
	{
		public enum Status
		{
			Upcoming,
			Ongoing,
			Past,
			Not_Finished
		}
		
		
		public string Id { get; protected set; }
		public string Name { get; protected set; }
		public System.DateTime StartAt {
			get { return startAt; }
			protected set { startAt = value; }
		}
		private System.DateTime startAt = System.DateTime.MinValue;
		public System.DateTime EndAt {
			get { return endAt; }
			protected set { endAt = value; }
		}
		private System.DateTime endAt = System.DateTime.MaxValue;
		
		public string Description { get; protected set; }
		public System.DateTime CreatedAt { get; protected set; }
		
		public string ImageUrl { get; protected set; }
		public string ImageLargeUrl { get; protected set; }
		public string WebSiteUrl { get; protected set; }
		public App App {get; set; }
		
		public GameEvent () {}

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static GameEvent ParseJson(string json, out Error error)
		{
			GameEvent gameEvent = null;
			try {
				var dict = (IDictionary)Util.Json.Deserialize(json);
				if(dict[Const.Param.error] != null){
					gameEvent = null;
					error = Error.ParseJson(json);
					return null;
				}
				gameEvent = ParseEventDict(dict, out error);
				if(error != null){
		#if DEBUG
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						Debug.LogError(json);
					}
		#endif
					return null;
				}
				return gameEvent;
			} catch (System.Exception e) {
				error = new Error(Error.ErrorCode.InvalidJson, e);
			} finally {
				
			}
			return null;
		}

		/// <summary>
		/// Parses the event dict.
		/// </summary>
		/// <returns>The event dict.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static GameEvent ParseEventDict(IDictionary dict, out Error error)
		{
			var gameEvent = new GameEvent();
			try {
				if(dict.Contains(Const.Param.id)){
					gameEvent.Id = (string)dict[Const.Param.id];
				}
				if(dict.Contains(Const.Param.name)){
					gameEvent.Name = (string)dict[Const.Param.name];
				}
				if(dict.Contains(Const.Param.description)){
					gameEvent.Description = (string)dict[Const.Param.description];
				}
				if(dict.Contains(Const.Param.created_at)){
					gameEvent.CreatedAt = System.DateTime.Parse((string)dict[Const.Param.created_at]);
				}
				if(dict.Contains(Const.Param.start_at) && dict[Const.Param.start_at] != null){
					gameEvent.StartAt = System.DateTime.Parse((string)dict[Const.Param.start_at]);
				}
				if(dict.Contains(Const.Param.end_at) && dict[Const.Param.end_at] != null){
					gameEvent.EndAt = System.DateTime.Parse((string)dict[Const.Param.end_at]);
				}
				if(dict.Contains(Const.Param.image_url)){
					gameEvent.ImageUrl = (string)dict[Const.Param.image_url];
				}
				if(dict.Contains(Const.Param.image_large_url)){
					gameEvent.ImageLargeUrl = (string)dict[Const.Param.image_large_url];
				}
				if(dict.Contains(Const.Param.web_site_url)){
					gameEvent.WebSiteUrl = (string)dict[Const.Param.web_site_url];
				}
				if(dict.Contains(Const.Param.app)){
					var appDict  = (IDictionary)dict[Const.Param.app];
					gameEvent.App = App.ParseAdAppDict(appDict, out error);
				}
				error = null;
			} catch (System.Exception e) {
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			} finally {
				
			}
			return gameEvent;
		}
		
		/// <summary>
		/// Parses the json event list.
		/// </summary>
		/// <returns><c>true</c>, if json event list was parsed, <c>false</c> otherwise.</returns>
		/// <param name="json">Json.</param>
		/// <param name="events">Events.</param>
		/// <param name="meta">Meta.</param>
		/// <param name="error">Error.</param>
		public static bool ParseJsonEventList(string json, out IList<GameEvent> events, out ListMeta meta, out Error error)
		{
			events = new List<GameEvent>();
			try {
				var deserializedObject = Util.Json.Deserialize(json);
				IDictionary dict = null;
				IList list = null;
				meta = null;
				if(deserializedObject.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>)){
					dict = (IDictionary)deserializedObject;
					if(dict.Contains(Const.Param.meta)){
						meta = ListMeta.ParseMetaDictionary((IDictionary)dict[Const.Param.meta], out error);
					}
					if(dict.Contains(Const.Param.events)){
						list = (IList)dict[Const.Param.events];
					}
				}else if(deserializedObject.GetType().GetGenericTypeDefinition() == typeof(List<>)){
					list = (IList)deserializedObject;
				}
				foreach(IDictionary d in list){
					if(d[Const.Param.error] != null){
						events.Clear();
						error = Error.ParseJson(json);
						return false;
					}
					
					var groupEvent = GameEvent.ParseEventDict(d, out error);
					if(error != null){
						events.Clear();
						return false;
					}
					events.Add(groupEvent);
				}
				error = null;
				return true;
			} catch (System.Exception e) {
				error = new Error(Error.ErrorCode.InvalidJson, e);
				meta = null;
			} finally {
				
			}
			return false;
		}
	}
}
