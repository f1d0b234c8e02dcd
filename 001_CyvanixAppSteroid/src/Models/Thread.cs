/*
 * Parses thread JSON into Thread objects and measures how long ago a thread was created or
 * updated. ParseJson handles a single object. The two ParseJsonThreadList overloads accept either
 * a bare array or an object holding "meta" and "threads"; they differ only in returning results
 * through out parameters or through a callback. Every path sends each object to
 * ParserThreadDictionary, which also builds the nested Comment, User and App through those
 * classes' own parsers. Unlike the all-or-nothing list parsers elsewhere, these list parsers skip
 * entries that fail and keep the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// Thread model class
    /// </summary>
    [Serializable]
    public class Thread
    {
        public Thread() { }

        public string Id { get; protected set; }
        public string Title { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Filled from "updated_at"; LastUpdateAt below comes from "latest_comment_at".
        /// </summary>
        public DateTime UpdateAt { get; set; }
        public DateTime LastUpdateAt { get; set; }
        /// <summary>
        /// The counts are JSON integers narrowed to uint in ParserThreadDictionary.
        /// </summary>
        public uint CommentCount { get; set; }
        public User User { get; set; }
        public uint SubscribersCount { get; set; }
        public bool Subscribed { get; set; }
        /// <summary>
        /// Comment is set only when the response has a "comment" key; User is set only inside that
        /// same branch.
        /// </summary>
        public Comment Comment { get; set; }
        public App App { get; set; }
        public bool Commentable { get; set; }
        public string LastReadCommentId { get; protected set; }
        public uint LastReadCommentOrder { get; protected set; }
        public bool Unopened { get; set; }

        /// <summary>
        /// Parses the json.
        /// </summary>
        /// <returns>The json.</returns>
        /// <param name="json">Json.</param>
        public static Thread ParseJson(string json, out Error error)
        {
            try
            {
                IDictionary dict = (IDictionary)Util.Json.Deserialize(json);//レスポンスのJsonの解析
                // Cleared before the error check so that the successful path returns a null error.
                error = null;
                if (dict["error"] != null)
                {
                    error = Error.ParseJson(json);
                    return null;
                }

                Thread content = ParserThreadDictionary(dict, out error);
                if (error != null)
                {
                    return null;
                }
                return content;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }

        /// <summary>
        /// Parserthreads the json.
        /// </summary>
        /// <returns><c>true</c>, if thread json list was parsed, <c>false</c> otherwise.</returns>
        /// <param name="json">Json.</param>
        /// <param name="threads">Thread list.</param>
        public static bool ParseJsonThreadList(
			string json,
			out IList<Thread> threads,
			out ListMeta meta,
			out Error error)
		{
			// Every out parameter is assigned up front, so the early returns and the catch only
			// change what differs.
			threads = new List<Thread>();
			error = null;
			meta = null;
			try
			{
				object res = Util.Json.Deserialize(json);
				IDictionary dict = null;
				IList list = null;

				Type type = res.GetType().GetGenericTypeDefinition();

				if (type == typeof(Dictionary<,>)) //戻り値がMeta付きの場合
				{
					dict = (IDictionary)res;
					if (dict.Contains("meta"))
					{
						// Meta is parsed first, and its error can be overwritten by the per-thread
						// parses below.
						meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
					}

					if (dict.Contains("threads"))
					{
						list = (IList)dict["threads"];
					}
				}
				else if (type == typeof(List<>)) //戻り値がMeta無しの場合
				{
					list = (IList)res;
				}
				// A missing or unrecognised list reports an error built from code 4 and the
				// InvalidJson name, with an empty thread list. Any meta already parsed is still
				// returned.
				if (list == null)
				{
					error = new Error(4, Error.ErrorCode.InvalidJson.ToString());
					return false;
				}
				// An entry that fails to parse is skipped, and the method still returns true.
				// Error is left holding the outcome of the last entry, so it is non-null only if
				// that last one failed.
				foreach (IDictionary threadDict in list)
				{
					Thread thread =
						Thread.ParserThreadDictionary(threadDict, out error);

					if (error == null)
					{
						threads.Add(thread);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				// Discards the threads gathered before the exception; meta keeps whatever was
				// parsed before the throw.
				threads.Clear();
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return false;
			}
		}

        /// <summary>
        /// Parserthreads the json.
        /// </summary>
        /// <param name="json">Json.</param>
        /// <param name="callback">Callback receiving the thread list, meta and error.</param>
        public static void ParseJsonThreadList(string json, System.Action<IList<Thread>, ListMeta, Error> callback)
        {
            // Same parsing as the out-parameter overload, but the thread list, meta and error are
            // passed to the callback instead of returned.
            IList<Thread> threads = new List<Thread>();
            Error error = null;

            try
            {
                object res = Util.Json.Deserialize(json);
                IDictionary dict = null;
                IList list = null;
                ListMeta meta = null;

                Type type = res.GetType().GetGenericTypeDefinition();

                if (type == typeof(Dictionary<,>)) //戻り値がMeta付きの場合
                {
                    dict = (IDictionary)res;
                    if (dict.Contains("meta"))
                    {
                        meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
                    }

                    if (dict.Contains("threads"))
                    {
                        list = (IList)dict["threads"];
                    }
                }
                else if (type == typeof(List<>)) //戻り値がMeta無しの場合
                {
                    list = (IList)res;
                }
                if (list == null)
                {
                    error = new Error(4, Error.ErrorCode.InvalidJson.ToString());
                    // Meta is passed as null here even if it was already parsed.
                    callback(threads, null, error);
                    return;
                }
                foreach (IDictionary threadDict in list)
                {
                    Thread thread =
                        Thread.ParserThreadDictionary(threadDict, out error);

                    if (error == null)
                    {
                        threads.Add(thread);
                    }
                }
                // Error holds the last entry's outcome. When the list is empty it still holds
                // whatever the meta parse left.
                callback(threads, meta, error);
            }
            catch (Exception e)
            {
                // This block also catches exceptions thrown by the callback call above. The
                // callback is then called again here with an emptied list.
                threads.Clear();
                error = new Error(Error.ErrorCode.InvalidJson, e);
                callback(threads, null, error);
            }
        }

        /// <summary>
        /// Parsers the thread dictionary.
        /// </summary>
        /// <returns>The thread dictionary.</returns>
        /// <param name="dict">Dict.</param>
        public static Thread ParserThreadDictionary(IDictionary dict, out Error error)
        {
            // Each key is optional. A value of an unexpected type makes its cast throw, and the
            // whole thread becomes null with InvalidJson.
            try
            {
                Thread content = new Thread();
                error = null;
                if (dict.Contains("id"))
                {
                    content.Id = (string)dict["id"];
                }
                if (dict.Contains("title"))
                {
                    content.Title = (string)dict["title"];
                }
                if (dict.Contains("created_at"))
                {
                    content.CreatedAt = DateTime.Parse((string)dict["created_at"]);
                }
                if (dict.Contains("updated_at"))
                {
                    content.UpdateAt = DateTime.Parse((string)dict["updated_at"]);
                }
                if (dict.Contains("latest_comment_at"))
                {
                    content.LastUpdateAt = DateTime.Parse((string)dict["latest_comment_at"]);
                }
                if (dict.Contains("last_read_comment_id"))
                {
                    content.LastReadCommentId = (string)dict["last_read_comment_id"];
                }
                // This key alone is tested for a null value as well; a null "comments_count" or
                // "subscribers_count" would make its unboxing cast throw.
                if (dict.Contains("last_read_comment_order")
                    && dict["last_read_comment_order"] != null)
                {
                    // The value must be a boxed long: unboxing a boxed int or double throws. The
                    // narrowing to uint is unchecked by default, so -1 would become 4294967295.
                    content.LastReadCommentOrder = (uint)((long)dict["last_read_comment_order"]);
                }
                if (dict.Contains("comments_count"))
                {
                    content.CommentCount = (uint)((long)dict["comments_count"]);
                }
                if (dict.Contains("subscribers_count"))
                {
                    content.SubscribersCount = (uint)((long)dict["subscribers_count"]);
                }
                if (dict.Contains("commentable"))
                {
                    content.Commentable = (bool)dict["commentable"];
                }
                if (dict.Contains("subscribed"))
                {
                    // A null "subscribed" reads as false rather than failing the cast.
                    if (dict["subscribed"] == null) {
                        content.Subscribed = false;
                    } else {
                        content.Subscribed = (bool)dict["subscribed"];
                    }
                }
                if (dict.Contains("unopened"))
                {
                    content.Unopened = (bool)dict["unopened"];
                }
                if (dict.Contains("comment"))
                {
                    IDictionary commentDict = (IDictionary)dict["comment"];
                    // User is reset to an empty User whenever "comment" is present. It is replaced
                    // only if "user" is also present, so a thread with "user" but no "comment"
                    // keeps a null User.
                    content.User = new User();
                    Comment comment = new Comment();
                    if (commentDict != null)
                    {
                        // A null "comment" value keeps the default Comment. Any error this parse
                        // leaves can be overwritten by the user parse below, and the value left in
                        // error at return decides whether callers keep the thread.
                        comment = Comment.ParseJsonDictionary(commentDict, out error);
                    }
                    //ユーザーがいない場合がある
                    if (dict.Contains("user"))
                    {
                        IDictionary userDict = (IDictionary)dict["user"];
                        content.User = User.ParseUserDictionary(userDict, out error);
                    }
                    content.Comment = comment;
                }
                // Uses the indexer rather than Contains, so a missing or null "app" is skipped.
                // App's own error then becomes the last word on error.
                if (dict["app"] != null)
                {
                    IDictionary appDict = (IDictionary)dict["app"];
                    content.App = App.ParseAdAppDict(appDict, out error);
                }
                return content;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }

        /// <summary>
        /// Creates the time span.
        /// </summary>
        /// <returns>The time span.</returns>
        public TimeSpan CreateTimeSpan()
        {
            // Local time now minus CreatedAt. For example, a thread created 90 minutes ago gives
            // 01:30:00. An unset CreatedAt (DateTime.MinValue) gives a span of roughly two
            // thousand years.
            return DateTime.Now.Subtract(this.CreatedAt);
        }

        /// <summary>
        /// Updates the time span.
        /// </summary>
        /// <returns>The time span.</returns>
        public TimeSpan UpdateTimeSpan()
        {
            return DateTime.Now.Subtract(this.UpdateAt);
        }
    }
}
