// Stand-in for the SDK's backend, in memory: the answer helper shared by every area. JSON answers,
// lists with the meta the SDK's ListMeta reads (total_count, total_pages, current_page, per_page,
// next_page), error answers in the shape Error.ParseJson reads ({"error", "code" as a string,
// "message"}), paging, form reading, times, and the session's user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Api
	{
		public const string SessionHeader = "X-Cyvanix-Session-Token";
		public const int DefaultPerPage = 20;

		public static IResult Json(object value, int status = 200)
		{
			return Results.Text(JsonSerializer.Serialize(value), "application/json; charset=utf-8", Encoding.UTF8, status);
		}

		/// <summary>An error answer: HTTP status, the SDK's error code (Models/Error.cs ErrorCode), a type word and a message.</summary>
		public static IResult Error(int status, int code, string type, string message)
		{
			return Json(new Dictionary<string, object> { { "error", type }, { "code", code.ToString(CultureInfo.InvariantCulture) }, { "message", message } }, status);
		}

		public static IResult NotFound(string what)
		{
			return Error(404, 404, "not_found", what + " not found");
		}

		/// <summary>No live session: code 100 (NotAuthorized) makes the SDK log in again.</summary>
		public static IResult NotAuthorized()
		{
			return Error(401, 100, "not_authorized", "session token is missing or expired");
		}

		public static IResult BadRequest(string message)
		{
			return Error(400, 400, "bad_request", message);
		}

		/// <summary>One page of a list under the given key, with its meta. Query: page (from 1), per_page.</summary>
		public static IResult List<T>(HttpRequest request, string key, IList<T> all, Func<T, object> toJson)
		{
			int page = Page(request);
			int perPage = QueryInt(request, "per_page", DefaultPerPage);
			if (perPage < 1) perPage = DefaultPerPage;
			int totalPages = (all.Count + perPage - 1) / perPage;
			Dictionary<string, object> meta = new Dictionary<string, object> {
				{ "total_count", all.Count },
				{ "total_pages", totalPages },
				{ "current_page", page },
				{ "per_page", perPage },
				{ "next_page", page < totalPages ? (object)(page + 1) : null }
			};
			List<object> items = all.Skip((page - 1) * perPage).Take(perPage).Select(toJson).ToList();
			return Json(new Dictionary<string, object> { { "meta", meta }, { key, items } });
		}

		public static int Page(HttpRequest request)
		{
			int page = QueryInt(request, "page", 1);
			return page < 1 ? 1 : page;
		}

		public static int QueryInt(HttpRequest request, string name, int fallback)
		{
			int value;
			return int.TryParse(request.Query[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		/// <summary>The posted form (url-encoded or multipart), or an empty one.</summary>
		public static async Task<IFormCollection> Form(HttpRequest request)
		{
			return request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
		}

		/// <summary>UTC, to the second, as the SDK's DateTime.Parse reads it.</summary>
		public static string Time(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}

		/// <summary>This server's base URL as the client reached it.</summary>
		public static string BaseUrl(HttpRequest request)
		{
			return "https://" + request.Host.Value;
		}

		/// <summary>The user of the request's session token, or null. Call inside store.Gate.</summary>
		public static UserRecord SessionUser(HttpRequest request, Store store)
		{
			return store.UserBySession(request.Headers[SessionHeader]);
		}
	}
}
