// Stand-in for the SDK's backend, in memory: the utility calls (Services/UtilityService.cs) that are
// not part of the boot — the user agreement (the seed's "media.user_agreement"; accept and decline
// come as POST with _method=put and answer the user's new status, "updated" when it changed), the
// deleted resources since a date (of a type), and page views (kept). The app preference and the skin
// set are in Boot.cs, the developer's apps in Apps.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Utility
	{
		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/user_agreement", (HttpRequest request) => Social.AsUser(store, request, me => {
				JsonNode agreement = store.Seed["media"]?["user_agreement"];
				return agreement == null ? Api.NotFound("user agreement") : Api.Json(agreement);
			}));

			app.MapPut("/user_agreement/{answer}", (HttpRequest request, string answer) => {
				if (answer != "accept" && answer != "decline") return Api.NotFound(answer);
				string status = answer == "accept" ? "accepted" : "declined";
				return Social.AsUser(store, request, user => {
					string before;
					bool updated = !store.UserAgreements.TryGetValue(user.Id, out before) || before != status;
					store.UserAgreements[user.Id] = status;
					return Api.Json(new Dictionary<string, object> { { "status", status }, { "updated", updated } });
				});
			});

			app.MapGet("/deleted_resources", (HttpRequest request) => {
				DateTime since;
				if (!DateTime.TryParse(request.Query["offset_date"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out since)) since = DateTime.MinValue;
				string type = request.Query["resource_type"];
				return Social.AsUser(store, request, me => {
					List<Dictionary<string, object>> found = store.DeletedResources.Where(r => (DateTime)r["deleted_at"] >= since && (string.IsNullOrEmpty(type) || (string)r["resource_type"] == type)).ToList();
					return Api.List(request, "resources", found, r => new Dictionary<string, object> { { "resource_type", r["resource_type"] }, { "resource_id", r["resource_id"] }, { "deleted_at", Api.Time((DateTime)r["deleted_at"]) } });
				});
			});

			app.MapPost("/ui/page_views", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, user => {
					if (string.IsNullOrEmpty(form["path"])) return Api.BadRequest("path is missing");
					store.PageViews.Add(new Dictionary<string, string> { { "user_id", user.Id }, { "path", form["path"] }, { "object_id", form["object_id"] }, { "created_at", form["created_at"] } });
					return Api.Json(new Dictionary<string, object>(), 201);
				});
			});
		}
	}
}
