// Stand-in for the SDK's backend, in memory: the images posted with forum threads and comments and
// with group messages (the multipart "image" file). They are kept as posted and served by URL without
// a session, as image loaders fetch them; the thumbnail URL serves the same file.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class SocialImages
	{
		/// <summary>The posted "image" file kept as a new image; its id, or null when none was posted.</summary>
		public static async Task<string> Keep(Store store, IFormCollection form)
		{
			IFormFile file = form.Files.GetFile("image");
			if (file == null) return null;
			byte[] bytes;
			using (MemoryStream ms = new MemoryStream())
			{
				await file.CopyToAsync(ms);
				bytes = ms.ToArray();
			}
			lock (store.Gate)
			{
				ImageRecord image = new ImageRecord { Id = store.NewId(), Bytes = bytes, ContentType = string.IsNullOrEmpty(file.ContentType) || file.ContentType == "application/octet-stream" ? "image/png" : file.ContentType };
				store.Images[image.Id] = image;
				return image.Id;
			}
		}

		/// <summary>Adds image_url and image_thumbnail_url for the image, if there is one.</summary>
		public static void AddUrls(Dictionary<string, object> d, HttpRequest request, string imageId)
		{
			if (imageId == null) return;
			string url = Api.BaseUrl(request) + "/social/images/" + imageId;
			d["image_url"] = url;
			d["image_thumbnail_url"] = url + "?size=thumbnail";
		}

		public static void Map(WebApplication app, Store store)
		{
			app.MapGet("/social/images/{id}", (string id) => {
				lock (store.Gate)
				{
					ImageRecord image;
					if (!store.Images.TryGetValue(id, out image)) return Api.NotFound("image");
					return Results.Bytes(image.Bytes, image.ContentType);
				}
			});
		}
	}
}
