// Stand-in for the SDK's backend, in memory: stickers (Services/StickerService.cs), from the seed's
// "sticker_sets" (id, name, url, stickers: [{id, name, url}]). The sets with their stickers (page),
// one set, one sticker with the id of its set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Stickers
	{
		static List<JsonNode> Sets(Store store)
		{
			JsonArray sets = store.Seed["sticker_sets"] as JsonArray;
			return sets == null ? new List<JsonNode>() : sets.ToList();
		}

		static Dictionary<string, object> StickerJson(JsonNode sticker, JsonNode set)
		{
			return new Dictionary<string, object> {
				{ "id", (string)sticker["id"] }, { "name", (string)sticker["name"] }, { "url", (string)sticker["url"] }, { "sticker_set_id", (string)set["id"] }
			};
		}

		static Dictionary<string, object> SetJson(JsonNode set)
		{
			return new Dictionary<string, object> {
				{ "id", (string)set["id"] }, { "name", (string)set["name"] }, { "url", (string)set["url"] },
				{ "stickers", set["stickers"].AsArray().Select(s => StickerJson(s, set)).ToList() }
			};
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/sticker_sets", (HttpRequest request) => Social.AsUser(store, request, me =>
				Api.List(request, "sticker_sets", Sets(store), s => SetJson(s))));

			app.MapGet("/sticker_sets/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				JsonNode set = Sets(store).Find(s => (string)s["id"] == id);
				return set == null ? Api.NotFound("sticker set") : Api.Json(SetJson(set));
			}));

			app.MapGet("/stickers/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				foreach (JsonNode set in Sets(store))
				{
					JsonNode sticker = set["stickers"].AsArray().FirstOrDefault(s => (string)s["id"] == id);
					if (sticker != null) return Api.Json(StickerJson(sticker, set));
				}
				return Api.NotFound("sticker");
			}));
		}
	}
}
