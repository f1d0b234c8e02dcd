/*
 * Produces request signatures by first fetching a one-time token from the server and then
 * computing an HMAC-SHA256 over a description of the request. GenerateSignature calls
 * GetOneTimeToken. When the session token is invalid, GetOneTimeToken logs in again through the
 * client's user service and retries. Otherwise it POSTs to the /security/tokens endpoint with the
 * session token in the headers. Both methods are asynchronous and report only through their
 * callbacks, which receive either a result or an Error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Security.Cryptography;

using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;

using UnityEngine;

namespace Cyvanix.AppSteroid.Services
{
	/// <summary>
	/// SDK内部で使用します、ユーザからは利用しないでください。
	/// </summary>
	public class SecurityService
	{

		// Client
		protected FASClient client;


		//======================================================================
		// Constructers
		//======================================================================

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityService"/> class.
		/// </summary>
		/// <param name="client">Client.</param>
		public SecurityService(FASClient client)
		{
			this.client = client;
		}


		//======================================================================
		// Public Methods
		//======================================================================

		/// <summary>
		/// Generates the signature.
		/// </summary>
		/// <param name="httpMethod">Http method.</param>
		/// <param name="url">URL.</param>
		/// <param name="parameters">Parameters.</param>
		/// <param name="callback">Callback.</param>
		public void GenerateSignature(string httpMethod, string url, List<string> parameters,
		                              Action<string, string, Error> callback)
		{

			GetOneTimeToken((accessToken, error) =>
			{
				if (error != null)
				{
					callback(string.Empty, string.Empty, error);
					return;
				}

				// The HMAC key is the escaped app secret and the escaped one-time token joined by
				// "&", so each signature is bound to the token fetched for it.
				string key = Uri.EscapeDataString(FASConfig.Instance.secretKey) + "&" + Uri.EscapeDataString(accessToken.Token);
				Encoding enc = Encoding.UTF8;

				string encidHttpMethod = Uri.EscapeDataString(httpMethod);
				string encidUri = Uri.EscapeDataString(url);

				// Sorting changes the caller's list in place, and it makes the signature
				// independent of the order in which the parameters were added.
				parameters.Sort();

				string encidParameters = String.Empty;

				for (var i = 0; i < parameters.Count; i++)
				{
					encidParameters += parameters[i];
					if (i != parameters.Count - 1)
					{
						encidParameters += "&";
					}
				}

				// The joined parameters are escaped again as a whole; for example, ["b=2","a=1"]
				// sorts to "a=1&b=2" and becomes "a%3D1%26b%3D2". An empty list gives an empty
				// string.
				string encidNormalized = Uri.EscapeDataString(encidParameters);

				string originalStrJoin = encidHttpMethod + "&" + encidUri + "&" + encidNormalized;

				HMACSHA256 hmac = new HMACSHA256(enc.GetBytes(key));
				byte[] hashedData = hmac.ComputeHash(enc.GetBytes(originalStrJoin));
				hmac.Clear();

				string signature = System.Convert.ToBase64String(hashedData);

				// The token is returned alongside the signature because the signature was keyed
				// with it.
				callback(accessToken.Token, signature, error);
				return;

			});

		}


		/// <summary>
		/// Gets the one time token.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void GetOneTimeToken(Action<AccessToken, Error> callback)
		{
			if (!client.AccessToken.IsValid())
			{
				// After a successful re-login the whole method runs again with the refreshed
				// session. A failed re-login reports NotLogIn, and no token request is sent.
				client.UserServece.ReLogIn((loginError) =>
				{
					if (loginError == null)
					{
						GetOneTimeToken(callback);
					}
					else
					{
						callback(null, new Error(Error.ErrorCode.NotLogIn));
					}
					return;
				});

				return;
			}

			Dictionary<string, string> header = new Dictionary<string, string>();
			header.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			header.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			header.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			header.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWForm form = new WWWForm();
			// A single placeholder field gives the POST a non-empty body via form.data.
			form.AddField("Unity", "dummy");

			string url = FAS.SchemeHttps + "://" + FAS.Host + "/security/tokens";
			WWWRequest request 
				= new WWWRequest(url, header, Method.POST, form.data);

			AccessToken accessToken = null;
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (response) =>
			{
				// Both 201 Created and 200 OK count as success. Any other status becomes an Error
				// built from the status and response body, and the callback receives a null token.
				if ((response.Status != (int)HttpStatusCode.Created) &&
				    (response.Status != (int)HttpStatusCode.OK))
				{
					error = new Error((int)response.Status, response.Text);

					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
						UnityEngine.Debug.LogError(error.ToString());
				}
				else
				{
					accessToken = AccessToken.ParseJson(response.Text, out error);
				}

				callback(accessToken, error);
				return;
			});
		}
	}
}
