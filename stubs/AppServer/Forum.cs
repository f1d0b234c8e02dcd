// Stand-in for the SDK's backend, in memory: the forum (Services/ForumService.cs). Threads are started
// with their first comment (text, an image file or a video id) and listed by latest comment; comments
// carry their order in the thread; likes, subscriptions, reports and each user's read and opened marks
// are kept. PUT and DELETE come as POST with _method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
	public static class Forum
	{
		/// <summary>A comment as Comment.ParseJsonDictionary reads it, with its order in the thread.</summary>
		static Dictionary<string, object> CommentJson(Store store, ThreadRecord t, CommentRecord c, string viewer, HttpRequest request)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", c.Id },
				{ "text", c.Text },
				{ "thread_id", c.ThreadId },
				{ "created_at", Api.Time(c.CreatedAt) },
				{ "updated_at", Api.Time(c.UpdatedAt) },
				{ "likes_count", c.Likes.Count },
				{ "like", c.Likes.Contains(viewer) },
				{ "order", t.Comments.IndexOf(c) + 1 },
				{ "user", Social.UserJson(store, c.UserId, request) }
			};
			SocialImages.AddUrls(d, request, c.ImageId);
			if (c.VideoId != null)
			{
				d["video"] = Social.VideoJson(store, c.VideoId, request, viewer);
				d["video_status"] = "ready";
			}
			return d;
		}

		static bool Unopened(ThreadRecord t, string viewer)
		{
			int opened;
			return t.Subscribers.Contains(viewer) && t.Comments.Count > (t.Opened.TryGetValue(viewer, out opened) ? opened : 0);
		}

		/// <summary>A thread as Thread.ParserThreadDictionary reads it, seen by the viewer; "comment" is its first comment.</summary>
		static Dictionary<string, object> ThreadJson(Store store, ThreadRecord t, string viewer, HttpRequest request)
		{
			Dictionary<string, object> d = new Dictionary<string, object> {
				{ "id", t.Id },
				{ "title", t.Title },
				{ "created_at", Api.Time(t.CreatedAt) },
				{ "updated_at", Api.Time(t.UpdatedAt) },
				{ "latest_comment_at", Api.Time(t.Comments.Count > 0 ? t.Comments.Last().CreatedAt : t.CreatedAt) },
				{ "comments_count", t.Comments.Count },
				{ "subscribers_count", t.Subscribers.Count },
				{ "subscribed", t.Subscribers.Contains(viewer) },
				{ "commentable", true },
				{ "unopened", Unopened(t, viewer) },
				{ "user", Social.UserJson(store, t.UserId, request) }
			};
			if (t.Comments.Count > 0) d["comment"] = CommentJson(store, t, t.Comments[0], viewer, request);
			string read;
			CommentRecord last = t.LastRead.TryGetValue(viewer, out read) ? t.Comments.Find(c => c.Id == read) : null;
			if (last != null)
			{
				d["last_read_comment_id"] = last.Id;
				d["last_read_comment_order"] = t.Comments.IndexOf(last) + 1;
			}
			return d;
		}

		/// <summary>The newest activity first: a thread's last comment, else its start.</summary>
		static long Activity(ThreadRecord t)
		{
			return long.Parse(t.Comments.Count > 0 ? t.Comments.Last().Id : t.Id);
		}

		/// <summary>The thread filter of a query: {"where":[{"column":"subscribe"|"unopened","value":true}]}, else a part of a title or comment.</summary>
		static Func<ThreadRecord, bool> ThreadMatcher(string query, string viewer)
		{
			if (string.IsNullOrEmpty(query)) return t => true;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(query))
				{
					List<Func<ThreadRecord, bool>> tests = new List<Func<ThreadRecord, bool>>();
					foreach (JsonElement cond in doc.RootElement.GetProperty("where").EnumerateArray())
					{
						string column = cond.GetProperty("column").GetString();
						bool value = cond.GetProperty("value").GetBoolean();
						if (column == "subscribe") tests.Add(t => t.Subscribers.Contains(viewer) == value);
						else if (column == "unopened") tests.Add(t => Unopened(t, viewer) == value);
					}
					return t => tests.All(test => test(t));
				}
			}
			catch (Exception)
			{
				return t => Contains(t.Title, query) || t.Comments.Any(c => Contains(c.Text, query));
			}
		}

		public static bool Contains(string text, string part)
		{
			return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		static ThreadRecord FindThread(Store store, string id)
		{
			return store.Threads.Find(t => t.Id == id);
		}

		static CommentRecord FindComment(Store store, string id, out ThreadRecord thread)
		{
			foreach (ThreadRecord t in store.Threads)
			{
				CommentRecord c = t.Comments.Find(x => x.Id == id);
				if (c != null)
				{
					thread = t;
					return c;
				}
			}
			thread = null;
			return null;
		}

		/// <summary>A thread's answer after a change by the viewer, or 404.</summary>
		static IResult OnThread(Store store, HttpRequest request, string id, Func<ThreadRecord, UserRecord, IResult> change)
		{
			return Social.AsUser(store, request, me => {
				ThreadRecord t = FindThread(store, id);
				return t == null ? Api.NotFound("thread") : change(t, me);
			});
		}

		static IResult OnComment(Store store, HttpRequest request, string id, Func<ThreadRecord, CommentRecord, UserRecord, IResult> change)
		{
			return Social.AsUser(store, request, me => {
				ThreadRecord t;
				CommentRecord c = FindComment(store, id, out t);
				return c == null ? Api.NotFound("comment") : change(t, c, me);
			});
		}

		static CommentRecord NewComment(Store store, ThreadRecord t, UserRecord me, IFormCollection form, string imageId)
		{
			DateTime now = DateTime.UtcNow;
			CommentRecord c = new CommentRecord {
				Id = store.NewId(), ThreadId = t.Id, UserId = me.Id, Text = form["text"], ImageId = imageId,
				VideoId = string.IsNullOrEmpty(form["video_id"]) ? null : form["video_id"].ToString(), CreatedAt = now, UpdatedAt = now
			};
			t.Comments.Add(c);
			t.UpdatedAt = now;
			t.Opened[me.Id] = t.Comments.Count;
			return c;
		}

		public static void Map(WebApplication app, Store store)
		{
			// Thread lists: page, query (a part of a title or comment, or the subscribe/unopened filter).
			app.MapGet("/forum/threads", (HttpRequest request) => Social.AsUser(store, request, me => {
				Func<ThreadRecord, bool> match = ThreadMatcher(request.Query["query"], me.Id);
				List<ThreadRecord> found = store.Threads.Where(match).OrderByDescending(Activity).ToList();
				return Api.List(request, "threads", found, t => ThreadJson(store, t, me.Id, request));
			}));

			// A new thread: title, text, image (a file) or video_id; its starter subscribes to it.
			app.MapPost("/forum/threads", async (HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				string imageId = await SocialImages.Keep(store, form);
				return Social.AsUser(store, request, me => {
					if (!Social.KnownVideo(store, form["video_id"])) return Api.NotFound("video");
					DateTime now = DateTime.UtcNow;
					ThreadRecord t = new ThreadRecord { Id = store.NewId(), Title = form["title"].ToString(), UserId = me.Id, CreatedAt = now, UpdatedAt = now };
					t.Subscribers.Add(me.Id);
					NewComment(store, t, me, form, imageId);
					store.Threads.Add(t);
					return Api.Json(ThreadJson(store, t, me.Id, request), 201);
				});
			});

			app.MapGet("/forum/threads/{id}", (string id, HttpRequest request) =>
				OnThread(store, request, id, (t, me) => Api.Json(ThreadJson(store, t, me.Id, request))));

			app.MapPut("/forum/threads/{id}", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return OnThread(store, request, id, (t, me) => {
					if (t.UserId != me.Id) return Social.Forbidden("only the thread's starter edits it");
					t.Title = form["title"];
					t.UpdatedAt = DateTime.UtcNow;
					return Api.Json(ThreadJson(store, t, me.Id, request));
				});
			});

			app.MapDelete("/forum/threads/{id}", (string id, HttpRequest request) => OnThread(store, request, id, (t, me) => {
				if (t.UserId != me.Id) return Social.Forbidden("only the thread's starter deletes it");
				store.Threads.Remove(t);
				return Social.Empty();
			}));

			app.MapPut("/forum/threads/{id}/subscribe", (string id, HttpRequest request) => OnThread(store, request, id, (t, me) => {
				t.Subscribers.Add(me.Id);
				return Api.Json(ThreadJson(store, t, me.Id, request));
			}));

			app.MapPut("/forum/threads/{id}/unsubscribe", (string id, HttpRequest request) => OnThread(store, request, id, (t, me) => {
				t.Subscribers.Remove(me.Id);
				return Social.Empty();
			}));

			// A thread's like is its first comment's.
			app.MapPut("/forum/threads/{id}/like", (string id, HttpRequest request) => OnThread(store, request, id, (t, me) => {
				t.Comments[0].Likes.Add(me.Id);
				return Api.Json(ThreadJson(store, t, me.Id, request));
			}));

			app.MapPut("/forum/threads/{id}/unlike", (string id, HttpRequest request) => OnThread(store, request, id, (t, me) => {
				t.Comments[0].Likes.Remove(me.Id);
				return Social.Empty();
			}));

			// A thread's comments, oldest first, with their order.
			app.MapGet("/forum/threads/{id}/comments", (string id, HttpRequest request) => OnThread(store, request, id, (t, me) =>
				Api.List(request, "comments", t.Comments, c => CommentJson(store, t, c, me.Id, request))));

			app.MapPost("/forum/threads/{id}/comments", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				string imageId = await SocialImages.Keep(store, form);
				return OnThread(store, request, id, (t, me) => Social.KnownVideo(store, form["video_id"])
					? Api.Json(CommentJson(store, t, NewComment(store, t, me, form, imageId), me.Id, request), 201) : Api.NotFound("video"));
			});

			// Comment search over every thread: query (a part of the text), page, per_page; the newest first.
			app.MapGet("/forum/comments", (HttpRequest request) => Social.AsUser(store, request, me => {
				string query = request.Query["query"];
				List<Tuple<ThreadRecord, CommentRecord>> found = store.Threads
					.SelectMany(t => t.Comments.Select(c => Tuple.Create(t, c)))
					.Where(tc => string.IsNullOrEmpty(query) || Contains(tc.Item2.Text, query))
					.OrderByDescending(tc => long.Parse(tc.Item2.Id)).ToList();
				return Api.List(request, "comments", found, tc => CommentJson(store, tc.Item1, tc.Item2, me.Id, request));
			}));

			app.MapGet("/forum/comments/{id}", (string id, HttpRequest request) =>
				OnComment(store, request, id, (t, c, me) => Api.Json(CommentJson(store, t, c, me.Id, request))));

			// A comment's edit: text, image (a file) or video_id; what is not sent stays.
			app.MapPut("/forum/comments/{id}", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				string imageId = await SocialImages.Keep(store, form);
				return OnComment(store, request, id, (t, c, me) => {
					if (c.UserId != me.Id) return Social.Forbidden("only the comment's writer edits it");
					if (!Social.KnownVideo(store, form["video_id"])) return Api.NotFound("video");
					if (form.ContainsKey("text")) c.Text = form["text"];
					if (imageId != null) c.ImageId = imageId;
					if (!string.IsNullOrEmpty(form["video_id"])) c.VideoId = form["video_id"];
					c.UpdatedAt = DateTime.UtcNow;
					return Api.Json(CommentJson(store, t, c, me.Id, request));
				});
			});

			app.MapDelete("/forum/comments/{id}", (string id, HttpRequest request) => OnComment(store, request, id, (t, c, me) => {
				if (c.UserId != me.Id) return Social.Forbidden("only the comment's writer deletes it");
				t.Comments.Remove(c);
				return Social.Empty();
			}));

			app.MapPut("/forum/comments/{id}/like", (string id, HttpRequest request) => OnComment(store, request, id, (t, c, me) => {
				c.Likes.Add(me.Id);
				return Api.Json(CommentJson(store, t, c, me.Id, request));
			}));

			app.MapPut("/forum/comments/{id}/unlike", (string id, HttpRequest request) => OnComment(store, request, id, (t, c, me) => {
				c.Likes.Remove(me.Id);
				return Social.Empty();
			}));

			// A report: kind (ForumService.ReportKind's name), reason.
			app.MapPost("/forum/comments/{id}/reports", async (string id, HttpRequest request) => {
				IFormCollection form = await Api.Form(request);
				return OnComment(store, request, id, (t, c, me) => {
					if (string.IsNullOrEmpty(form["kind"])) return Api.BadRequest("kind is required");
					c.Reports.Add(new[] { me.Id, form["kind"].ToString(), form["reason"].ToString() });
					return Api.Json(CommentJson(store, t, c, me.Id, request), 201);
				});
			});

			app.MapPut("/forum/comments/{id}/mark_as_read", (string id, HttpRequest request) => OnComment(store, request, id, (t, c, me) => {
				t.LastRead[me.Id] = c.Id;
				return Social.Empty();
			}));

			// Opened up to this comment: the thread is unopened again once a later comment comes.
			app.MapPut("/forum/comments/{id}/mark_as_opened", (string id, HttpRequest request) => OnComment(store, request, id, (t, c, me) => {
				t.Opened[me.Id] = t.Comments.IndexOf(c) + 1;
				return Social.Empty();
			}));
		}
	}
}
