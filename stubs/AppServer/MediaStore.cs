// Stand-in for the SDK's backend, in memory: the records of the media areas — uploaded videos, the
// uploads to the YouTube stand-in, the ad reports, the users' answers to the user agreement, page
// views and deleted resources — and what they share: the seed's "media" section (apps, threads,
// events, creatives, the user agreement) as the parsers read it, and blank PNG images by size for the
// creatives' banners and icons. Lock Store.Gate around every use.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public class VideoRecord
	{
		public string Id;
		public string Title = string.Empty;
		public string UserId;
		public string AppId;
		public byte[] Data = new byte[0];
		public DateTime CreatedAt;
		public long PlaybackCount;
		public HashSet<string> Likers = new HashSet<string>();
	}

	public partial class Store
	{
		/// <summary>Uploaded videos, the newest last.</summary>
		public readonly List<VideoRecord> Videos = new List<VideoRecord>();
		/// <summary>Uploads to the YouTube stand-in: id, title, description, privacy status, byte size.</summary>
		public readonly List<Dictionary<string, object>> YoutubeUploads = new List<Dictionary<string, object>>();
		/// <summary>Reports on creatives (listed, played, app_detail, converted): creative_id, kind, session_id, reported_at.</summary>
		public readonly List<Dictionary<string, object>> CreativeReports = new List<Dictionary<string, object>>();
		/// <summary>User id → "accepted" or "declined".</summary>
		public readonly Dictionary<string, string> UserAgreements = new Dictionary<string, string>();
		/// <summary>Page views: user_id, path, object_id, created_at.</summary>
		public readonly List<Dictionary<string, string>> PageViews = new List<Dictionary<string, string>>();
		/// <summary>Deleted resources as DeletedResource reads them: resource_type, resource_id, deleted_at (DateTime, UTC).</summary>
		public readonly List<Dictionary<string, object>> DeletedResources = new List<Dictionary<string, object>>();
	}

	public static class Media
	{
		/// <summary>A list of the seed's "media" section (apps, threads, events, creatives).</summary>
		public static List<JsonObject> Seeded(Store store, string list)
		{
			JsonArray items = store.Seed["media"]?[list] as JsonArray;
			return items == null ? new List<JsonObject>() : items.Select(n => n.AsObject()).ToList();
		}

		public static JsonObject Find(Store store, string list, string id)
		{
			return Seeded(store, list).FirstOrDefault(o => (string)o["id"] == id);
		}

		/// <summary>A seeded URL that starts with "/" is on this server.</summary>
		public static string Url(HttpRequest request, string url)
		{
			return url != null && url.StartsWith("/") ? Api.BaseUrl(request) + url : url;
		}

		/// <summary>An app as App.ParseAdAppDict reads it; an app the seed does not hold is given by its id.</summary>
		public static JsonObject AppJson(Store store, HttpRequest request, string appId)
		{
			JsonObject app = (JsonObject)Find(store, "apps", appId)?.DeepClone() ?? new JsonObject { ["id"] = appId };
			foreach (string key in new[] { "icon_url", "banner_image_url" })
			{
				if (app[key] != null) app[key] = Url(request, (string)app[key]);
			}
			return app;
		}

		/// <summary>A seeded thread or event with its app, as Thread.ParserThreadDictionary and GameEvent.ParseEventDict read them.</summary>
		public static JsonObject WithApp(Store store, HttpRequest request, JsonObject item)
		{
			JsonObject json = (JsonObject)item.DeepClone();
			json.Remove("app_id");
			if (item["app_id"] != null) json["app"] = AppJson(store, request, (string)item["app_id"]);
			foreach (string key in new[] { "image_url", "image_large_url" })
			{
				if (json[key] != null) json[key] = Url(request, (string)json[key]);
			}
			return json;
		}

		/// <summary>The first count items (all when count is missing), for the ad lists.</summary>
		public static List<T> Count<T>(HttpRequest request, List<T> all)
		{
			int count = Api.QueryInt(request, "count", all.Count);
			return all.Take(Math.Max(0, count)).ToList();
		}

		public static void Map(WebApplication app, Store store)
		{
			// The seed's images: a blank PNG of the size its name gives, e.g. /ad_images/640x100.png.
			app.MapGet("/ad_images/{size}.png", (string size) => {
				string[] wh = size.Split('x');
				int w, h;
				if (wh.Length != 2 || !int.TryParse(wh[0], out w) || !int.TryParse(wh[1], out h) || w < 1 || h < 1 || w * h > 4096 * 4096) return Api.NotFound("image");
				return Results.Bytes(Png(w, h), "image/png");
			});
		}

		/// <summary>A white RGB PNG of the size.</summary>
		static byte[] Png(int width, int height)
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				byte[] row = Enumerable.Repeat((byte)255, 1 + width * 3).ToArray();
				row[0] = 0;
				for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			Put(header, 0, (uint)width);
			Put(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 2;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			byte[] number = new byte[4];
			Put(number, 0, (uint)data.Length);
			s.Write(number, 0, 4);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			Put(number, 0, crc ^ 0xFFFFFFFFu);
			s.Write(number, 0, 4);
		}

		static void Put(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}
	}
}
