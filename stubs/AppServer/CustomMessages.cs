// Stand-in for the SDK's backend, in memory: custom messages (Services/CustomMessageService.cs). A
// message to a channel: channel_name, action (letters), channelParams, params (JSON, answered as an
// object), subject, sound, apns_enabled, gcm_enabled. The list is the user's own, newest first;
// created_at (ISO 8601) keeps those sent at or after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class CustomMessages
	{
		/// <summary>A message as CustomMessage.ParseCustomMessageDictionary reads it; params only when they are a JSON object.</summary>
		static Dictionary<string, object> Json(CustomMessageRecord m)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", m.Id },
				{ "channel_name", m.ChannelName },
				{ "action", m.Action },
				{ "subject", m.Subject },
				{ "created_at", Api.Time(m.CreatedAt) }
			};
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(m.Params ?? string.Empty))
				{
					if (doc.RootElement.ValueKind == JsonValueKind.Object) d["params"] = doc.RootElement.Clone();
				}
			}
			catch (JsonException)
			{
			}
			return d;
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapPost("/custom_messages", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					string action = form["action"];
					if (string.IsNullOrEmpty(form["channel_name"]) || string.IsNullOrEmpty(action) || !action.All(char.IsAsciiLetter)) return Api.BadRequest("channel_name and action (letters) are required");
					CustomMessageRecord m = new CustomMessageRecord {
						Id = store.NewId(), UserId = me.Id, ChannelName = form["channel_name"], Action = action,
						ChannelParams = form["channelParams"], Params = form["params"], Subject = form["subject"], Sound = form["sound"],
						ApnsEnabled = form["apns_enabled"] == "true", GcmEnabled = form["gcm_enabled"] == "true", CreatedAt = DateTime.UtcNow
					};
					store.CustomMessages.Add(m);
					return Api.Json(Json(m), 201);
				});
			});

			app.MapGet("/custom_messages", (HttpRequest request) => Social.AsUser(store, request, me => {
				DateTime from = DateTime.MinValue;
				string createdAt = request.Query["created_at"];
				if (!string.IsNullOrEmpty(createdAt)) from = DateTimeOffset.Parse(createdAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcDateTime;
				List<CustomMessageRecord> mine = store.CustomMessages.Where(m => m.UserId == me.Id && m.CreatedAt >= from).OrderByDescending(m => long.Parse(m.Id)).ToList();
				return Api.List(request, "custom_messages", mine, Json);
			}));
		}
	}
}
