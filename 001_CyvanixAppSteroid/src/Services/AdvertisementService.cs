/*
 * Wraps the advertisement HTTP API in callback-style methods. Each method builds a
 * WebClientRequest with headers and a URL, sends it through WebClientRunner, and hands the result
 * and an Error to the caller's callback. Session and creative calls go to AdEndPointProduction or
 * AdEndPointDevelopment, chosen by FASConfig.Instance.environment. The app, thread, video and
 * event lists go to FAS.Host under /advertisement. Creative calls need FAS.AdSessionId to be
 * non-empty, and the list calls need a valid access token from the client, logging in again before
 * sending when it is not.
 */
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Services
{
	public class AdvertisementService
	{
		/// <summary>
		/// Supplies the access token and user service that the list methods check and use to log in
		/// again.
		/// </summary>
		protected FASClient client;
		
		public AdvertisementService(FASClient client)
		{
			this.client = client;
		}
		
		/// <summary>
		/// Creates a session without the testing flag.
		/// </summary>
		public void GenerateSession(Action<string, Error> callback)
		{
			GenerateSession(false, callback);
		}

		/// <summary>
		/// These are public mutable statics, so reassigning them redirects every session and
		/// creative request built afterwards.
		/// </summary>
		public static string AdEndPointProduction = "ad.service.example";
		public static string AdEndPointDevelopment = "ad.sandbox.service.example";

		public void GenerateSession(bool testing, Action<string, Error> callback)
		{
			Error error = null;
			
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderApplicationVersion, FASUtility.GetAppVersion());
			
			// In the editor, the characters 'e' and 'd' are appended to the device id and the
			// platform is reported as iOS. On iPhone no device id header is sent. On any other
			// platform neither header is added.
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor ||
				UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
			{
				request.Headers.Add(FAS.HeaderDeviceId, UnityEngine.SystemInfo.deviceUniqueIdentifier + 'e' + 'd');
				request.Headers.Add(FAS.HeaderDevicePlatform, "iOS");
			}
			else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderDevicePlatform, "iOS");
			}
			else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderDeviceId, UnityEngine.SystemInfo.deviceUniqueIdentifier);
				request.Headers.Add(FAS.HeaderDevicePlatform, "Android");
			}
			
			request.Headers.Add(FAS.HeaderDeviceSystemVersion, UnityEngine.SystemInfo.operatingSystem);
			request.Headers.Add(FAS.HeaderDeviceModel, UnityEngine.SystemInfo.deviceModel);
			request.Headers.Add(FAS.HeaderDeviceLocale, FAS.Instance.locale);
			// The SDK version header always uses the PlatformAndroid prefix, whichever platform is
			// running.
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + '/' + FAS.Version);
			
			// The testing field is added only when true, so a non-test request carries no form
			// fields.
			if (testing)
			{
				request.Fields.Add("testing", testing);
			}
    		
    		request.Url = FAS.SchemeHttps + "://"
    			+ ((FASConfig.Instance.environment == FAS.ProvisioningEnvironment.Production) ? AdEndPointProduction : AdEndPointDevelopment) + "/" + "sessions";
			
			// The callback runs when WebClientRunner completes; it writes to the error local
			// captured from the enclosing method, which starts as null.
			WebClientRunner.Post(request, (response) =>
			{
				if (response.Status != System.Net.WebExceptionStatus.Success)
				{
					error = new Error(response);

					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
					{
						UnityEngine.Debug.LogError("Ad GenerateSession Error : " + response.Status + " " + response.Text);
					}

					callback(null, error);
				}
				else
				{
					try
					{
						var dict = (IDictionary)Json.Deserialize(response.Text);
						// A server error body is turned into an Error, and no session id is
						// passed.
						if (dict["error"] != null)
						{
							error = Error.ParseJson(response.Text);
							callback(null, error);
							return;
						}

						// A success body without "id" yields an empty string with a null error, so
						// callers must check for an empty string as well as null.
						string session = string.Empty;
						if (dict.Contains("id"))
						{
							session = (string)dict["id"];
						}

						callback(session, error);
					}
					catch
					{
						callback(null, new Error(Error.ErrorCode.InvalidJson));
					}
				}
			});
		}
		
		public void GetCreatives(Creative.CreativeType creativeType, Action<IList<Creative>, Error> callback)
		{
			GetCreatives(creativeType, null, callback);
		}

		/// <summary>
		/// Without a session id, the callback fires at once with an empty list and
		/// AdSessionIdError, and no request is sent.
		/// </summary>
		public void GetCreatives(Creative.CreativeType creativeType, uint? count, Action<IList<Creative>, Error> callback)
		{
			IList<Creative> creatives;

			if (string.IsNullOrEmpty(FAS.AdSessionId))
			{
				callback(new List<Creative>(), new Error(Error.ErrorCode.AdSessionIdError));
				return;
			}

			Error error = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionId, FAS.AdSessionId);

			// The creative type name is lower-cased into the query, and count is appended only
			// when given: a type named X with count 3 gives /creatives?creative_type=x&count=3.
			request.Url = FAS.SchemeHttps + "://"
				+ ((FASConfig.Instance.environment == FAS.ProvisioningEnvironment.Production) ? AdEndPointProduction : AdEndPointDevelopment) + "/creatives"
				+ "?creative_type=" + creativeType.ToString().ToLower()
				+ ((count == null) ? string.Empty : "&count=" + count);

			WebClientRunner.Get(request, (response) =>
			{
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					// Whatever list and error the parser produces go to the callback unchanged.
					Creative.ParseJsonList(response.Text, out creatives, out error);
				}
				else
				{
					error = new Error(response);
					creatives = new List<Creative>();
				}

				callback(creatives, error);
			});
		}

		/// <summary>
		/// Marks a creative as listed. The four Send methods share one shape: checks on the session
		/// and the creative id that answer at once, then a POST whose callback gets null on success
		/// or an Error built from the response.
		/// </summary>
		public void SendListed(string creativeId, Action<Error> callback)
		{
			if (string.IsNullOrEmpty(FAS.AdSessionId))
			{
				callback(new Error(Error.ErrorCode.AdSessionIdError));
				return;
			}

			// An empty creative id is rejected before any request, since it would turn the path
			// into /creatives//listed.
			if (string.IsNullOrEmpty(creativeId))
			{
				callback(new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			Error error = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionId, FAS.AdSessionId);
			// The request goes out as a POST carrying a _method field set to put.
			request.Fields.Add("_method", "put");

			request.Url = FAS.SchemeHttps + "://"
				+ ((FASConfig.Instance.environment == FAS.ProvisioningEnvironment.Production) ? AdEndPointProduction : AdEndPointDevelopment)
				+ "/" + "creatives" + "/"                                 // "/creatives"
				+ creativeId                                              // "/12"
				+ "/listed";                                               // "/listed"

			WebClientRunner.Post(request, (response) =>
			{
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					// Success passes a null error; the response body is not read.
					callback(null);
				}
				else
				{
					error = new Error(response);
					callback(error);
				}
			});
		}

		/// <summary>
		/// Same flow as SendListed, ending in the /played path.
		/// </summary>
		public void SendVideoPlayback(string creativeId, Action<Error> callback)
		{
			if (string.IsNullOrEmpty(FAS.AdSessionId))
			{
				callback(new Error(Error.ErrorCode.AdSessionIdError));
				return;
			}

			if (string.IsNullOrEmpty(creativeId))
			{
				callback(new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			Error error = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionId, FAS.AdSessionId);
			request.Fields.Add("_method", "put");

			request.Url = FAS.SchemeHttps + "://"
				+ ((FASConfig.Instance.environment == FAS.ProvisioningEnvironment.Production) ? AdEndPointProduction : AdEndPointDevelopment)
				+ "/" + "creatives" + "/"                                 // "/creatives"
				+ creativeId                                              // "/12"
				+ "/played";                                               // "/played"

			WebClientRunner.Post(request, (response) =>
			{
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					callback(null);
				}
				else
				{
					error = new Error(response);
					callback(error);
				}
			});
		}

		/// <summary>
		/// Same flow as SendListed, ending in the /app_detail path.
		/// </summary>
		public void SendAppDetailShown(string creativeId, Action<Error> callback)
		{
			if (string.IsNullOrEmpty(FAS.AdSessionId))
			{
				callback(new Error(Error.ErrorCode.AdSessionIdError));
				return;
			}

			if (string.IsNullOrEmpty(creativeId))
			{
				callback(new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			Error error = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionId, FAS.AdSessionId);
			request.Fields.Add("_method", "put");

			request.Url = FAS.SchemeHttps + "://"
				+ ((FASConfig.Instance.environment == FAS.ProvisioningEnvironment.Production) ? AdEndPointProduction : AdEndPointDevelopment)
				+ "/" + "creatives" + "/"                                 // "/creatives"
				+ creativeId                                              // "/12"
				+ "/app_detail";                                          // "/app_detail"

			WebClientRunner.Post(request, (response) =>
			{
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					callback(null);
				}
				else
				{
					error = new Error(response);
					callback(error);
				}
			});
		}

		/// <summary>
		/// Same flow as SendListed, ending in the /converted path.
		/// </summary>
		public void SendConverted(string creativeId, Action<Error> callback)
		{
			if (string.IsNullOrEmpty(FAS.AdSessionId))
			{
				callback(new Error(Error.ErrorCode.AdSessionIdError));
				return;
			}

			if (string.IsNullOrEmpty(creativeId))
			{
				callback(new Error(Error.ErrorCode.InvalidParameters));
				return;
			}

			Error error = null;

			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionId, FAS.AdSessionId);
			request.Fields.Add("_method", "put");

			request.Url = FAS.SchemeHttps + "://"
				+ ((FASConfig.Instance.environment == FAS.ProvisioningEnvironment.Production) ? AdEndPointProduction : AdEndPointDevelopment)
				+ "/" + "creatives" + "/"                                 // "/creatives"
				+ creativeId                                              // "/12"
				+ "/converted";                                           // "/converted"

			WebClientRunner.Post(request, (response) =>
			{
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					callback(null);
				}
				else
				{
					error = new Error(response);
					callback(error);
				}
			});
		}
		
		/// <summary>
		/// When the access token is not valid, the request waits for ReLogIn. If that succeeds, the
		/// method calls itself with the same arguments; otherwise the callback gets an empty list,
		/// null meta and NotLogIn.
		/// </summary>
		public void GetAppList(uint? count, Action<IList<App>, ListMeta, Error> callback)
		{
			IList<App> addApps;

			if (!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn((loginError)=>
				{
					if (loginError == null)
					{
						GetAppList(count, callback);
						return;
					}
					else
					{
						callback(new List<App>(), null, new Error(Error.ErrorCode.NotLogIn));
						return;
					}
				});
				// Returning here stops the request from going out with the invalid token; the
				// retry inside the login callback sends it instead.
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			// List requests authenticate with the session token header, not the ad session id.
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + '/' + FAS.Version);
			
			// With a count of 20 the path is /advertisement/apps?count=20; a null count leaves off
			// the query.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/advertisement" + "/apps"
				+ ((count == null) ? string.Empty : "?count=" + count);
			
			WebClientRunner.Get(request, (response) =>
			{
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					// The boolean result is not used. The out values go straight to the callback,
					// and on failure the list is empty and an error is set.
					App.ParseJsonAdAppList(response.Text, out addApps, out meta, out error);
				}
				else
				{
					error = new Error(response);
					addApps = new List<App>();
				}
				
				callback(addApps, meta, error);
			});
		}

		/// <summary>
		/// Unlike the other list methods, count is not nullable and is always sent, so 0 gives
		/// ?count=0.
		/// </summary>
		public void GetThreadList(uint count, Action<IList<Thread>, ListMeta, Error> callback)
		{
			IList<Thread> threads;

			if (!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn((loginError)=>
				{
					if (loginError == null)
					{
						GetThreadList(count, callback);
						return;
					}
					else
					{
						callback(new List<Thread>(), null, new Error(Error.ErrorCode.NotLogIn));
						return;
					}
				});
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + '/' + FAS.Version);
			
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/advertisement" + "/forum" + "/threads" + "?count=" + count;
			
			WebClientRunner.Get(request, (response) =>
			{
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					Thread.ParseJsonThreadList(response.Text, out threads, out meta, out error);
				}
				else
				{
					error = new Error(response);
					threads = new List<Thread>();
				}
				
				callback(threads, meta, error);
			});
		}
		
		public void GetVideoList(uint? count, Action<IList<Video>, ListMeta, Error> callback)
		{
			IList<Video> videos;
			
			if (!client.AccessToken.IsValid())
			{
				// Same re-login and retry flow as GetAppList.
				client.UserServece.ReLogIn((loginError)=>
				{
					if (loginError == null)
					{
						GetVideoList(count, callback);
						return;
					}
					else
					{
						callback(new List<Video>(), null, new Error(Error.ErrorCode.NotLogIn));
						return;
					}
				});
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + '/' + FAS.Version);
			
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/advertisement" + "/videos"
				+ ((count == null) ? string.Empty : "?count=" + count);
			
			WebClientRunner.Get(request, (response) =>
			                    {
				if (response.Status == System.Net.WebExceptionStatus.Success)
				{
					Video.ParseJsonVideoList(response.Text, out videos, out meta, out error);
				}
				else
				{
					// On failure the response text is logged whatever the configured log level.
					UnityEngine.Debug.Log(response.Text);
					error = new Error(response);
					videos = new List<Video>();
				}
				
				callback(videos, meta, error);
			});
		}
		
		public void GetEventList(uint? count, Action<IList<GameEvent>, ListMeta, Error> callback)
		{
			IList<GameEvent> events;
			
			if (!client.AccessToken.IsValid())
			{
				// Same re-login and retry flow as GetAppList.
				client.UserServece.ReLogIn((loginError)=>
				{
					if (loginError == null)
					{
						GetEventList(count, callback);
						return;
					}
					else
					{
						callback(new List<GameEvent>(), null, new Error(Error.ErrorCode.NotLogIn));
						return;
					}
				});
				return;
			}
			
			Error error = null;
			ListMeta meta = null;
			
			WebClientRequest request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + '/' + FAS.Version);
			
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/advertisement" + "/leaderboard" + "/events"
				+ ((count == null) ? string.Empty : "?count=" + count);
			
			WebClientRunner.Get(request, (response) =>
			{
				// The branches are in the reverse order of the other list methods, but the outcome
				// is the same: an empty list and an Error built from the response on failure.
				if (response.Status != System.Net.WebExceptionStatus.Success)
				{
					error = new Error(response);
					events = new List<GameEvent>();
				}
				else
				{
					GameEvent.ParseJsonEventList(response.Text, out events, out meta, out error);
				}
				
				callback(events, meta, error);
			});
		}
	}
}
