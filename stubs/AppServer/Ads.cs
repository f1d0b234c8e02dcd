// Stand-in for the SDK's backend, in memory: the ad host (Services/AdvertisementService.cs; its
// sessions are in Boot.cs) and the API host's advertisement lists. Creatives come from the seed's
// "media.creatives" (id, type, banner images by orientation, and the app, video, event or thread they
// promote), fetched by type with the ad session's id (X-Cyvanix-Session-Id). The listed, played,
// app-detail and converted reports come as POST with _method=put and are kept; GET
// /creatives/:id/reports lists a creative's reports, for checking.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Ads
	{
		public const string SessionIdHeader = "X-Cyvanix-Session-Id";
		static readonly string[] reportKinds = { "listed", "played", "app_detail", "converted" };

		/// <summary>A creative as Creative.ParseDictionary reads it.</summary>
		static JsonObject CreativeJson(Store store, HttpRequest request, JsonObject seeded)
		{
			JsonObject json = new JsonObject { ["id"] = (string)seeded["id"], ["type"] = (string)seeded["type"] };
			JsonArray images = seeded["images"] as JsonArray;
			if (images != null)
			{
				JsonArray list = new JsonArray();
				foreach (JsonNode image in images) list.Add(new JsonObject { ["orientation"] = (string)image["orientation"], ["url"] = Media.Url(request, (string)image["url"]) });
				json["banner"] = new JsonObject { ["images"] = list };
			}
			if (seeded["app_id"] != null) json["app"] = Media.AppJson(store, request, (string)seeded["app_id"]);
			VideoRecord video = store.Videos.Find(v => v.Id == (string)seeded["video_id"]);
			if (video != null) json["video"] = JsonSerializer.SerializeToNode(Videos.Json(store, video, request, null));
			JsonObject gameEvent = Media.Find(store, "events", (string)seeded["event_id"]);
			if (gameEvent != null) json["event"] = Media.WithApp(store, request, gameEvent);
			JsonObject thread = Media.Find(store, "threads", (string)seeded["thread_id"]);
			if (thread != null) json["thread"] = Media.WithApp(store, request, thread);
			return json;
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/creatives", (HttpRequest request) => {
				if (string.IsNullOrEmpty(request.Headers[SessionIdHeader])) return Api.NotAuthorized();
				string type = request.Query["creative_type"];
				lock (store.Gate)
				{
					List<JsonObject> creatives = Media.Seeded(store, "creatives").Where(c => string.Equals((string)c["type"], type, StringComparison.OrdinalIgnoreCase)).ToList();
					return Api.Json(new Dictionary<string, object> { { "creatives", Media.Count(request, creatives).Select(c => CreativeJson(store, request, c)).ToList() } });
				}
			});

			app.MapPut("/creatives/{id}/{kind}", (HttpRequest request, string id, string kind) => {
				string session = request.Headers[SessionIdHeader];
				if (string.IsNullOrEmpty(session)) return Api.NotAuthorized();
				lock (store.Gate)
				{
					if (Media.Find(store, "creatives", id) == null) return Api.NotFound("creative");
					if (!reportKinds.Contains(kind)) return Api.NotFound(kind);
					store.CreativeReports.Add(new Dictionary<string, object> { { "creative_id", id }, { "kind", kind }, { "session_id", session }, { "reported_at", Api.Time(DateTime.UtcNow) } });
					return Social.Empty();
				}
			});

			app.MapGet("/creatives/{id}/reports", (string id) => {
				lock (store.Gate)
				{
					return Api.Json(new Dictionary<string, object> { { "reports", store.CreativeReports.Where(r => (string)r["creative_id"] == id).ToList() } });
				}
			});

			// The API host's promotions of other apps (the ad videos are in Videos.cs).
			app.MapGet("/advertisement/apps", (HttpRequest request) => Promoted(store, request, "apps", "apps", a => Media.AppJson(store, request, (string)a["id"])));
			app.MapGet("/advertisement/forum/threads", (HttpRequest request) => Promoted(store, request, "threads", "threads", t => Media.WithApp(store, request, t)));
			app.MapGet("/advertisement/leaderboard/events", (HttpRequest request) => Promoted(store, request, "events", "events", e => Media.WithApp(store, request, e)));
		}

		static IResult Promoted(Store store, HttpRequest request, string list, string key, Func<JsonObject, object> toJson)
		{
			return Social.AsUser(store, request, me => Api.List(request, key, Media.Count(request, Media.Seeded(store, list)), toJson));
		}
	}
}
