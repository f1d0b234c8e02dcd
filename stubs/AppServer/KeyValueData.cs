// Stand-in for the SDK's backend, in memory: the user's key-value data (Services/KeyValueDataStorageService.cs).
// Set (POST /data, a JSON object {key: value, ...}; the answer is the same object), all data as a
// list of {key, value, created_at, updated_at} (query prefix), all keys, and remove one key (sent as
// POST with _method=delete; 404 when the key is not stored). Values are kept as the JSON they came as.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public class KeyValueRecord
	{
		public JsonElement Value;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
	}

	public partial class Store
	{
		/// <summary>User id → that user's keys (in ordinal order) and values.</summary>
		public readonly Dictionary<string, SortedDictionary<string, KeyValueRecord>> KeyValues = new Dictionary<string, SortedDictionary<string, KeyValueRecord>>();

		/// <summary>The user's key-value data, created empty on first use. Call inside Gate.</summary>
		public SortedDictionary<string, KeyValueRecord> KeyValuesOf(string userId)
		{
			SortedDictionary<string, KeyValueRecord> data;
			if (!KeyValues.TryGetValue(userId, out data))
			{
				data = new SortedDictionary<string, KeyValueRecord>(StringComparer.Ordinal);
				KeyValues[userId] = data;
			}
			return data;
		}
	}

	public static class KeyValueData
	{
		public const int KeyMaxLength = 100;

		public static void Map(WebApplication app, Store store)
		{
			app.MapPost("/data", async (HttpRequest request) => {
				string body = await new StreamReader(request.Body).ReadToEndAsync();
				JsonElement posted;
				try
				{
					posted = JsonDocument.Parse(body).RootElement.Clone();
				}
				catch (JsonException)
				{
					return Api.BadRequest("the body must be a JSON object");
				}
				if (posted.ValueKind != JsonValueKind.Object) return Api.BadRequest("the body must be a JSON object");
				return Social.AsUser(store, request, me => {
					if (posted.EnumerateObject().Any(p => p.Name.Length == 0 || p.Name.Length > KeyMaxLength)) return Api.BadRequest("a key has 1 to " + KeyMaxLength + " characters");
					SortedDictionary<string, KeyValueRecord> data = store.KeyValuesOf(me.Id);
					DateTime now = DateTime.UtcNow;
					foreach (JsonProperty p in posted.EnumerateObject())
					{
						KeyValueRecord record;
						if (!data.TryGetValue(p.Name, out record)) data[p.Name] = record = new KeyValueRecord { CreatedAt = now };
						record.Value = p.Value;
						record.UpdatedAt = now;
					}
					return Api.Json(posted, 201);
				});
			});

			app.MapGet("/data", (HttpRequest request) => Social.AsUser(store, request, me => {
				string prefix = request.Query["prefix"];
				return Api.Json(store.KeyValuesOf(me.Id).Where(kv => prefix == null || kv.Key.StartsWith(prefix, StringComparison.Ordinal)).Select(kv => new Dictionary<string, object> {
					{ "key", kv.Key }, { "value", kv.Value.Value }, { "created_at", Api.Time(kv.Value.CreatedAt) }, { "updated_at", Api.Time(kv.Value.UpdatedAt) }
				}).ToList());
			}));

			app.MapGet("/data/keys", (HttpRequest request) => Social.AsUser(store, request, me =>
				Api.Json(store.KeyValuesOf(me.Id).Keys.ToList())));

			app.MapDelete("/data/key/{key}", (string key, HttpRequest request) => Social.AsUser(store, request, me => {
				if (!store.KeyValuesOf(me.Id).Remove(key)) return Api.NotFound("key");
				return Social.Empty();
			}));
		}
	}
}
