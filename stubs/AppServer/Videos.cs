// Stand-in for the SDK's backend, in memory: videos (Services/VideoService.cs, the app's and the ad
// host's video lists). The upload goes to the upload host that provisioning names (this server) as a
// multipart form (title, data); the file is kept and served back at the video's URL without a session,
// as DownloadVideo fetches it. Like, unlike and the playback count come as POST with _method=put;
// delete with _method=delete, and a deleted video is listed among the deleted resources. The seed's
// "media.videos" are the official user's. YouTube's upload host (VideoService.YoutubeUploadHost) is
// a sign-in service: its stand-in takes any bearer token and keeps what is sent; GET on the same path
// lists the uploads, for checking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Videos
	{
		/// <summary>A video as Video.ParseVideoDictionary reads it; like tells whether the viewer likes it.</summary>
		public static Dictionary<string, object> Json(Store store, VideoRecord v, HttpRequest request, UserRecord viewer)
		{
			string url = Api.BaseUrl(request) + "/videos/" + v.Id;
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", v.Id },
				{ "title", v.Title },
				{ "bytesize", (long)v.Data.Length },
				{ "url", url + "/file" },
				{ "web_url", url },
				{ "created_at", Api.Time(v.CreatedAt) },
				{ "playback_count", v.PlaybackCount },
				{ "likes_count", (long)v.Likers.Count },
				{ "like", viewer != null && v.Likers.Contains(viewer.Id) },
				{ "app", Media.AppJson(store, request, v.AppId) }
			};
			UserRecord owner;
			if (store.Users.TryGetValue(v.UserId, out owner)) d["user"] = Users.Json(owner, request, false);
			return d;
		}

		/// <summary>The videos, the newest first.</summary>
		static List<VideoRecord> Newest(Store store, Func<VideoRecord, bool> which)
		{
			return Enumerable.Reverse(store.Videos).Where(which).ToList();
		}

		static bool Matches(VideoRecord v, string query)
		{
			return string.IsNullOrEmpty(query) || v.Title.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static void Map(WebApplication app, Store store)
		{
			lock (store.Gate)
			{
				foreach (JsonObject seeded in Media.Seeded(store, "videos"))
				{
					store.Videos.Add(new VideoRecord {
						Id = (string)seeded["id"],
						Title = (string)seeded["title"] ?? string.Empty,
						UserId = (string)seeded["user_id"] ?? store.OfficialUserId,
						AppId = (string)seeded["app_id"],
						CreatedAt = DateTime.UtcNow
					});
				}
			}

			app.MapGet("/videos", (HttpRequest request) => List(store, request, v => Matches(v, request.Query["query"]), false));
			app.MapGet("/account/videos", (HttpRequest request) => List(store, request, null, true));
			app.MapGet("/apps/{appId}/videos", (HttpRequest request, string appId) => List(store, request, v => v.AppId == appId && Matches(v, request.Query["query"]), false));
			app.MapGet("/advertisement/videos", (HttpRequest request) => Social.AsUser(store, request, viewer =>
				Api.List(request, "videos", Media.Count(request, Newest(store, v => true)), v => Json(store, v, request, viewer))));

			// The upload host: title and the file as "data".
			app.MapPost("/videos", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				IFormFile file = form.Files["data"];
				return Social.AsUser(store, request, user => {
					if (file == null) return Api.BadRequest("data is missing");
					VideoRecord video = new VideoRecord {
						Id = store.NewId(),
						Title = form["title"].ToString(),
						UserId = user.Id,
						AppId = request.Headers["X-Cyvanix-Application-Id"],
						Data = Read(file),
						CreatedAt = DateTime.UtcNow
					};
					store.Videos.Add(video);
					return Api.Json(Json(store, video, request, user), 201);
				});
			});

			app.MapGet("/videos/{id}", (HttpRequest request, string id) => {
				lock (store.Gate)
				{
					VideoRecord video = store.Videos.Find(v => v.Id == id);
					return video == null ? Api.NotFound("video") : Api.Json(Json(store, video, request, Api.SessionUser(request, store)));
				}
			});

			// The video file, without a session (DownloadVideo and the player fetch it as it is).
			app.MapGet("/videos/{id}/file", (string id) => {
				lock (store.Gate)
				{
					VideoRecord video = store.Videos.Find(v => v.Id == id);
					return video == null ? Api.NotFound("video") : Results.Bytes(video.Data, "video/mp4");
				}
			});

			app.MapDelete("/videos/{id}", (HttpRequest request, string id) => Social.AsUser(store, request, user => {
				VideoRecord video = store.Videos.Find(v => v.Id == id);
				if (video == null) return Api.NotFound("video");
				if (video.UserId != user.Id) return Social.Forbidden("the video is another user's");
				store.Videos.Remove(video);
				store.DeletedResources.Add(new Dictionary<string, object> { { "resource_type", "video" }, { "resource_id", id }, { "deleted_at", DateTime.UtcNow } });
				return Social.Empty();
			}));

			app.MapPut("/videos/{id}/{action}", (HttpRequest request, string id, string action) => Social.AsUser(store, request, user => {
				VideoRecord video = store.Videos.Find(v => v.Id == id);
				if (video == null) return Api.NotFound("video");
				if (action == "like") video.Likers.Add(user.Id);
				else if (action == "unlike") video.Likers.Remove(user.Id);
				else if (action == "increment_playback_count") video.PlaybackCount++;
				else return Api.NotFound(action);
				return Api.Json(Json(store, video, request, user));
			}));

			// YouTube's upload host (?part=status,snippet): the snippet part is URI-escaped JSON.
			app.MapPost("/upload/youtube/v3/videos", async (HttpRequest request) => {
				string auth = request.Headers["Authorization"];
				if (string.IsNullOrEmpty(auth) || !auth.StartsWith("Bearer ") || auth.Length == "Bearer ".Length)
				{
					return Api.Json(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", 401 }, { "message", "Login Required" } } } }, 401);
				}
				IFormCollection form = await Api.Form(request);
				IFormFile snippetPart = form.Files["snippet"];
				IFormFile file = form.Files["file"];
				if (snippetPart == null || file == null) return Api.Json(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", 400 }, { "message", "Media and metadata are required" } } } }, 400);
				JsonNode meta = JsonNode.Parse(Uri.UnescapeDataString(System.Text.Encoding.ASCII.GetString(Read(snippetPart))));
				lock (store.Gate)
				{
					Dictionary<string, object> upload = new Dictionary<string, object> {
						{ "kind", "youtube#video" },
						{ "id", "yt" + store.NewId() },
						{ "snippet", new Dictionary<string, object> { { "title", (string)meta["snippet"]?["title"] }, { "description", (string)meta["snippet"]?["description"] } } },
						{ "status", new Dictionary<string, object> { { "privacyStatus", (string)meta["status"]?["privacyStatus"] } } },
						{ "bytes", (long)file.Length }
					};
					store.YoutubeUploads.Add(upload);
					return Api.Json(upload);
				}
			});
			app.MapGet("/upload/youtube/v3/videos", () => {
				lock (store.Gate)
				{
					return Api.Json(new Dictionary<string, object> { { "items", store.YoutubeUploads.ToList() } });
				}
			});
		}

		static IResult List(Store store, HttpRequest request, Func<VideoRecord, bool> which, bool own)
		{
			return Social.AsUser(store, request, viewer => {
				List<VideoRecord> videos = Newest(store, v => own ? v.UserId == viewer.Id : which(v));
				return Api.List(request, "videos", videos, v => Json(store, v, request, viewer));
			});
		}

		static byte[] Read(IFormFile file)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				file.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
