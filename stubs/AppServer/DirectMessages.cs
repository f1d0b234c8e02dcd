// Stand-in for the SDK's backend, in memory: direct messages (Services/DirectMessageService.cs). They
// come from the app's developer: the seed's "direct_messages" section (id, subject, text, created_at),
// the same for every user; what is kept is which of them each user has read. Newest first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class DirectMessages
	{
		static List<JsonNode> Seeded(Store store)
		{
			JsonArray seeded = store.Seed["direct_messages"] as JsonArray;
			return seeded == null ? new List<JsonNode>() : seeded.OrderByDescending(m => DateTime.Parse((string)m["created_at"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)).ToList();
		}

		static HashSet<string> ReadBy(Store store, string userId)
		{
			HashSet<string> read;
			if (!store.DirectMessagesRead.TryGetValue(userId, out read))
			{
				read = new HashSet<string>();
				store.DirectMessagesRead[userId] = read;
			}
			return read;
		}

		/// <summary>A message as DirectMessage.ParseDirectMessageDictionary reads it, with the user's unread mark.</summary>
		static Dictionary<string, object> Json(Store store, JsonNode m, string userId)
		{
			return new Dictionary<string, object> {
				{ "id", (string)m["id"] },
				{ "subject", (string)m["subject"] },
				{ "text", (string)m["text"] },
				{ "created_at", (string)m["created_at"] },
				{ "unread", !ReadBy(store, userId).Contains((string)m["id"]) }
			};
		}

		public static void Map(WebApplication app, Store store)
		{
			// unread=true: only those the user has not read; page.
			app.MapGet("/direct_messages", (HttpRequest request) => Social.AsUser(store, request, me => {
				bool unreadOnly = request.Query["unread"] == "true";
				List<JsonNode> found = Seeded(store).Where(m => !unreadOnly || !ReadBy(store, me.Id).Contains((string)m["id"])).ToList();
				return Api.List(request, "messages", found, m => Json(store, m, me.Id));
			}));

			app.MapGet("/direct_messages/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				JsonNode m = Seeded(store).Find(x => (string)x["id"] == id);
				return m == null ? Api.NotFound("direct message") : Api.Json(Json(store, m, me.Id));
			}));

			app.MapPut("/direct_messages/read", (HttpRequest request) => Social.AsUser(store, request, me => {
				ReadBy(store, me.Id).UnionWith(Seeded(store).Select(m => (string)m["id"]));
				return Social.Empty();
			}));
		}
	}
}
