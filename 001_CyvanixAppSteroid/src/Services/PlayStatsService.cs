/*
 * Fetches play statistics over HTTPS for the signed-in client. Each method first checks the access
 * token. If the token is not valid, it calls ReLogIn and runs itself again once login succeeds,
 * and otherwise reports NotLogIn with null results. It then sends a GET with the Accept, session,
 * application id and SDK version headers. The callback is run from the delegate passed to
 * WebClientRunner.Get: status 0 is parsed with Stat.ParseJsonStatList, and any other status
 * becomes an Error built from the response with an empty list.
 */
using System;
using System.Collections.Generic;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Services
{
	public class PlayStatsService {

		protected FASClient client;
		public PlayStatsService(FASClient client)
		{
			this.client = client;
		}

		/// <summary>
		/// Gets the stat list.
		/// </summary>
		/// <returns>The stat list.</returns>
		/// <param name="userIds">User identifiers.</param>
		/// <param name="callback">Callback.</param>
		public void GetStatList(string[] userIds , Action<IList<Stat> , ListMeta , Error> callback)
		{
			if(!client.AccessToken.IsValid()){
				client.UserServece.ReLogIn( loginError => {
					if(loginError == null) {
						// ログイン成功時
						GetStatList(userIds , callback);
					} else {
						// ログイン失敗時
						callback(null , null , new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			} 
			Error error = null;
			ListMeta meta = null;
			IList<Stat> stats;
			WebClientRequest request = new WebClientRequest ();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept ,FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			string param = string.Empty;
			// A null array adds no query. For example, {"a","b"} gives "?user_id[]=a&user_id[]=b",
			// and an empty array gives just "?".
			if(userIds != null){
				param = "?";
				for(int i = 0 ; i < userIds.Length ; i++){
					param += "user_id[]=" + userIds[i];
					if(i != userIds.Length - 1) {
						param += "&";
					}
				}
			}
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/play_stats" + param;
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if(response.Status == 0) {
					Stat.ParseJsonStatList(response.Text, out stats , out meta , out error);
					callback(stats , meta , error);
				} else {
					error = new Error(response);
					// On an HTTP failure the list is empty rather than null, unlike the
					// login-failure path, so callers should check error rather than null.
					callback(new List<Stat>() , null , error);
				}
			});
		}

		/// <summary>
		/// Gets my stat.
		/// </summary>
		/// <returns>The my stat.</returns>
		/// <param name="callback">Callback.</param>
		public void GetAccountStat(Action<IList<Stat> , ListMeta , Error> callback)
		{
			// This takes the same token and re-login path as GetStatList, but for the account
			// endpoint and with no query parameters.
			if(!client.AccessToken.IsValid()){
				client.UserServece.ReLogIn( loginError => {
					if(loginError == null) {
						// ログイン成功時
						GetAccountStat(callback);
					} else {
						// ログイン失敗時
						callback(null , null , new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			} 
			ListMeta meta = null;
			Error error = null;
			IList<Stat> stats;
			WebClientRequest request = new WebClientRequest ();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept ,FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/account/play_stats";
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if(response.Status == 0) {
					Stat.ParseJsonStatList(response.Text, out stats , out meta , out error);
					callback(stats , meta , error);
				} else {
					error = new Error(response);
					callback(new List<Stat>() , null , error);
				}
			});
		}
	}
}
