/*
 * Wraps the forum's HTTP endpoints for threads and comments: listing, fetching, creating, editing,
 * deleting, liking, subscribing, reporting, and marking as read or opened. Each public method that
 * talks to the server first checks the client's access token. If the token is not valid, it asks
 * the user service to log in again and then calls itself with the same arguments, or reports
 * NotLogIn if the login fails. Requests carry the same four headers and go either through
 * WebClientRunner or through the WWWRunner with a WWWForm body, and every outcome reaches the
 * caller through a callback rather than a return value. Page-based thread and comment lists are
 * parsed on a background thread inside a coroutine. The raw text of the plain thread list's first
 * page is stored in TextCache so GetThreadListFromCache can replay it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using UnityEngine;
using Cyvanix.AppSteroid.Util;
using Cyvanix.AppSteroid.Models;
using Error = Cyvanix.AppSteroid.Models.Error;

namespace Cyvanix.AppSteroid.Services
{
	/// <summary>
	/// Holds only the client reference and the parsedThread table as instance state; every request
	/// also relies on FAS.Instance for its runners, its MonoBehaviour and the config values.
	/// </summary>
	public class ForumService
	{	
		/// <summary>
		/// Source of the access token sent in each request's session header, and of the user
		/// service used for the re-login retry.
		/// </summary>
		protected FASClient client;

		public ForumService( FASClient client )
		{
			this.client = client;
		}


		/// <summary>
		/// Only responses for this page number are written to the LatestThreadList cache; later
		/// pages never replace it.
		/// </summary>
		private static readonly uint DefaultPageNumber = 1;
		
		/// <summary>
		/// Shorthand for an unfiltered listing: the empty query keeps the query parameter off the
		/// URL, and the default save flag lets page 1 refresh the cache.
		/// </summary>
		public void GetThreadList( uint page, Action<IList<Models.Thread>, ListMeta, Error> callback)
		{
			GetThreadList (page, string.Empty , callback);
		}
        
		/// <summary>
		/// Fetches one page of threads, optionally filtered by query. With save false the page-1
		/// response is not cached, so filtered listings such as following or unopened do not
		/// overwrite the plain list that GetThreadListFromCache reads back.
		/// </summary>
		public void GetThreadList( uint page, string query, Action<IList<Models.Thread>, ListMeta, Error> callback, bool save = true)
		{
			// When the token is invalid, the request is deferred until ReLogIn reports back. A
			// successful login reruns this method with identical arguments, save included, and a
			// failed one yields an empty list, null meta and NotLogIn. The return stops the
			// original call from sending with the stale token.
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						GetThreadList( page, query, callback, save );
					} else {
						callback(new List<Thread>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}


			// The same four headers are set in every request of this class: the accepted media
			// type, the session token, the application id, and an SDK tag formed as platform slash
			// version.
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			// The query is URL-escaped because callers such as GetFollowingThreadList pass a JSON
			// filter full of braces, quotes and spaces.
			string queryEncoded = WWW.EscapeURL( query );
			// For example, page 2 with query q builds .../forum/threads?page=2&query= followed by
			// the escaped q, while an empty or null query leaves only ?page=2.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads?page="+page.ToString()+(string.IsNullOrEmpty(query) ? string.Empty : "&query=" + queryEncoded );
			WebClientRunner.Get( request, delegate(WebClientResponse response) {
				// On a transport failure with an empty body, the error is built from the
				// WebExceptionStatus value and its name; a non-empty body goes to Error.ParseJson
				// so the server's own error reaches the caller. Both cases pass an empty list and
				// null meta.
				if( response.Status!=WebExceptionStatus.Success ) {
					if( string.IsNullOrEmpty(response.Text) ) {
						callback(new List<Thread>(), null, new Error((int)response.Status, response.Status.ToString()));
					} else {
						Error error = Error.ParseJson(response.Text);
						callback(new List<Thread>(), null, error);
					}
				} else {
					// Parsing runs in a coroutine on the client's MonoBehaviour, so the callback
					// fires in a later frame; the cache write below happens right away, before the
					// callback.
					FAS.Instance.Client.GetMono().StartCoroutine( ParseJsonThreadListCoroutine(response.Text, callback) );

					// The raw response text, not the parsed objects, is cached, so
					// GetThreadListFromCache has to parse it again.
					if( page == DefaultPageNumber ) {
						if( save ) {
							TextCache.SetString("LatestThreadList", response.Text);
						}
					}
				}
			});
		}

		/// <summary>
		/// Runs ParseJsonThreadList on a new background thread and yields one frame at a time until
		/// that thread clears the parsing flag. It then hands the results to the callback from the
		/// coroutine, which Unity runs on its main thread. The out values reach this method through
		/// the locals captured by the thread's delegate.
		/// </summary>
		private System.Collections.IEnumerator ParseJsonThreadListCoroutine( string text, Action<IList<Models.Thread>, ListMeta, Models.Error> callback)
		{
			ListMeta meta = null;
			IList<Thread> threads = null;
			Error error = null;
			bool parsing = true;
			new System.Threading.Thread (delegate() {
				Models.Thread.ParseJsonThreadList (text, out threads, out meta, out error);
				parsing = false;
			} ).Start ();
			while (parsing) {
				// Any value other than Unity's special yield instructions makes the coroutine wait
				// one frame before it checks the flag again.
				yield return 1;
			}
			callback ( threads, meta, error);
		}

		/// <summary>
		/// Lists only subscribed threads by passing a JSON where-filter as the query; save is false
		/// so the cached unfiltered list is left alone.
		/// </summary>
		public void GetFollowingThreadList( uint page, Action<IList<Models.Thread>, ListMeta, Error> callback)
		{
			string query = "{\"where\":[{\"column\":\"subscribe\", \"value\": true}]}";
			GetThreadList ( page, query, callback, false);	
		}

		/// <summary>
		/// Filters on both subscribe and unopened, each with an explicit equality operator, and
		/// never caches because save is false.
		/// </summary>
		public void GetUnopenedThreadList( Action<IList<Thread>, ListMeta, Error> callback, uint page = 1, uint perPage = 25 )
		{
			string query = "{\"where\":[{\"column\":\"subscribe\", \"operator\": \"=\", \"value\": true}, {\"column\":\"unopened\", \"operator\": \"=\", \"value\": true}]}";
			GetThreadList(page, query, callback, false);
		}

		/// <summary>
		/// Replays the last cached page-1 thread list without a network call or a token check. A
		/// missing or empty entry gives an empty list, null meta and error code 1001. Otherwise the
		/// text is parsed synchronously inside TextCache's callback, unlike the background parse on
		/// the live path.
		/// </summary>
		public void GetThreadListFromCache( Action<IList<Models.Thread>, ListMeta, Error> callback )
		{
			TextCache.GetString ("LatestThreadList", delegate(string responseText) {
				if( string.IsNullOrEmpty(responseText) ) {
					callback(new List<Thread>(), null, new Error(1001, "Cached page does not exists."));
				} else {
					ListMeta meta = null;
					IList<Thread> threads;
					Error error = null;

					Models.Thread.ParseJsonThreadList( responseText, out threads, out meta, out error );
					callback(threads, meta, error);
				}
			});
		}


		/// <summary>
		/// Keyed by a caller-chosen id. Each value is an object array of threads, error, callback
		/// and a done flag; Worker writes it and WaitWorker polls it.
		/// </summary>
		Dictionary<int, object> parsedThread = new Dictionary<int, object>();
		/// <summary>
		/// Expects o to be an object array holding the response text, the callback and an int id,
		/// in that order. The parse result is stored under the id, and the Remove before Add
		/// replaces any earlier entry with the same id instead of throwing on a duplicate key.
		/// </summary>
		public void Worker( object o )
		{
			object[] param = (object[])o;
			int _id = (int)param[2];
			Models.Thread.ParseJsonThreadList ( (string)param[0], delegate(IList<Thread> threads, ListMeta meta, Error error) {
				parsedThread.Remove( _id );
				parsedThread.Add (_id, new object[]{ threads, error, param[1], true } );
			});
		}

		/// <summary>
		/// Polls parsedThread once per frame until the entry for id exists and its done flag is
		/// set. It then casts the stored callback and calls it with the threads and error. The
		/// entry stays in the dictionary after the call.
		/// </summary>
		private System.Collections.IEnumerator WaitWorker( int id)
		{
			object[] objs;
			while (true) {
				if (parsedThread.ContainsKey (id)) {
					objs = (object[])parsedThread [id];
					bool done = (bool)objs [3];
					if (done) {
						break;
					}
				}
				yield return 1;
			}
			Action<IList<Models.Thread>, Error> callback = (Action<IList<Models.Thread>, Error>)objs [2];
			callback( (IList<Models.Thread>)objs [0], (Error)objs [1]);
		}
              
		/// <summary>
		/// Posts a new thread as multipart form data with optional text, title and PNG image. The
		/// length check runs before the login check, so an over-long text fails at once with no
		/// network call.
		/// </summary>
		public void CreateThread( string title, string text, Texture2D clipImage, Action<Models.Thread, Models.Error> callback)
		{
			// Length is counted in text elements, so a base character with combining marks, or a
			// surrogate pair, counts as one toward Comment.TextMaxLength; null or empty text skips
			// the check.
			if( !string.IsNullOrEmpty (text) && Models.Comment.TextMaxLength < (new StringInfo (text)).LengthInTextElements ) {
				callback (null, new Error (Error.ErrorCode.TextTooLong));
				return;
			}

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						CreateThread ( title, text, clipImage, callback );
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Thread thread = null;
			Error error = null;

			// Built as a plain dictionary because WWWRequest takes its headers as a constructor
			// argument, unlike the Headers collection on WebClientRequest.
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			if (!string.IsNullOrEmpty (text)) {
				form.AddField ("text", text);
			}
			if (!string.IsNullOrEmpty (title)) {
				form.AddField ("title", title);
			}
			if (clipImage != null) {
				// EncodeToPNG requires a readable texture; the given file name is what the
				// multipart image part reports to the server.
				form.AddBinaryData ("image", clipImage.EncodeToPNG (), "clipImage.png");
			}
			// Either branch copies the form's own headers, including the multipart Content-Type
			// with its boundary, into the request headers so the body built from form.data can be
			// split into its parts.
			if (FASConfig.Instance.unityVersion >= 5.0f) {
				foreach (var x in form.headers) {
					headers.Add (x.Key.ToString (), x.Value.ToString ());
				}
			} else {
				foreach (var x in form.headers) {
					headers.Add (x.Key.ToString (), x.Value.ToString ());
				}
			}

			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    // Both 200 and 201 count as success; any other status yields a null thread and an
			    // error that carries the status code and the raw body.
			    if( response.Status!=201 &&  response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
				} else {
					thread = Models.Thread.ParseJson(response.Text, out error);
					callback(thread, error);
				}
			});
		}

		/// <summary>
		/// Same flow as CreateThread, but it attaches a video id instead of an image. After the
		/// length check, an empty video id fails with InvalidParameters before any login or
		/// request.
		/// </summary>
		public void CreateVideoThread( string title, string text, string videoID, Action<Models.Thread, Models.Error> callback)
		{
			if( !string.IsNullOrEmpty (text) && Models.Comment.TextMaxLength < (new StringInfo (text)).LengthInTextElements ) {
				callback (null, new Error (Error.ErrorCode.TextTooLong));
				return;
			}

			if (string.IsNullOrEmpty (videoID)) {
				callback (null, new Error (Error.ErrorCode.InvalidParameters));
				return;
			}

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						CreateVideoThread ( title, text, videoID, callback );
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Thread thread = null;
			Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			if (!string.IsNullOrEmpty (title)) {
				form.AddField ("title", title);
			}
			if (!string.IsNullOrEmpty (text)) {
				form.AddField ("text", text);
			}
			// video_id is always sent, since the check above has already rejected an empty one; no
			// form headers are copied because no binary part is added.
			form.AddField ("video_id", videoID);

			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
				if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
				} else {
					thread = Models.Thread.ParseJson(response.Text, out error);
					callback(thread, error);
				}
			});
		}

		/// <summary>
		/// Changes only a thread's title. The length check runs first and then an empty title is
		/// rejected, so a null or empty title ends in InvalidParameters.
		/// </summary>
		public void EditThreadTitle( string threadId, string title, Action<Models.Thread, Error> callback)
		{
			if( !string.IsNullOrEmpty (title) && Models.Comment.TextMaxLength < (new StringInfo (title)).LengthInTextElements ) {
				callback (null, new Error (Error.ErrorCode.TextTooLong));
				return;
			}

			if (string.IsNullOrEmpty (title)) {
				callback (null, new Error (Error.ErrorCode.InvalidParameters));
				return;
			}

			Thread thread = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						EditThreadTitle( threadId, title, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			if( !string.IsNullOrEmpty (title) ) {
				request.Fields.Add("title", title);
			}
			// The transport is POST and the intended verb travels in this _method field, the same
			// pattern the WWWForm requests use for put and delete.
			request.Fields.Add("_method", "put");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/" + threadId;
			WebClientRunner.Post( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					// The error is built from the whole response object, unlike the thread list,
					// which splits empty and non-empty bodies.
					error = new Error( response );
					callback(null, error);
				} else {
					thread = Models.Thread.ParseJson(response.Text, out error);
					callback(thread, error);
				}
			});
		}

		/// <summary>
		/// Fetches one thread by id; a transport failure yields a null thread and an error built
		/// from the response.
		/// </summary>
		public void GetThread( string threadId, Action<Models.Thread, Models.Error> callback)
		{
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						GetThread( threadId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}


			Thread thread = null;
			Error error = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId;
			WebClientRunner.Get( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					error = new Error( response );
					callback(null, error);
				} else {
					thread = Models.Thread.ParseJson(response.Text, out error);
					callback(thread, error);
				}
			});
		}

		/// <summary>
		/// Deletes a thread through a POST whose form carries _method delete. A status of 200 or
		/// 204 counts as success, and the callback then gets a null error.
		/// </summary>
		public void DeleteThread( string threadId, Action<Error> callback)
		{
			
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						DeleteThread( threadId, callback);
					} else {
						callback( new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}


			Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "delete");
			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId, headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    // Both branches call back; error stays null unless the status is something other
			    // than 200 or 204.
			    if( response.Status!=204 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(error);
				} else {		
					callback(error);
				}
			});
		}

		/// <summary>
		/// Subscribes the user to a thread and returns the thread parsed from the response body;
		/// 200 and 201 count as success.
		/// </summary>
		public void SubscribeThread( string threadId, Action<Models.Thread, Error> callback)
		{
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						SubscribeThread( threadId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Thread thread = null;
			Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId+"/subscribe", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    if( response.Status!=201 &&  response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
				} else {
					thread = Models.Thread.ParseJson(response.Text, out error);
					callback(thread, error);
				}
			});
		}

		/// <summary>
		/// Reverse of SubscribeThread: 200 or 204 counts as success and nothing is parsed, because
		/// the caller receives only an error or null.
		/// </summary>
		public void UnsubscribeThread( string threadId, Action<Error> callback)
		{
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						UnsubscribeThread( threadId, callback);
					} else {
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
		

			Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId+"/unsubscribe", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    if( response.Status!=204 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(error);
				} else {
					callback(error);
				}
			});
		}


		/// <summary>
		/// Likes a thread through the like endpoint and returns the thread parsed from the
		/// response, or a null thread with the error.
		/// </summary>
		public void LikeThread( string threadId, Action<Models.Thread, Error> callback)
		{
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						LikeThread( threadId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}


			Thread thread = null;
			Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId+"/like", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(null, error);
				} else {
					thread = Models.Thread.ParseJson(response.Text, out error);
					callback(thread, error);
				}
			});
		}

		/// <summary>
		/// Removes a like; as with UnsubscribeThread, 200 and 204 count as success and the callback
		/// gets only an error or null.
		/// </summary>
		public void UnlikeThread( string threadId, Action<Error> callback)
		{
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						UnlikeThread( threadId, callback);
					} else {
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}


			Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId+"/unlike", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    if( response.Status!=204 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(error);
				} else {
					callback(error);
				}
			});
		}



		/// <summary>
		/// Fetches one page of a thread's comments. Failures still hand back an empty list with
		/// null meta, so callers can iterate without a null check but must still look at the error.
		/// </summary>
		public void GetCommentList( string threadId, uint page, Action<IList<Models.Comment>, ListMeta, Error> callback)
		{
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						GetCommentList( threadId, page, callback);
					} else {
						callback(new List<Models.Comment>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId+"/comments?page="+page.ToString();
			WebClientRunner.Get( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					callback(new List<Comment>(), null, new Error(response));
				} else {
					// Parsing is deferred to a coroutine, so GetCommentListPages and
					// GetLastComment get their results one or more frames after the response
					// arrives.
					FAS.Instance.Client.GetMono().StartCoroutine( ParseJsonCommentListCoroutine( response.Text, callback) );
				}
			});
		}

		/// <summary>
		/// Same background-thread and frame-polling pattern as the thread list coroutine, applied
		/// to ParseJsonCommentList.
		/// </summary>
		private System.Collections.IEnumerator ParseJsonCommentListCoroutine( string text, Action<IList<Models.Comment>, ListMeta, Models.Error> callback)
		{
			IList<Comment> comments=null;
			Error error=null;
			ListMeta meta = null;
			bool parsing = true;
			new System.Threading.Thread (delegate() {
				Models.Comment.ParseJsonCommentList (text, out comments, out meta, out error);			
				parsing = false;
			} ).Start ();

			while (parsing) {
				yield return 1;
			}
			callback(comments, meta, error);
		}


        /// <summary>
        /// Gathers comments from fromPage to toPage inclusive into one list by running
        /// GetCommentListPages on the client's MonoBehaviour.
        /// </summary>
        public void GetCommentList( string threadId, uint fromPage, uint toPage, Action<IList<Models.Comment>, ListMeta, Error> callback)
        {
        	FAS.Instance.Client.GetMono().StartCoroutine( GetCommentListPages(threadId, fromPage, toPage, callback));
        }

        /// <summary>
        /// Requests pages one after another and waits for each callback before asking for the next,
        /// so comments stay in page order. If fromPage is greater than toPage, no request is made
        /// and the callback gets an empty list with null meta and error. On any page error, the
        /// pages gathered so far are dropped and the callback gets a null list, null meta and the
        /// error.
        /// </summary>
        private System.Collections.IEnumerator GetCommentListPages( string threadId, uint fromPage, uint toPage, Action<IList<Models.Comment>, ListMeta, Error> callback)
        {
        	List<Comment> comments = new List<Comment>();
        	Error error = null;
			ListMeta meta = null;
			uint page = fromPage;

			bool processing;
			while( page <= toPage ) {
				processing = true;
				// The callback fires from the parse coroutine and writes into the locals shared
				// with this loop, which reads them once the processing flag clears.
				GetCommentList( threadId, page, delegate(IList<Comment> _comments, ListMeta _meta, Error _error) {
					if( _error!=null ) {
						meta = null;
						error = _error;
					} else {
						meta = _meta;
						int orderCounter = 1;
						foreach( Comment c in _comments ) {
							// A comment without a server-supplied order gets one from its
							// position. For example, with CurrentPage 3 and PerPage 25, the first
							// comment on the page gets (3-1)*25+1 = 51 and the fifth gets 55.
							// Comments that already have an Order still advance the counter.
							if( !c.Order.HasValue ) {
								c.Order = (uint)(((meta.CurrentPage-1)*meta.PerPage) + orderCounter  );
							}
							comments.Add(c);
							orderCounter++;
						}
					}
					processing = false;
				});

				while(processing) {
					yield return 1;
				}

				if( error!=null ) {
					callback(null, null, error);
					yield break;
				}
				page++;
			}
			// meta is the last page's meta, and error is null here because any error has already
			// returned.
			callback(comments, meta, error);
        }

        /// <summary>
        /// Posts a comment with text and an optional PNG image to the thread's comments endpoint.
        /// Unlike CreateThread, the text field is added without an emptiness check.
        /// </summary>
        public void AddComment( string threadId, string text, Texture2D clipImage, Action<Models.Comment, Error> callback)
        {
			if( !string.IsNullOrEmpty (text) && Models.Comment.TextMaxLength < (new StringInfo (text)).LengthInTextElements ) {
				callback (null, new Error (Error.ErrorCode.TextTooLong));
				return;
			}

			Comment comment = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						AddComment ( threadId, text, clipImage, callback );
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("text", text);
			if (clipImage != null) {
				form.AddBinaryData ("image", clipImage.EncodeToPNG (), "clipImage.png");
			}
			// Copies the form's multipart headers, including the Content-Type boundary, so the
			// server can read the image part.
			foreach (var x in form.headers) {
				headers.Add(x.Key.ToString(), x.Value.ToString());
			}

			WWWRequest wwwRequest = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId+"/comments", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(wwwRequest, delegate(WWWRequest response)
			{
			    if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(comment, error);
				} else {
					comment = Models.Comment.ParseJson(wwwRequest.Text, out error);
					callback(comment, error);
				}
			});
        }


        /// <summary>
        /// Video variant of AddComment: after the length check it rejects an empty video id, then
        /// sends text and video_id with no form headers copied because no binary part is added.
        /// </summary>
        public void AddComment( string threadId, string text, string videoID, Action<Models.Comment, Error> callback)
        {
			if( !string.IsNullOrEmpty (text) && Models.Comment.TextMaxLength < (new StringInfo (text)).LengthInTextElements ) {
				callback (null, new Error (Error.ErrorCode.TextTooLong));
				return;
			}

			if (string.IsNullOrEmpty (videoID)) {
				callback (null, new Error (Error.ErrorCode.InvalidParameters));
				return;
			}

			Comment comment = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						AddComment ( threadId, text, videoID, callback );
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("text", text);
			form.AddField ("video_id", videoID);

			WWWRequest wwwRequest = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/threads/"+threadId+"/comments", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(wwwRequest, delegate(WWWRequest response)
			{
				if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(comment, error);
				} else {
					comment = Models.Comment.ParseJson(wwwRequest.Text, out error);
					callback(comment, error);
				}
			});
        }

        /// <summary>
        /// Updates a comment's text, image or both through a POST carrying _method put. At least
        /// one of text or image is required; otherwise InvalidParameters is returned before any
        /// login.
        /// </summary>
        public void EditComment( string commentId, string text, Texture2D clipImage, Action<Models.Comment, Error> callback)
        {
			if( !string.IsNullOrEmpty (text) && Models.Comment.TextMaxLength < (new StringInfo (text)).LengthInTextElements ) {
				callback (null, new Error (Error.ErrorCode.TextTooLong));
				return;
			}

			if (clipImage == null && string.IsNullOrEmpty (text)) {
				callback (null, new Error (Error.ErrorCode.InvalidParameters));
				return;
			}

			Comment comment = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						EditComment ( commentId, text, clipImage, callback );
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			if (!string.IsNullOrEmpty (text)) {
				form.AddField ("text", text);
			}
			if (clipImage != null) {
				// The image part is added without a file name, unlike in the create calls.
				form.AddBinaryData ("image", clipImage.EncodeToPNG ());
			}
			form.AddField ("_method", "put");
			foreach (var x in form.headers) {
				headers.Add(x.Key.ToString(), x.Value.ToString());
			}

			WWWRequest wwwRequest = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/"+commentId, headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(wwwRequest, delegate(WWWRequest response)
			{
			    if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(comment, error);
				} else {
					comment = Models.Comment.ParseJson(wwwRequest.Text, out error);
					callback(comment, error);
				}
			});
        }

        /// <summary>
        /// Video variant of EditComment: text or video id must be non-empty, and only the non-empty
        /// ones are sent.
        /// </summary>
        public void EditComment( string commentId, string text, string videoID, Action<Models.Comment, Error> callback)
        {
			if( !string.IsNullOrEmpty (text) && Models.Comment.TextMaxLength < (new StringInfo (text)).LengthInTextElements ) {
				callback (null, new Error (Error.ErrorCode.TextTooLong));
				return;
			}

			if (string.IsNullOrEmpty (videoID) && string.IsNullOrEmpty (text) ) {
				callback (null, new Error (Error.ErrorCode.InvalidParameters));
				return;
			}

			Comment comment = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						EditComment ( commentId, text, videoID, callback );
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			if (!string.IsNullOrEmpty (text)) {
				form.AddField ("text", text);
			}
			if (!string.IsNullOrEmpty (videoID)) {
				form.AddField ("video_id", videoID);
			}
			form.AddField ("_method", "put");
			foreach (var x in form.headers) {
				headers.Add(x.Key.ToString(), x.Value.ToString());
			}

			WWWRequest wwwRequest = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/"+commentId, headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(wwwRequest, delegate(WWWRequest response)
			{
			    if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(comment, error);
				} else {
					comment = Models.Comment.ParseJson(wwwRequest.Text, out error);
					callback(comment, error);
				}
			});
        }

		/// <summary>
		/// Deletes a comment through _method delete; this call treats 200 and 201 as success and
		/// then passes a null error.
		/// </summary>
		public void DeleteComment( string commentId, Action<Error> callback)
		{
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						DeleteComment( commentId, callback);
					} else {
						callback( new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "delete");

			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/"+commentId, headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(error);
				} else {
					callback(error);
				}
			});
		}

		/// <summary>
		/// Likes a comment and returns the comment parsed from the response; a failed status
		/// returns a null comment with the error.
		/// </summary>
		public void LikeComment( string commentId, Action<Comment, Error> callback)
		{
			Comment comment = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						LikeComment( commentId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest wwwRequest = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/"+commentId+"/like", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(wwwRequest, delegate(WWWRequest response)
			{
			    if( response.Status!=201 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(comment, error);
				} else {
					comment = Models.Comment.ParseJson(wwwRequest.Text, out error);
					callback(comment, error);
				}
			});
		}

		/// <summary>
		/// Removes a like from a comment; 200 or 204 counts as success and the callback gets only
		/// an error or null.
		/// </summary>
		public void UnlikeComment( string commentId, Action<Error> callback)
		{
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						UnlikeComment( commentId, callback);
					} else {
						callback( new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/"+commentId+"/unlike", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response)
			{
			    if( response.Status!=204 && response.Status!=200 ) {
					error = new Error(response.Status, response.Text);
					callback(error);
				} else {
					callback( error);
				}
			});
		}

		/// <summary>
		/// Files a report against a comment. The kind field is the enum member's name from
		/// ToString, and reason is sent only when it is non-empty.
		/// </summary>
		public void ReportComment( string commentId, ReportKind reportKind, string reason, Action<Comment, Error> callback)
		{
			Comment comment = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						ReportComment( commentId, reportKind, reason, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			if (!string.IsNullOrEmpty(reason)) {
				request.Fields.Add ("reason", reason);
			}
			request.Fields.Add ("kind", reportKind.ToString () );
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/"+commentId+"/reports";
			WebClientRunner.Post( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					error = new Error( response );
					callback(comment, error);
				} else {
					comment = Models.Comment.ParseJson(response.Text, out error);
					callback(comment, error);
				}
			});
		}

		/// <summary>
		/// Searches comments across threads. The query is always appended, even when empty, and
		/// per_page is added only when a value is given. The result is parsed synchronously inside
		/// the response callback rather than in a coroutine.
		/// </summary>
		public void GetCommentList(uint page, uint? perPage, string query, Action<IList<Models.Comment>, ListMeta, Error> callback)
        {
			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						GetCommentList( page, perPage, query, callback);
					} else {
						callback(new List<Models.Comment>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			IList<Comment> comments;
			Error error = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			string queryEncoded = WWW.EscapeURL( query );
			// Example: page 1, perPage 10 and query q build .../forum/comments?page=1&query=, then
			// the escaped q, then &per_page=10; a null perPage drops that last parameter.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments?page="+page.ToString()+"&query="+queryEncoded+(!perPage.HasValue ? string.Empty : "&per_page=" + perPage.ToString());
			WebClientRunner.Get( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					error = new Error( response );
					callback(new List<Comment>(), null, error);
				} else {
					ListMeta meta = null;
					Comment.ParseJsonCommentList(response.Text, out comments, out meta, out error );
					callback(comments, meta, error);
				}
			});
        }

		/// <summary>
		/// Fetches one comment by id, requesting it with fields=order in the URL.
		/// </summary>
		public void GetComment(string commentId, Action<Comment, Error> callback)
		{
			Comment comment = null;
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						GetComment( commentId, callback);
					} else {
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}


			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/" + commentId + "?fields=order";
			WebClientRunner.Get( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					error = new Error( response );
					callback(null, error);
				} else {
					comment = Models.Comment.ParseJson(response.Text, out error );
					callback(comment, error);
				}
			});
		}

		/// <summary>
		/// Marks a comment as read. The token is checked before the id, so an empty id can trigger
		/// a re-login first and only then fail with InvalidParameters.
		/// </summary>
		public void MarkAsReadComment( string commentId, Action<Error> callback )
		{
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
					if( loginError==null ) {
						MarkAsReadComment( commentId, callback );
					} else {
						callback( new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			if( string.IsNullOrEmpty ( commentId ) ) {
				callback(new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			request.Fields.Add("_method", "put");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/" + commentId + "/mark_as_read";
			WebClientRunner.Post( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					error = new Error (response);
					callback (error);
				} else {
					callback (null);
				}
			});

		}

		/// <summary>
		/// Same as MarkAsReadComment but calls the mark_as_opened endpoint; success passes null to
		/// the callback.
		/// </summary>
		public void MarkAsOpenedComment( string commentId, Action<Error> callback )
		{
			Error error = null;

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError)
				{
				if( loginError==null ) {
						MarkAsOpenedComment( commentId, callback );
					} else {
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			if( string.IsNullOrEmpty ( commentId ) ) {
				callback(new Error (Error.ErrorCode.InvalidParameters));
				return;
			}

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token );
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId );
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );
			request.Fields.Add("_method", "put");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/forum/comments/" + commentId + "/mark_as_opened";
			WebClientRunner.Post( request, delegate(WebClientResponse response) {
				if( response.Status!=WebExceptionStatus.Success ) {
					error = new Error (response);
					callback(error);
				} else {
					callback(null);
				}
			});

		}


		/// <summary>
		/// Marks a thread as opened by finding its last comment and marking that comment opened. An
		/// empty thread id fails before login, and thread itself must be non-null because its Id is
		/// read at once.
		/// </summary>
		public void MarkAsOpenedThread( Thread thread, Action<Error> callback )
		{
			if( string.IsNullOrEmpty( thread.Id ) ) {
				callback (new Error (Error.ErrorCode.InvalidParameters));
				return;
			}

			if( client.AccessToken.IsValid()==false ) {
				client.UserServece.ReLogIn(delegate(Models.Error loginError) {
					if( loginError==null ) {
						MarkAsOpenedThread ( thread, callback );
					} else {
						callback(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// Estimates the page that holds the last comment, assuming 25 comments per page. For
			// example, CommentCount 49 gives (50/25)+1 = 3. GetLastComment switches pages when the
			// server reports a different page count.
			uint page = ((thread.CommentCount+1) / 25) + 1;

			GetLastComment ( thread, page, delegate(Comment comment, Error error) {
				if( error!=null ) {
					callback(error);
				} else {
					MarkAsOpenedComment (comment.Id, callback );
				}
			});
		}

		/// <summary>
		/// Loads the given page. If that is not the last page according to meta.TotalPages, it
		/// requests page TotalPages instead and then returns the final comment on that page. An
		/// empty last page gives InvalidParameters. When TotalPages stays the same between calls,
		/// this takes at most one extra request.
		/// </summary>
		private void GetLastComment( Thread thread, uint page, Action<Comment, Error> callback )
		{
			GetCommentList( thread.Id, page, delegate(IList<Comment> comments, ListMeta meta, Error error) {
				if( error!=null ) {
					callback (null, error);
					return;
				}
				if( meta.TotalPages != page ) {
					GetLastComment (thread, meta.TotalPages, callback);
				} else if( comments.Count > 0 ) {
					callback (comments [comments.Count - 1], null);
				} else {
					callback (null, new Error (Error.ErrorCode.InvalidParameters));
				}
			});
		}
		
		/// <summary>
		/// Member names are sent verbatim as the report's kind field, so renaming a member changes
		/// what the server receives.
		/// </summary>
		public enum ReportKind
		{
			pornography,
			violence,
			infringement,
			harassment,
			personal_information,
			illegal,
			spam,
			offensive,
			other
		}
	}
}
