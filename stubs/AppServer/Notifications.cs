// Stand-in for the SDK's backend, in memory: notifications (Services/NotificationService.cs) — the
// device token (register, unregister: sent as POST with _method=put) and the notification messages
// (version 0.2: meta {version, id, resource, action} and the object), one by id. Other areas add a
// message for a user with Notifications.Push.
// It stands in for the push service as well: GET /notification/pushes hands the session user's messages
// not handed yet, as the texts a device's push receiver gets (RemoteNotificationAndroid.OnMessage), and
// marks them handed. No push goes out: the editor, where the SDK runs here, holds no push token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public class NotificationRecord
	{
		public string Id;
		public string UserId;
		public Dictionary<string, object> Message;
		public bool Pushed;
	}

	public class DeviceTokenRecord
	{
		public string Token;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
	}

	public partial class Store
	{
		public readonly List<NotificationRecord> NotificationMessages = new List<NotificationRecord>();
		/// <summary>User id → the device token registered for that user.</summary>
		public readonly Dictionary<string, DeviceTokenRecord> DeviceTokens = new Dictionary<string, DeviceTokenRecord>();
	}

	public static class Notifications
	{
		/// <summary>Adds a message for the user about the object (its JSON as the resource's parser reads it). Call inside store.Gate.</summary>
		public static void Push(Store store, string userId, string resource, string action, object obj)
		{
			string id = store.NewId();
			Dictionary<string, object> meta = new Dictionary<string, object> { { "version", 0.2 }, { "id", id }, { "resource", resource }, { "action", action } };
			store.NotificationMessages.Add(new NotificationRecord { Id = id, UserId = userId, Message = new Dictionary<string, object> { { "meta", meta }, { "object", obj } } });
		}

		static Dictionary<string, object> RegistryJson(DeviceTokenRecord t)
		{
			return new Dictionary<string, object> { { "created_at", Api.Time(t.CreatedAt) }, { "updated_at", Api.Time(t.UpdatedAt) }, { "type", "production" } };
		}

		public static void Map(WebApplication app, Store store)
		{
			// Register: token; the same token again keeps its first registration time.
			app.MapPut("/notification/token/register", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					string token = form["token"];
					if (string.IsNullOrEmpty(token)) return Api.BadRequest("token is required");
					DateTime now = DateTime.UtcNow;
					DeviceTokenRecord registered;
					if (!store.DeviceTokens.TryGetValue(me.Id, out registered) || registered.Token != token)
					{
						registered = new DeviceTokenRecord { Token = token, CreatedAt = now };
						store.DeviceTokens[me.Id] = registered;
					}
					registered.UpdatedAt = now;
					return Api.Json(RegistryJson(registered));
				});
			});

			// Unregister: the token registered for the user.
			app.MapPut("/notification/token/unregister", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					DeviceTokenRecord registered;
					if (!store.DeviceTokens.TryGetValue(me.Id, out registered) || registered.Token != form["token"]) return Api.NotFound("token");
					store.DeviceTokens.Remove(me.Id);
					return Social.Empty();
				});
			});

			app.MapGet("/notification/messages/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				NotificationRecord message = store.NotificationMessages.Find(n => n.Id == id && n.UserId == me.Id);
				if (message == null) return Api.NotFound("notification message");
				return Api.Json(message.Message);
			}));

			// The push service's part: the texts of the messages not handed yet, oldest first.
			app.MapGet("/notification/pushes", (HttpRequest request) => Social.AsUser(store, request, me => {
				List<NotificationRecord> pending = store.NotificationMessages.Where(n => n.UserId == me.Id && !n.Pushed).ToList();
				pending.ForEach(n => n.Pushed = true);
				return Api.Json(pending.Select(n => JsonSerializer.Serialize(n.Message)).ToList());
			}));
		}
	}
}
