// Stand-in for the SDK's backend, in memory: apps (Services/AppsService.cs) and the developer's apps
// (UtilityService.GetDeveloperAppList), from the seed's "media" section: an app, its forum threads
// and its leaderboard events (items with its "app_id"); its videos are in Videos.cs. The developer's
// apps are the seeded apps whose developer is the calling app's (X-Cyvanix-Application-Id).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Apps
	{
		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/apps/{appId}", (HttpRequest request, string appId) => Social.AsUser(store, request, me =>
				Media.Find(store, "apps", appId) == null ? Api.NotFound("app") : Api.Json(Media.AppJson(store, request, appId))));
			app.MapGet("/apps/{appId}/forum/threads", (HttpRequest request, string appId) => OfApp(store, request, "threads", appId));
			app.MapGet("/apps/{appId}/leaderboard/events", (HttpRequest request, string appId) => OfApp(store, request, "events", appId));

			app.MapGet("/developer/apps", (HttpRequest request) => Social.AsUser(store, request, me => {
				JsonNode caller = Media.Find(store, "apps", request.Headers["X-Cyvanix-Application-Id"]);
				string developer = (string)caller?["developer"]?["name"];
				return Api.List(request, "apps", Media.Seeded(store, "apps").Where(a => developer != null && (string)a["developer"]?["name"] == developer).ToList(), a => Media.AppJson(store, request, (string)a["id"]));
			}));
		}

		static IResult OfApp(Store store, HttpRequest request, string list, string appId)
		{
			return Social.AsUser(store, request, me => Api.List(request, list, Media.Seeded(store, list).Where(i => (string)i["app_id"] == appId).ToList(), i => Media.WithApp(store, request, i)));
		}
	}
}
