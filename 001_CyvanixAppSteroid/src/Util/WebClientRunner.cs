/*
 * Sends WebClient requests asynchronously and delivers each result to a callback from Unity's
 * frame loop. Every call creates a hidden, scene-persistent GameObject carrying a WebClientRunner
 * that stores the callback. The WebClient completion handler only records a WebClientResponse and
 * sets isDone. Update then invokes the callback and destroys the object, so each runner serves
 * exactly one request. Errors end in the same response type: the WebException status plus any
 * error body, or UnknownError otherwise.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
	public class WebClientRunner : MonoBehaviour
	{
		/// <summary>
		/// Assigned in the same call that creates the runner, before Update can run; Update
		/// destroys a runner that is still left without one.
		/// </summary>
		private Action<WebClientResponse> callback;
		private Action<float> progress;

		private WebClientRequest request;
		private WebClientResponse response;
		/// <summary>
		/// Set by the completion handler or by a setup catch block, and read by Update; response is
		/// always assigned before it.
		/// </summary>
		private bool isDone;

		public static void DoRequest(WebClientRequest request, Action<WebClientResponse> callback)
		{
			DoRequest(request, callback, null);
		}

		/// <summary>
		/// Dispatches on Method; GET and POST are the only values the enum defines.
		/// </summary>
		public static void DoRequest(WebClientRequest request, Action<WebClientResponse> callback, Action<float> progress)
		{
			if (request.Method == WebClientRequest.HttpMethod.GET)
			{
				Get (request, callback, progress);
			}
			else if (request.Method == WebClientRequest.HttpMethod.POST)
			{
				Post(request, callback, progress);
			}		
		}

		public static void Post(WebClientRequest request, Action<WebClientResponse> callback)
		{
			Post(request, callback, null);
		}

		/// <summary>
		/// A non-null Data takes the raw-body path; otherwise Fields are sent as form values, so
		/// Fields must not be null here.
		/// </summary>
		public static void Post(WebClientRequest request, Action<WebClientResponse> callback, Action<float> progress)
		{
			if (request.Data != null)
			{
				PostData(request, callback, progress);
				return;
			}

			WebClientRunner wcr = new GameObject("WebClientRunner").AddComponent<WebClientRunner>();

			FASWebClient wc = new FASWebClient(request.Timeout);
			wc.Encoding = Encoding.UTF8;
			// request.Headers must not be null: iterating it throws, and the runner object created
			// above, having no callback yet, is then destroyed by Update.
			foreach (KeyValuePair<string, string> iter in request.Headers)
			{
				wc.Headers.Add(iter.Key, iter.Value);
			}

			NameValueCollection nv = new NameValueCollection();
			foreach (KeyValuePair<string,object> iter in request.Fields)
			{
				// Each value is sent as its ToString() text.
				nv.Add(iter.Key, iter.Value.ToString());
			}

			wcr.callback = callback;
			wcr.request = request;
			wcr.progress = progress;
			try 
			{
				wc.UploadValuesCompleted += (sender, eventArgs) => {
					string resultString = string.Empty;
					if (eventArgs.Error == null) {
						// The reply bytes are decoded as UTF-8.
						resultString = Encoding.UTF8.GetString(eventArgs.Result);
						wcr.response = new WebClientResponse(WebExceptionStatus.Success, resultString, null);
					}
					else 
					{
						WebExceptionStatus status = WebExceptionStatus.UnknownError;
						// Only a WebException supplies a status and a response; any other error
						// stays UnknownError with empty text.
						if(eventArgs.Error is WebException)
						{
							WebException wcex = (WebException)eventArgs.Error;
							status = wcex.Status;

							// When the server answered with an error, its body becomes the text;
							// if it has no stream, the status name is used instead.
							if(wcex.Response != null)
							{
								HttpWebResponse errResopnse = (HttpWebResponse)wcex.Response;
								Stream errDataStream = errResopnse.GetResponseStream();
								if(errDataStream != null)
								{
									using(StreamReader sr = new StreamReader(errDataStream))
									{
										resultString = sr.ReadToEnd();
									}
								}
								else
								{
									resultString = wcex.Status.ToString();
								}
							}
						}

						wcr.response = new WebClientResponse(status, resultString, null);
					}
					// Set after response so that Update, which checks isDone, reads the response
					// just built.
					wcr.isDone = true;
				};

				wc.UploadValuesAsync(new Uri(request.Url), nv);
			}
			catch
			{
				Debug.LogError ("WebClient Error : " + request.Url);
				wcr.response = new WebClientResponse(WebExceptionStatus.UnknownError, string.Empty, null);
				wcr.isDone = true;
			}
		}

		/// <summary>
		/// Sends the byte[] in Data as a form-urlencoded string body and returns the text reply.
		/// </summary>
		public static void PostData(WebClientRequest request, Action<WebClientResponse> callback, Action<float> progress)
		{
			WebClientRunner wcr = new GameObject("WebClientRunner").AddComponent<WebClientRunner>();

			FASWebClient wc = new FASWebClient(request.Timeout);
			wc.Encoding = Encoding.UTF8;
			foreach (KeyValuePair<string, string> iter in request.Headers)
			{
				wc.Headers.Add(iter.Key, iter.Value);
			}
			// The content type is added after the request's own headers.
			wc.Headers.Add("content-type", "application/x-www-form-urlencoded");

			wcr.callback = callback;
			wcr.request = request;
			wcr.progress = progress;
			try 
			{
				wc.UploadStringCompleted += (sender, eventArgs) => {
					string resultString = string.Empty;
					if (eventArgs.Error == null)
					{
						resultString = (string)eventArgs.Result;
						wcr.response = new WebClientResponse (WebExceptionStatus.Success, resultString, null);
					} 
					else 
					{
						WebExceptionStatus status = WebExceptionStatus.UnknownError;
						if(eventArgs.Error is WebException)
						{
							WebException wcex = (WebException)eventArgs.Error;
							status = wcex.Status;

							if(wcex.Response != null)
							{
								HttpWebResponse errResopnse = (HttpWebResponse)wcex.Response;
								Stream errDataStream = errResopnse.GetResponseStream();
								Debug.Log("WebExxeption : " + wcex.Status);
								if(errDataStream != null)
								{
									using(StreamReader sr = new StreamReader(errDataStream))
									{
										resultString = sr.ReadToEnd();
									}
								}
								else
								{
									resultString = wcex.Status.ToString();
								}
							}
						}

						wcr.response = new WebClientResponse(status, resultString, null);
					}

					wcr.isDone = true; 
				};
				
				// The bytes are form-urlencoded already: they are decoded as UTF-8 and sent as they
				// are, re-encoded by the client using its UTF-8 Encoding.
				wc.UploadStringAsync(new Uri(request.Url), Encoding.UTF8.GetString((byte[])request.Data));
			}
			catch(Exception ex)
			{
				Debug.LogError ("WebClient Error : " + request.Url);
				Debug.LogException(ex);
				wcr.response = new WebClientResponse(WebExceptionStatus.UnknownError, string.Empty, null);
				wcr.isDone = true;
			}
		}

		public static void Get(WebClientRequest request, Action<WebClientResponse> callback)
		{
			Get(request, callback, null);
		}

		/// <summary>
		/// Downloads the URL as UTF-8 text through the same runner pattern as Post.
		/// </summary>
		public static void Get(WebClientRequest request, Action<WebClientResponse> callback, Action<float> progress)
		{
			WebClientRunner wcr = new GameObject("WebClientRunner").AddComponent<WebClientRunner>();
			FASWebClient wc = new FASWebClient(request.Timeout);
			wc.Encoding = Encoding.UTF8;
			foreach (KeyValuePair<string, string> iter in request.Headers)
			{
				wc.Headers.Add(iter.Key, iter.Value);
			}

			NameValueCollection nv = new NameValueCollection();

			wcr.callback = callback;
			wcr.request = request;
			wcr.progress = progress;
			try 
			{
				wc.DownloadStringCompleted += (sender, eventArgs) => {
					string resultString = string.Empty;
					if (eventArgs.Error == null)
					{
						resultString = eventArgs.Result;
						wcr.response = new WebClientResponse (WebExceptionStatus.Success, resultString, null);
					} 
					else 
					{
						WebExceptionStatus status = WebExceptionStatus.UnknownError;
						if(eventArgs.Error is WebException)
						{
							WebException wcex = (WebException)eventArgs.Error;
							// Status is taken in both branches, matching Post; the error body is
							// read only when a response exists.
							if(wcex.Response != null)
							{
								HttpWebResponse errResopnse = (HttpWebResponse)wcex.Response;
								status = wcex.Status;
								Stream errDataStream = errResopnse.GetResponseStream();
								if(errDataStream != null)
								{
									using(StreamReader sr = new StreamReader(errDataStream))
									{
										resultString = sr.ReadToEnd();
									}
								}
								else
								{
									resultString = wcex.Status.ToString();
								}
							}
							else
							{
								status = wcex.Status;
							}
						}

						wcr.response = new WebClientResponse(status, resultString, null);
					}

					wcr.isDone = true; 
				};

				// nv is passed only as the async call's user token, and the completion handler
				// never reads it.
				wc.DownloadStringAsync(new Uri(request.Url), nv);
			}
			catch 
			{
				Debug.LogError ("WebClient Error : " + request.Url);
				wcr.response = new WebClientResponse (WebExceptionStatus.UnknownError, string.Empty, null);
				wcr.isDone = true;
			}
		}

		/// <summary>
		/// Like Get, but returns raw bytes: on success the response carries the body as data and
		/// empty text. This method takes no progress argument.
		/// </summary>
		public static void DownloadData(WebClientRequest request, Action<WebClientResponse> callback)
		{
			WebClientRunner wcr = new GameObject("WebClientRunner").AddComponent<WebClientRunner>();
			FASWebClient wc = new FASWebClient(request.Timeout);
			wc.Encoding = Encoding.UTF8;
			foreach (KeyValuePair<string, string> iter in request.Headers)
			{
				wc.Headers.Add(iter.Key, iter.Value);
			}

			NameValueCollection nv = new NameValueCollection();

			wcr.callback = callback;
			wcr.request = request;
			try 
			{
				wc.DownloadDataCompleted += (sender, eventArgs) => {
					string resultString = string.Empty;
					if (eventArgs.Error == null)
					{
						Debug.Log("Data download success!");
						wcr.response = new WebClientResponse (WebExceptionStatus.Success, resultString, eventArgs.Result);
					} 
					else 
					{
						Debug.LogError("Data download error " + eventArgs.Error.ToString());
						WebExceptionStatus status = WebExceptionStatus.UnknownError;
						if(eventArgs.Error is WebException)
						{
							WebException wcex = (WebException)eventArgs.Error;
							if(wcex.Response != null)
							{
								HttpWebResponse errResopnse = (HttpWebResponse)wcex.Response;
								status = wcex.Status;
								Stream errDataStream = errResopnse.GetResponseStream();
								if(errDataStream != null)
								{
									using(StreamReader sr = new StreamReader(errDataStream))
									{
										resultString = sr.ReadToEnd();
									}
								}
								else
								{
									resultString = wcex.Status.ToString();
								}
							}
							else
							{
								status = wcex.Status;
							}
						}

						wcr.response = new WebClientResponse(status, resultString, null);
					}

					wcr.isDone = true; 
				};

				wc.DownloadDataAsync(new Uri(request.Url), nv);
			}
			catch 
			{
				Debug.LogError ("WebClient Error : " + request.Url);
				wcr.response = new WebClientResponse (WebExceptionStatus.UnknownError, string.Empty, null);
				wcr.isDone = true;
			}
		}
		
		/// <summary>
		/// DontDestroyOnLoad keeps a pending request's runner alive across scene loads, and
		/// HideAndDontSave keeps it out of the hierarchy and out of saved scenes.
		/// </summary>
		void Awake()
		{
			GameObject.DontDestroyOnLoad(this.gameObject);
			this.gameObject.hideFlags = HideFlags.HideAndDontSave;
		}
		
		/// <summary>
		/// Checks once per frame, so the callback runs from Unity's Update loop rather than inside
		/// the WebClient completion handler; the object is destroyed right after the single call.
		/// </summary>
		void Update()
		{
			if(isDone && callback != null)
			{
				callback.Invoke(response);
				Destroy(this.gameObject);
			}
			else if(callback == null)
			{
				Destroy(this.gameObject);
			}
		}
	}
}
