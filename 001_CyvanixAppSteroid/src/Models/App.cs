/*
 * Turns server JSON into App objects. ParseJson handles one app and ParseJsonAdAppList handles
 * either a bare array or an object holding "meta" and "apps", and both pass each app dictionary to
 * ParseAdAppDict. Json.Deserialize produces the dictionaries and lists that are read here. A
 * member is set only when its key is present and, for most keys, non-null. Failures come back
 * through an Error out parameter, and thrown exceptions are caught and turned into InvalidJson
 * errors instead of reaching the caller.
 */
using Cyvanix.AppSteroid.Util;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{
	/// <summary>
	/// The properties have protected setters, so outside this class hierarchy only the parsers fill
	/// them; Creative is the exception, and any caller can assign it.
	/// </summary>
	public class App
	{
		public App()
		{
		}

		// Properties

		public string Id { get; protected set; }

		[Obsolete("Please use Title")]
		public string Name { get; protected set; }

		public string Title { get; protected set; }
		
		public string Description { get; protected set; }
		
		public string IconUrl { get; protected set; }
		
		public string StoreUrl { get; protected set; }

		public string AppStoreUrl { get; protected set; }

		public string GooglePlayUrl { get; protected set; }

		public string BannerImageUrl { get; protected set; }

		public string AppShareText { get; protected set; }

		public string EventShareText { get; protected set; }

		public string VideoShareText { get; protected set; }

		public List<GameGenre> GameGenres { get; protected set; }

		public GameDeveloper GameDeveloper { get; protected set; }
		
		public Creative Creative { get; set; }
		
		/// <summary>
		/// Returns null and sets error in three cases: the payload carries an "error" key,
		/// ParseAdAppDict reports an error, or deserializing or casting throws. A top-level JSON
		/// array fails the IDictionary cast and ends in the catch as InvalidJson.
		/// </summary>
		public static App ParseJson(string json, out Error error)
		{
			App App = null;

			try
			{
				var dict = (IDictionary)Json.Deserialize(json);

				// Indexing the non-generic IDictionary returns null for a missing key, so this
				// branch runs only when "error" exists with a non-null value; the whole text is
				// then parsed again as an Error.
				if (dict["error"] != null)
				{
					App = null;
					error = Error.ParseJson(json);
					return null;
				}

				App = ParseAdAppDict(dict, out error);

				if (error != null) {

					// The raw JSON is logged only when the configured log level is at or below
					// Error.
					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
						UnityEngine.Debug.LogError(json);
					}
					
					return null;
				}

				return App;
			}
			catch(Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}

		/// <summary>
		/// Fills a new App from an already deserialized dictionary. Any cast failure, such as a
		/// non-string "title", discards the whole app, logs the exception and returns null with an
		/// InvalidJson error.
		/// </summary>
		public static App ParseAdAppDict(IDictionary dict, out Error error)
		{
			var app = new App();

			try
			{
				// Unlike the keys below, "id" has no null check; a present null value leaves Id
				// null through the cast.
				if (dict.Contains("id"))
				{
					app.Id = (string)dict["id"];
				}

				if (dict.Contains("title")
				    && dict["title"] != null)
				{
					app.Title = (string)dict["title"];                
				}

				if (dict.Contains("description")
				    && dict["description"] != null)
				{
					app.Description = (string)dict["description"];                
				}

				if (dict.Contains("icon_url")
				    && dict["icon_url"] != null)
				{
					app.IconUrl = (string)dict["icon_url"];                
				}

				// "store_url" may be a plain string or an object with per-store URLs. A generic
				// value that is not a dictionary, such as a list, is ignored. A non-generic value,
				// such as a number, makes GetGenericTypeDefinition throw, which ends in the catch.
				if (dict.Contains("store_url")
				    && dict["store_url"] != null)
				{
					object store_url = dict["store_url"];
					if (store_url.GetType() == typeof(string))
					{
						app.StoreUrl = (string)dict["store_url"];
					}
					else if (store_url.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
					{
						IDictionary storeUrlDict = (IDictionary)dict["store_url"];
						// StoreUrl takes the App Store link only on iPhone and the Google Play
						// link only on Android. On other platforms, such as the editor, it stays
						// null when the server sends the object form.
						if (storeUrlDict.Contains("app_store_url"))
						{
							app.AppStoreUrl = (string)storeUrlDict["app_store_url"];
							if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
							{
								app.StoreUrl = app.AppStoreUrl;
							}
						}
						if (storeUrlDict.Contains("google_play_url"))
						{
							app.GooglePlayUrl = (string)storeUrlDict["google_play_url"];
							if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
							{
								app.StoreUrl = app.GooglePlayUrl;
							}
						}
					}
				}

				if (dict.Contains("banner_image_url")
				    && dict["banner_image_url"] != null)
				{
					app.BannerImageUrl = (string)dict["banner_image_url"];                
				}

				if (dict.Contains("app_share_text")
				    && dict["app_share_text"] != null)
				{
					app.AppShareText = (string)dict["app_share_text"];                
				}

				if (dict.Contains("event_share_text")
				    && dict["event_share_text"] != null)
				{
					app.EventShareText = (string)dict["event_share_text"];                
				}

				if (dict.Contains("video_share_text")
				    && dict["video_share_text"] != null)
				{
					app.VideoShareText = (string)dict["video_share_text"];                
				}

				// "share_text" is read after the flat *_share_text keys, so its "app", "event" and
				// "video" entries override them when both forms are present.
				if (dict.Contains("share_text")
				    && dict["share_text"] != null)
				{
					IDictionary shareTextDict = (IDictionary)dict["share_text"];
					if (shareTextDict.Contains("app") && shareTextDict["app"] != null)
					{
						app.AppShareText = (string)shareTextDict["app"];
					}
					if (shareTextDict.Contains("event") && shareTextDict["event"] != null)
					{
						app.EventShareText = (string)shareTextDict["event"];
					}
					if (shareTextDict.Contains("video") && shareTextDict["video"] != null)
					{
						app.VideoShareText = (string)shareTextDict["video"];
					}
				}

				// GameGenres is never left null, even when "genres" is absent.
				app.GameGenres = new List<GameGenre>();
				if (dict.Contains("genres"))
				{
					IList genresList = (IList)dict["genres"];
					foreach (IDictionary genreDictionary in genresList)
					{
						GameGenre gameGenre = GameGenre.ParseGenreDict(genreDictionary, out error);                    
						if (error == null)
						{
							app.GameGenres.Add(gameGenre);
						}
						else
						{
							// A genre that fails to parse empties the list, but the loop goes on,
							// so for genres [A, bad, C] the list ends as [C].
							app.GameGenres.Clear();                        
						}
					}
				}

				if (dict.Contains("developer"))
				{
					var developerDict = (IDictionary)dict["developer"];
					app.GameDeveloper = GameDeveloper.ParseGameDeveloperDict(developerDict, out error);
				}

				// Reaching this point reports success: error becomes null whatever the genre or
				// developer parsers returned.
				error = null;
			}
			catch (Exception e)
			{
                UnityEngine.Debug.LogException(e);
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
			
			return app;
		}

		/// <summary>
		/// Returns true only when every entry parses. The first entry that has an "error" key or
		/// fails to parse empties adApps, and the method returns false.
		/// </summary>
		public static bool ParseJsonAdAppList(string json, out IList<App> adApps, out ListMeta meta, out Error error)
		{
			adApps = new List<App>();
			
			try
			{
				var _json = Json.Deserialize(json);
				IDictionary doc = null;
				IList appDictList = null;
				meta = null;
				// The top level may be an object with optional "meta" and "apps" keys, or a bare
				// list. When no list is found, appDictList stays null and the foreach throws into
				// the catch, giving InvalidJson.
				if (_json.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
				{
					doc = (IDictionary)_json;
					if (doc.Contains("meta"))
					{
						// Any error from the meta parser is replaced once the app entries are
						// parsed.
						meta = ListMeta.ParseMetaDictionary((IDictionary)doc["meta"], out error);
					}
					if (doc.Contains("apps"))
					{
						appDictList = (IList)doc["apps"];
					}
				}
				else if (_json.GetType().GetGenericTypeDefinition() == typeof(List<>))
				{
					appDictList = (IList)_json;
				}
				
				foreach (IDictionary dict in appDictList)
				{
					if (dict["error"] != null)
					{
						adApps.Clear();
						// The error is built from the whole response text, not only from the
						// failing entry.
						error = Error.ParseJson(json);
						return false;
					}
					
					var adApp = ParseAdAppDict(dict, out error);

					if (error != null)
					{
						adApps.Clear();
						return false;
					}
					
					adApps.Add(adApp);
				}
				
				error = null;
				return true;
			}
			catch (Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				meta = null;
				return false;
			}
		}
	}
}
