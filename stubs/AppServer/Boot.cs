// Stand-in for the SDK's backend, in memory: provisioning and what FAS fetches as it boots — the app's
// preference and skin set, the official user, one-time security tokens, and the ad host's sessions.
// Provisioning names this server as the API, SIP and upload host, so every later call comes here.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace AppServer
{
	public static class Boot
	{
		public static void Map(WebApplication app, Store store)
		{
			// FAS.ProvisioningEndPoint (UtilityService.GetProvisioning); "?environment=development" is accepted and changes nothing.
			app.MapGet("/provisioning", (HttpRequest request) => {
				string host = request.Host.Value;
				return Api.Json(new Dictionary<string, object> { { "api_host", host }, { "sip_host", host }, { "upload_host", host } });
			});

			// UtilityService.GetAppPreference: no session yet, the app id header names the app.
			app.MapGet("/app/preference", () => Seeded(store, "app_preference"));

			// UtilityService.GetSkin: the body is cached as it is and read by FASTheme.
			app.MapGet("/app/skin_set", (HttpRequest request) => Social.AsUser(store, request, me => Seeded(store, "skin_set")));

			// UserService.GetOfficialUser.
			app.MapGet("/users/csr", (HttpRequest request) => Social.AsUser(store, request, me => {
				UserRecord official;
				if (store.OfficialUserId == null || !store.Users.TryGetValue(store.OfficialUserId, out official)) return Api.NotFound("official user");
				return Api.Json(Users.Json(official, request, false));
			}));

			// SecurityService.GetOneTimeToken: a token for a signed request; signatures are not checked.
			app.MapPost("/security/tokens", (HttpRequest request) => Social.AsUser(store, request, me => Api.Json(new Dictionary<string, object> {
				{ "token", store.NewToken() },
				{ "expires_at", Api.Time(DateTime.UtcNow.AddMinutes(5)) }
			}, 201)));

			// AdvertisementService.GenerateSession, on the ad host (AdEndPointProduction / AdEndPointDevelopment).
			app.MapPost("/sessions", () => Api.Json(new Dictionary<string, object> { { "id", store.NewToken() } }, 201));
		}

		static IResult Seeded(Store store, string section)
		{
			JsonNode node;
			lock (store.Gate)
			{
				node = store.Seed[section];
				if (node == null) return Api.NotFound(section);
				return Api.Json(node);
			}
		}
	}
}
