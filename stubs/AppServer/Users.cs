// Stand-in for the SDK's backend, in memory: users (Services/UserService.cs). Sign-up, authenticate,
// the logged-in account (get, patch — sent as POST with _method=patch), user lookups and lists, SNS
// accounts, profile images. A user id the store does not know is taken in at authenticate with the
// token it brings: a device's saved user outlives this in-memory store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Users
	{
		public const int DefaultLifetime = 24 * 60 * 60;

		/// <summary>A user as User.ParseUserDictionary reads it; the token only for the user's own sign-up.</summary>
		public static Dictionary<string, object> Json(UserRecord u, HttpRequest request, bool withToken)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", u.Id },
				{ "name", u.Name },
				{ "description", u.Description },
				{ "user_code", u.UserCode },
				{ "official", u.Official },
				{ "created_at", Api.Time(u.CreatedAt) },
				{ "updated_at", Api.Time(u.UpdatedAt) },
				{ "launch_count", u.LaunchCount },
				{ "launch_time", u.LaunchTime }
			};
			if (u.ProfileImage != null) d["profile_image_url"] = Api.BaseUrl(request) + "/users/" + u.Id + "/profile_image";
			if (withToken) d["token"] = u.Token;
			return d;
		}

		static Dictionary<string, object> SnsJson(SnsAccountRecord s)
		{
			return new Dictionary<string, object> {
				{ "id", s.Id }, { "provider", s.Provider }, { "uid", s.Uid },
				{ "created_at", Api.Time(s.CreatedAt) }, { "updated_at", Api.Time(s.UpdatedAt) }
			};
		}

		static string DefaultName(Store store)
		{
			string name = (string)store.Seed["app_preference"]?["default_user_name"];
			return string.IsNullOrEmpty(name) ? "user" : name;
		}

		static bool NameTaken(Store store, string name, string exceptId)
		{
			return store.Users.Values.Any(u => u.Id != exceptId && u.Name == name);
		}

		static UserRecord NewUser(Store store, string id, string token, string name)
		{
			DateTime now = DateTime.UtcNow;
			UserRecord user = new UserRecord {
				Id = id, Token = token, Name = name, UserCode = store.NewToken().Substring(0, 8), CreatedAt = now, UpdatedAt = now
			};
			store.Users[id] = user;
			return user;
		}

		public static void Map(WebApplication app, Store store)
		{
			// Sign-up: name (the app's default when empty), description, name_uniqueness. A taken name
			// gets a number added, so every device can sign up under the default name.
			app.MapPost("/users", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				lock (store.Gate)
				{
					string name = form["name"];
					if (string.IsNullOrEmpty(name)) name = DefaultName(store);
					if (form["name_uniqueness"] == "true" && NameTaken(store, name, null))
					{
						int n = 2;
						while (NameTaken(store, name + n, null)) n++;
						name = name + n;
					}
					// A new id, not one taken in by a log-in of a user saved on a device.
					string id = store.NewId();
					while (store.Users.ContainsKey(id)) id = store.NewId();
					UserRecord user = NewUser(store, id, store.NewToken(), name);
					user.Description = form["description"].ToString();
					return Api.Json(Json(user, request, true), 201);
				}
			});

			// Log-in: user_id, user_token, lifetime (seconds), locale, system_version → a session token.
			app.MapPost("/account/authenticate", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				string id = form["user_id"];
				string token = form["user_token"];
				if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(token)) return Api.Error(401, 301, "login_failed", "user_id and user_token are required");
				lock (store.Gate)
				{
					UserRecord user;
					if (!store.Users.TryGetValue(id, out user)) user = NewUser(store, id, token, DefaultName(store));
					if (user.Token != token) return Api.Error(401, 301, "login_failed", "user_id or user_token is wrong");
					int lifetime;
					if (!int.TryParse(form["lifetime"], out lifetime) || lifetime <= 0) lifetime = DefaultLifetime;
					string session = store.NewToken();
					DateTime expires = DateTime.UtcNow.AddSeconds(lifetime);
					store.Sessions[session] = new SessionRecord { UserId = user.Id, ExpiresAt = expires };
					return Api.Json(new Dictionary<string, object> {
						{ "token", session },
						{ "expires_at", Api.Time(expires) },
						{ "user_agreement", new Dictionary<string, object> { { "status", "accepted" }, { "updated", false } } }
					}, 201);
				}
			});

			app.MapGet("/account/user", (HttpRequest request) => Social.AsUser(store, request, me =>
				Api.Json(Json(me, request, false))));

			// Account patch: name, description (name_uniqueness), launch_count, launch_time, profile_image (a file).
			app.MapMethods("/account/user", new[] { "PATCH", "PUT" }, async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				IFormFile image = form.Files.GetFile("profile_image");
				byte[] imageBytes = null;
				if (image != null)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						await image.CopyToAsync(ms);
						imageBytes = ms.ToArray();
					}
				}
				return Social.AsUser(store, request, me => {
					string name = form["name"];
					if (!string.IsNullOrEmpty(name))
					{
						if (form["name_uniqueness"] == "true" && NameTaken(store, name, me.Id)) return Api.Error(422, 402, "name_has_already_been_taken", "name has already been taken");
						me.Name = name;
					}
					if (form.ContainsKey("description")) me.Description = form["description"].ToString();
					long number;
					if (long.TryParse(form["launch_count"], out number)) me.LaunchCount = number;
					if (long.TryParse(form["launch_time"], out number)) me.LaunchTime = number;
					if (imageBytes != null) me.ProfileImage = imageBytes;
					me.UpdatedAt = DateTime.UtcNow;
					return Api.Json(Json(me, request, false));
				});
			});

			app.MapGet("/users/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				UserRecord user;
				if (!store.Users.TryGetValue(id, out user)) return Api.NotFound("user");
				return Api.Json(Json(user, request, false));
			}));

			// Profile images are fetched by URL without a session, as image loaders do.
			app.MapGet("/users/{id}/profile_image", (string id) => {
				lock (store.Gate)
				{
					UserRecord user;
					if (!store.Users.TryGetValue(id, out user) || user.ProfileImage == null) return Api.NotFound("profile image");
					return Results.Bytes(user.ProfileImage, "image/png");
				}
			});

			// User lists: sns[provider]+sns[uid], query (plain text: a part of the name; or
			// {"where":[{"column","operator":"like","value":"ab%"}]}), page.
			app.MapGet("/users", (HttpRequest request) => Social.AsUser(store, request, me => {
				IEnumerable<UserRecord> found = store.Users.Values;
				string provider = request.Query["sns[provider]"];
				string uid = request.Query["sns[uid]"];
				if (!string.IsNullOrEmpty(provider) || !string.IsNullOrEmpty(uid))
				{
					found = found.Where(u => u.SnsAccounts.Any(s => s.Provider == provider && s.Uid == uid));
				}
				string query = request.Query["query"];
				if (!string.IsNullOrEmpty(query)) found = found.Where(Matcher(query));
				return Api.List(request, "users", found.OrderBy(u => u.CreatedAt).ToList(), u => Json(u, request, false));
			}));

			app.MapGet("/account/sns_accounts", (HttpRequest request) => Social.AsUser(store, request, me =>
				Api.Json(me.SnsAccounts.Select(SnsJson).ToList())));

			app.MapPost("/account/sns_accounts", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return Social.AsUser(store, request, me => {
					if (string.IsNullOrEmpty(form["uid"]) || string.IsNullOrEmpty(form["provider"])) return Api.BadRequest("uid and provider are required");
					DateTime now = DateTime.UtcNow;
					SnsAccountRecord sns = new SnsAccountRecord { Id = store.NewId(), Provider = form["provider"], Uid = form["uid"], CreatedAt = now, UpdatedAt = now };
					me.SnsAccounts.Add(sns);
					return Api.Json(SnsJson(sns), 201);
				});
			});

			app.MapDelete("/account/sns_accounts/{id}", (string id, HttpRequest request) => Social.AsUser(store, request, me => {
				if (me.SnsAccounts.RemoveAll(s => s.Id == id) == 0) return Api.NotFound("sns account");
				return Social.Empty();
			}));
		}

		/// <summary>The user filter of a query: "like" conditions on a column (name or description), else a part of the name.</summary>
		static Func<UserRecord, bool> Matcher(string query)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(query))
				{
					List<Func<UserRecord, bool>> tests = new List<Func<UserRecord, bool>>();
					foreach (JsonElement cond in doc.RootElement.GetProperty("where").EnumerateArray())
					{
						string column = cond.GetProperty("column").GetString();
						string pattern = cond.GetProperty("value").GetString() ?? string.Empty;
						Func<UserRecord, string> field = column == "description" ? (Func<UserRecord, string>)(u => u.Description) : u => u.Name;
						tests.Add(u => Like(field(u) ?? string.Empty, pattern));
					}
					return u => tests.All(t => t(u));
				}
			}
			catch (Exception)
			{
				return u => u.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>SQL LIKE with % only (no case): "ab%" is a prefix, "%ab%" a part.</summary>
		static bool Like(string text, string pattern)
		{
			string[] parts = pattern.Split('%');
			int at = 0;
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (i == 0)
				{
					if (!text.StartsWith(part, StringComparison.OrdinalIgnoreCase)) return false;
					at = part.Length;
					continue;
				}
				if (i == parts.Length - 1 && part.Length > 0)
				{
					return text.Length - part.Length >= at && text.EndsWith(part, StringComparison.OrdinalIgnoreCase);
				}
				int found = text.IndexOf(part, at, StringComparison.OrdinalIgnoreCase);
				if (found < 0) return false;
				at = found + part.Length;
			}
			return parts.Length > 1 || at == text.Length;
		}
	}
}
