/*
 * Wraps a web API's leaderboard, score, ranking, game-event and eventboard endpoints as methods
 * that return nothing and report results only through callbacks. Each method that sends a request
 * first checks the client's access token. If the token is invalid, it calls ReLogIn and then calls
 * itself again with the same arguments, or reports a NotLogIn error if login fails. It then builds
 * the accept, session-token, app-id and SDK-version headers plus a URL, and sends the request with
 * either WebClientRunner.Get or FAS.Instance.WWWRunner.DoRequest. The response delegate either
 * builds an Error or parses the body with the matching model parser. Shared state is the injected
 * FASClient plus the FASConfig.Instance and FAS.Instance singletons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using System.Net;

namespace Cyvanix.AppSteroid.Services
{
	/// <summary>
	/// Holds no per-request state: every call builds its own headers and URL and finishes inside an
	/// asynchronous callback, so several calls can be in flight at once.
	/// </summary>
	public class LeaderboardService
	{
		/// <summary>
		/// Supplies the session token for every request header, the validity check done before each
		/// request, and the UserServece used to log in again; ReportScore instead reaches
		/// SecurityService through FAS.Instance.Client.
		/// </summary>
		protected FASClient client;

		public LeaderboardService(FASClient client)
		{
			this.client = client;
		}

		// ===============================================================
		// Leaderboard
		// ===============================================================

		public static readonly uint DefaultPageNumber = 1;

		/// <summary>
		/// リーダーボード一覧取得
		/// </summary>
		/// <param name="callback">ページごとのリーダーボードの配列、 リーダーボードに関するパラメータ、 エラー情報</param>
		public void GetLeaderboardList(Action<IList<Leaderboard>, ListMeta, Error> callback)
		{
			// Page 1 is the default page number, so the request URL carries no page query.
			GetLeaderboardList(DefaultPageNumber, callback);
		}

		/// <summary>
		/// リーダーボード一覧取得
		/// </summary>
		/// <param name="page">ページ数</param>
		/// <param name="callback">ページごとのリーダーボードの配列、 リーダーボードに関するパラメータ、 エラー情報</param>
		public void GetLeaderboardList(uint page, Action<IList<Leaderboard>, ListMeta, Error> callback)
		{
			// An expired or invalid token triggers an asynchronous login; on success the whole
			// call restarts and the token is checked again, and on failure the callback gets an
			// empty list, null meta and a NotLogIn error. The return below stops this call from
			// sending a request with the old token.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetLeaderboardList(page, callback);
					}
					else
					{
						callback.Invoke(new List<Leaderboard>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			// These locals are captured by the response delegate and are assigned only once the
			// request completes.
			Error error = null;
			IList<Leaderboard> leaderboards;
			ListMeta meta = null;

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// The page query is added only for pages other than 1: page 1 gives "/leaderboards"
			// and page 3 gives "/leaderboards?page=3".
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards" + (page == DefaultPageNumber ? string.Empty : "?page=" + page);
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				// WebClientRunner reports a transport status rather than an HTTP code; any
				// non-Success status gives an Error built from the response, an empty list and
				// null meta.
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(new List<Leaderboard>(), null, error);
				}
				else
				{
					// The parser fills the list, meta and error through out parameters, and all
					// three are passed on as they are, so a parse error can arrive together with
					// whatever list the parser produced.
					Leaderboard.ParseJsonLeaderboardList(response.Text, out leaderboards, out meta, out error);
					callback.Invoke(leaderboards, meta, error);
				}
			});
		}

		/// <summary>
		/// リーダーボード取得
		/// </summary>
		/// <param name="leaderboardId">リーダーボード ID</param>
		/// <param name="callback">リーダーボード情報、 エラー情報</param>
		public void GetLeaderboard(string leaderboardId, Action<Leaderboard, Error> callback)
		{
			// Uses the same re-login and retry pattern as GetLeaderboardList; on login failure the
			// callback gets a null leaderboard.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetLeaderboard(leaderboardId, callback);
					}
					else
					{
						callback.Invoke(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// leaderboardId is appended to the path as given, so "abc" requests
			// "/leaderboards/abc".
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards/" + leaderboardId;
			Error error = null;
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(null, error);
				}
				else
				{
					// On a successful transport status the body is parsed; ParseJson reports
					// problems through its out error, which is passed along with its return value.
					var leaderboard = Leaderboard.ParseJson(response.Text, out error);
					callback.Invoke(leaderboard, error);
				}
			});
		}

		// ------------------------------------------------
		/// <summary>
		/// スコア送信
		/// </summary>
		/// <param name="leaderboardId">Leaderboard ID</param>
		/// <param name="value">スコア</param>
		/// <param name="callback">送信したスコア情報、 エラー情報</param>
		public void ReportScore(string leaderboardId,int value,Action<Score, Error> callback)
		{
			// DateTime.MinValue tells the full overload that no creation time was given, so no
			// created_at field is sent.
			ReportScore (leaderboardId, value, DateTime.MinValue, callback);
		}

		/// <summary>
		/// スコア送信
		/// </summary>
		/// <param name="leaderboardId">Leaderboard ID</param>
		/// <param name="value">スコア</param>
		/// <param name="createdAt">スコアの生成日時</param>
		/// <param name="callback">送信したスコア情報、 エラー情報</param>
		public void ReportScore(string leaderboardId,int value,DateTime createdAt,Action<Score, Error> callback)
		{
			// On login failure the callback gets a null score and a NotLogIn error; on success the
			// four-argument overload runs again with the same createdAt.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						ReportScore(leaderboardId, value, createdAt, callback);
					}
					else
					{
						callback.Invoke(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Score score = null;
			Error error = null;

			// This path uses a plain header dictionary because the request is sent through
			// WWWRequest, which takes headers and a form body instead of a WebClientRequest.
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// The POST body fields and the parValue strings below carry the same key=value pairs
			// in the same order. The signature is computed over parValue, so a field added to only
			// one of them makes the signed parameters differ from the body that is sent.
			WWWForm form = new WWWForm();
			form.AddField("leaderbord_id", leaderboardId);
			form.AddField("value", value);
			List<string> parValue = new List<string>();
			parValue.Add("leaderbord_id=" + leaderboardId);
			parValue.Add("value=" + value);
			// A created_at field is sent only when the caller passed a value other than
			// DateTime.MinValue, formatted with the sortable "s" pattern yyyy-MM-ddTHH:mm:ss,
			// which carries no offset.
			if(createdAt.CompareTo(DateTime.MinValue) != 0){
				form.AddField("created_at",createdAt.ToString("s"));
				parValue.Add("created_at=" + createdAt.ToString("s"));
			}

			// The same url string is both signed and requested, so any change to it must hold for
			// both uses.
			string url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards/" + leaderboardId + "/scores";

			// Signature generation is asynchronous; if it fails, the callback gets null and that
			// error, and no POST is sent.
			FAS.Instance.Client.SecurityService.GenerateSignature("POST", url, parValue, delegate(string securityToken, string signature, Error _error) {
				if(_error != null){
					callback.Invoke(null, _error);
					return;
				}
				// The signature header value has the form
				// security_token="<token>",signature="<signature>", and it must be added before
				// the WWWRequest is built from the headers.
				headers.Add(FAS.HeaderSignature, "security_token=\"" + securityToken + "\",signature=\"" + signature + "\"");
				WWWRequest request = new WWWRequest(url, headers, Method.POST, form.data);
				FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response) {
					// Both 200 and 201 count as success; any other HTTP status becomes an Error
					// built from the status code and the response text.
					if(response.Status != 200 && response.Status != 201){
						error = new Error(response.Status, response.Text);
						callback.Invoke(null, error);
					}else{
						score = Score.ParseJson(response.Text, out error);
						callback.Invoke(score, error);
					}

				});
			});

		}




		// スコア取得
		/// <summary>
		/// スコア取得
		/// </summary>
		/// <param name="leaderboardId">Leaderboard ID</param>
		/// <param name="scoreId">Score ID</param>
		/// <param name="callback">スコア情報、 エラー情報</param>
		public void GetScore(string leaderboardId, string scoreId, Action<Score, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets a null score.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetScore(leaderboardId, scoreId, callback);
					}
					else
					{
						callback.Invoke(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string,string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// Plain GET through the WWW runner to /leaderboards/{leaderboardId}/scores/{scoreId},
			// with no signature header.
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards/" + leaderboardId + "/scores/" + scoreId, headers, Method.GET);
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response) {
				// Only status 200 counts as success here; the parsed score and any parse error are
				// passed on together.
				if(response.Status != 200){
					error = new Error(response.Status, response.Text);
					callback.Invoke(null, error);
				}else{
					var score = Score.ParseJson(response.Text, out error);
					callback.Invoke(score, error);
				}
			});



		}

		// スコア削除
		/// <summary>
		/// スコア削除
		/// </summary>
		/// <param name="leaderboardId">Leaderboard ID</param>
		/// <param name="scoreId">Score ID</param>
		/// <param name="callback">エラー情報</param>
		public void DeleteScore(string leaderboardId, string scoreId, Action<Error> callback)
		{
			// Same re-login and retry pattern; on login failure the only callback argument is the
			// NotLogIn error.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						DeleteScore(leaderboardId, scoreId, callback);
					}
					else
					{
						callback.Invoke(new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string,string> headers = new Dictionary<string, string>();
			headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add (FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			WWWForm form = new WWWForm();
			// The deletion is sent as a POST whose form carries _method=delete, not as an HTTP
			// DELETE request.
			form.AddField("_method", "delete");
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards/" + leaderboardId + "/scores/" + scoreId, headers, Method.POST, form.data);
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response) {
				// Statuses 200 and 204 count as success, and the callback then gets the still-null
				// error; no response body is parsed.
				if(response.Status != 200 && response.Status != 204){
					error = new Error(response.Status, response.Text);
					callback.Invoke(error);
				}else{
					callback.Invoke(error);
				}
			});

		}

		// ------------------------------------------------

		DateTime CalcDailyStartTime(){
			// Builds a UTC time from the configured daily start hour and minute. It steps back one
			// day from now, shifts by utcOffset hours so the Year, Month and Day parts are read in
			// that offset, places the start time on that date, and steps back one more day if the
			// result is later than now in the same offset. Finally it shifts back to UTC.
			DateTime currentUTCTime = DateTime.UtcNow;
			DateTime backOneDaysTime = currentUTCTime.AddDays (-1);
			// Adding utcOffset hours turns UTC fields into the calendar fields of the configured
			// offset. For example, with an offset of 9, 20:00 UTC becomes 05:00 on the next day.
			DateTime utcTimeSheatOffset = backOneDaysTime.AddHours (FASLeaderboard.utcOffset);
			// DateTimeKind.Utc is set even though the fields are offset-shifted; the comparison
			// below is made against UtcNow shifted by the same offset, so both sides share the
			// same frame.
			DateTime resetTimeSheatOffset = new DateTime (utcTimeSheatOffset.Year, 
				                                           utcTimeSheatOffset.Month, 
				                                           utcTimeSheatOffset.Day, 
				                                           FASLeaderboard.dailyStartTimeHour, 
				                                           FASLeaderboard.dailyStartTimeMinute, 
				                                           0, DateTimeKind.Utc);
			// If the candidate reset time is still ahead of the current offset time, it moves back
			// one full day so the returned time is never in the future.
			if(resetTimeSheatOffset.CompareTo(DateTime.UtcNow.AddHours (FASLeaderboard.utcOffset)) > 0){
				resetTimeSheatOffset = resetTimeSheatOffset.AddDays (-1);
			}
			// Subtracting utcOffset hours undoes the earlier shift, giving a real UTC instant.
			DateTime resetTime = resetTimeSheatOffset.AddHours (-FASLeaderboard.utcOffset);

			return resetTime;
		}

		/// <summary>
		/// Weekly counterpart of CalcDailyStartTime. It moves from now to the configured start
		/// weekday within the current UTC week, shifts by utcOffset, places the weekly start hour
		/// and minute on that date, and steps back seven days if the result lies in the future.
		/// Finally it shifts back to UTC.
		/// </summary>
		DateTime CalcWeeklyStartTime(){
			DateTime currentUTCTime = DateTime.UtcNow;
			// The day difference uses the UTC weekday of now, not the weekday in the offset. For
			// example, with a start day of Monday (1) and a UTC weekday of Wednesday (3), this
			// adds -2 days; with a start day later in the week than today, it adds a positive
			// number of days.
			DateTime backToWeekFirstDayTime = currentUTCTime.AddDays ((int)FASLeaderboard.weeklyStartDayOfWeek - (int)DateTime.UtcNow.DayOfWeek);
			DateTime newWeekFirstDayTimeSheatOffset = backToWeekFirstDayTime.AddHours (FASLeaderboard.utcOffset);
			DateTime resetTimeSheatOffset = new DateTime (newWeekFirstDayTimeSheatOffset.Year, 
				                                          newWeekFirstDayTimeSheatOffset.Month, 
				                                          newWeekFirstDayTimeSheatOffset.Day,
				                                          FASLeaderboard.weeklyStartTimeHour, 
				                                          FASLeaderboard.weeklyStartTimeMinute, 
				                                          0, 
				                                          DateTimeKind.Utc);
			// A start day that is later in the week, or a start time later today, leaves the
			// candidate in the future, so it moves back one whole week.
			if(resetTimeSheatOffset.CompareTo(DateTime.UtcNow.AddHours (FASLeaderboard.utcOffset)) > 0){
				resetTimeSheatOffset = resetTimeSheatOffset.AddDays (-7);
			}
			// Converts the offset-frame time back to a real UTC instant.
			DateTime resetTime = resetTimeSheatOffset.AddHours (-FASLeaderboard.utcOffset);

			return resetTime;
		}


		/// <summary>
		/// ユーザーのスコア一覧取得
		/// </summary>
		/// <param name="leaderboardId">Leaderboard ID</param>
		/// <param name="userId">ユーザー ID</param>
		/// <param name="startTime">ランキング集計開始時刻</param>
		/// <param name="callback">スコアの配列、 スコアに関するパラメータ、 エラー情報</param>
		public void GetUserScoreList(string leaderboardId,string userId, DateTime startTime ,Leaderboard.UsedScoreTypes sortBy ,uint page ,Action<IList<Score>,ListMeta,Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets an empty score
			// list, null meta and NotLogIn.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetUserScoreList(leaderboardId, userId, startTime, sortBy, page, callback);
					}
					else
					{
						callback.Invoke(new List<Score>(),null ,new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			List<string> paramList = new List<string>();
			// DateTime.MinValue means no start_time filter. Other values are written in the
			// round-trip "O" format and URL-escaped, because that format contains characters such
			// as ':' that are reserved in a query string.
			if(startTime.CompareTo(DateTime.MinValue) != 0){
				paramList.Add("start_time=" + Uri.EscapeDataString(startTime.ToString("O")));
			}
			// Any sort type other than BestScore is sent as sort_by=recent_score; BestScore is the
			// default, so nothing is sent for it.
			if(sortBy != Leaderboard.UsedScoreTypes.BestScore){
				paramList.Add("sort_by=recent_score");
			}
			if(page != DefaultPageNumber){
				paramList.Add("page=" + page);
			}
			// The parameters are joined with '&' after a leading '?'. With no parameters the URL
			// ends in a bare "?", and with two it becomes "?a&b".
			string param = "?";
			for (int i = 0; i < paramList.Count; i++) {
				param += paramList[i];
				if(i != paramList.Count - 1){
					param += "&";
				}
			}

			// The URL is /leaderboards/{leaderboardId}/users/{userId}/scores followed by the
			// query, sent as a GET through the WWW runner.
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards/" + leaderboardId + "/users/" + userId + "/scores" + param, headers, Method.GET);
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response) {
				if(response.Status != 200){
					error = new Error(response.Status, response.Text);
					callback.Invoke(new List<Score>(), null ,error);
				}else{
					IList<Score> scores;
					ListMeta meta;
					// ParseJsonScoreList takes meta before scores, the reverse of the order used
					// by the leaderboard list parser; the callback still receives scores first.
					Score.ParseJsonScoreList(response.Text, out meta, out scores, out error);
					callback.Invoke(scores,meta, error);
				}
			});



		}

		/// <summary>
		/// ランキングのプレイヤー数を取得
		/// </summary>
		/// <param name="leaderboardId">リーダーボードID</param>
		/// <param name="period">集計期間</param>
		/// <param name="onlyFriends">フレンドだけを含める</param>
		/// <param name="callback">ランキングのプレイヤー数</param>
		public void GetPlayerCount(string leaderboardId , FASLeaderboard.Period period, bool onlyFriends, Action<int> callback){
			// Requests the first ranking page and reports only meta.TotalCount cast to int. Any
			// error, including a failed login, is reported as 0, so the callback cannot tell a
			// failure from an empty ranking.
			GetRanking (leaderboardId, period, onlyFriends, DefaultPageNumber, delegate(IList<Score> scores, ListMeta meta ,Error error) {
				if(error != null){
					callback(0);
				}else{
					callback((int)meta.TotalCount);
				}
			});
		}

		/// <summary>
		/// ランキング取得
		/// </summary>
		/// <param name="leaderboardId">Leaderboard ID</param>
		/// <param name="period">集計期間</param>
		/// <param name="onlyFriends">フレンドだけを含める</param>
		/// <param name="page">ページ番号</param>
		/// <param name="callback">ランキングの配列、 スコアに関するパラメータ、 エラー情報</param>
		public void GetRanking(string leaderboardId, FASLeaderboard.Period period, bool onlyFriends, uint page, Action<IList<Score>, ListMeta, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets an empty score
			// list, null meta and NotLogIn.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetRanking(leaderboardId, period, onlyFriends, page, callback);
					}
					else
					{
						callback.Invoke(new List<Score>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			List<string> paramList = new List<string>();
			// The Whole period is the default and is not sent; any other period is sent as its
			// enum name in lowercase.
			if(period != FASLeaderboard.Period.Whole){
				paramList.Add("period=" + period.ToString().ToLower());
			}
			if(onlyFriends){
				paramList.Add("only_friends=true");
			}
			if(page != DefaultPageNumber){
				paramList.Add("page=" + page);
			}
			string param = "?";
			for (int i = 0; i < paramList.Count; i++) {
				param += paramList[i];
				if(i != paramList.Count - 1){
					param += "&";
				}
			}
			// The URL is /leaderboards/{leaderboardId}/ranking plus the query; with only friends
			// on page 2 it ends "/ranking?only_friends=true&page=2".
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards/" + leaderboardId + "/ranking" + param;

			Error error = null;
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(new List<Score>(), null, error);
				}
				else
				{
					ListMeta meta = null;
					IList<Score> scores;
					// As in GetUserScoreList, meta comes before scores in the parser's out
					// parameters.
					Score.ParseJsonScoreList(response.Text, out meta, out scores, out error);
					callback.Invoke(scores, meta, error);
				}
			});
		}

		// ユーザーのランキング情報の取得

		/// <summary>
		/// ユーザーのランキング情報の取得
		/// </summary>
		/// <param name="leaderboardId">Leaderboard ID</param>
		/// <param name="userId">ユーザー ID</param>
		/// <param name="period">集計期間</param>
		/// <param name="onlyFriends">フレンドだけを含める</param>
		/// <param name="callback">ユーザーのスコア情報、 ランキング順位、 エラー情報</param>
		public void GetUserRanking(string leaderboardId, string userId, FASLeaderboard.Period period, bool onlyFriends, Action<Rank, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets a null Rank.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetUserRanking(leaderboardId, userId, period, onlyFriends, callback);
					}
					else
					{
						callback.Invoke(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Dictionary<string,string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			List<string> paramList = new List<string>();
			// Builds the same period and friends filters as GetRanking, but with no page
			// parameter, because this call returns a single rank.
			if(period != FASLeaderboard.Period.Whole){
				paramList.Add("period=" + period.ToString().ToLower());
			}
			if(onlyFriends){
				paramList.Add("only_friends=true");
			}
			string param = "?";
			for (int i = 0; i < paramList.Count; i++) {
				param += paramList[i];
				if(i != paramList.Count - 1){
					param += "&";
				}
			}
			// Sent through the WWW runner, so success means HTTP 200 and failures carry the status
			// code and body text.
			WWWRequest request = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host + "/leaderboards/" + leaderboardId + "/users/" + userId + "/rank" + param, headers, Method.GET);
			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, delegate(WWWRequest response) {
				if(response.Status != 200){
					error = new Error(response.Status, response.Text);
					callback.Invoke(null, error);
				}else{
					// Rank.ParseJson reports parse problems through its out error, which is passed
					// along with the parsed rank.
					Rank rank = Rank.ParseJson(response.Text, out error);
					callback.Invoke(rank, error);
				}
			});


		}

		// ===============================================================
		// GameEvent
		// ===============================================================

		/// <summary>
		/// 開催中、ないし終了したイベントの一覧を取得する
		/// </summary>
		/// <param name="page">ページ数</param>
		/// <param name="status">イベント開催状態</param>
		/// <param name="callback">ページごとのイベントの配列、 イベントに関するパラメータ、 エラー情報</param>
		public void GetEventList(uint page, GameEvent.Status status,  Action<IList<GameEvent>, ListMeta, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets an empty event
			// list, null meta and NotLogIn.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetEventList(page, status, callback);
					}
					else
					{
						callback.Invoke(new List<GameEvent>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Error error = null;
			IList<GameEvent> events;
			ListMeta meta = null;

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// The status filter is always present, so the page is appended with '&': page 2 gives
			// "/leaderboard/events?status=<lowercase status>&page=2". This path uses the singular
			// "leaderboard" segment.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboard/events?status="+status.ToString().ToLower()+(page == DefaultPageNumber ? string.Empty : "&page=" + page);
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(new List<GameEvent>(), null, error);
				}
				else
				{
					GameEvent.ParseJsonEventList(response.Text, out events, out meta, out error);
					callback.Invoke(events, meta, error);
				}
			});
		}

		/// <summary>
		/// イベント情報の取得
		/// </summary>
		/// <param name="eventId">GameEvent ID</param>
		/// <param name="callback">ゲームイベント情報、 エラー情報</param>
		public void GetEvent(string eventId, Action<GameEvent, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets a null event.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetEvent(eventId, callback);
					}
					else
					{
						callback.Invoke(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			// The SDK version header names iOS or Android according to the running platform; on
			// any other platform, such as the editor, the header is left out.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboard/events/" + eventId;
			GameEvent gameEvent = null;
			Error error = null;
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
				}
				else
				{
					gameEvent = GameEvent.ParseJson(response.Text, out error);
				}
				// A single callback serves both branches: after a transport failure gameEvent is
				// still null and error is set.
				callback.Invoke(gameEvent, error);
			});
		}

		// ===============================================================
		// Eventboard
		// ===============================================================

		/// <summary>
		/// ゲームイベントに紐づくイベントボードの一覧取得
		/// </summary>
		/// <param name="page">ページ番号</param>
		/// <param name="eventId">GameEvent ID</param>
		/// <param name="callback">イベントボードの配列、 ページに関するパラメータ、 エラー情報</param>
		public void GetEventboardList(uint page, string eventId, Action<IList<Eventboard>, ListMeta, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets an empty
			// eventboard list, null meta and NotLogIn.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetEventboardList(page, eventId, callback);
					}
					else
					{
						callback.Invoke(new List<Eventboard>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Error error = null;
			IList<Eventboard> eventboards;
			ListMeta meta = null;

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// Lists the eventboards of one game event; the page query is added only for pages
			// other than 1.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboard/events/" + eventId + "/eventboards" + (page == DefaultPageNumber ? string.Empty : "?page=" + page);
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(new List<Eventboard>(), null, error);
				}
				else
				{
					Eventboard.ParseJsonEventboardList(response.Text, out eventboards, out meta, out error);
					callback.Invoke(eventboards, meta, error);
				}
			});
		}

		/// <summary>
		/// アプリに紐づくイベントボードで開催中、ないし終了したものの一覧を取得する
		/// </summary>
		/// <param name="page">ページ番号</param>
		/// <param name="callback">イベントボードの配列、 ページに関するパラメータ、 エラー情報</param>
		public void GetAllEventboardList(uint page, Action<IList<Eventboard>, ListMeta, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets an empty
			// eventboard list.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetAllEventboardList(page, callback);
					}
					else
					{
						callback.Invoke(new List<Eventboard>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Error error = null;
			IList<Eventboard> eventboards;
			ListMeta meta = null;

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// Lists the eventboards of the whole app rather than of one event; page 1 sends no
			// query.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboard/eventboards" + (page == DefaultPageNumber ? string.Empty : "?page=" + page);
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(new List<Eventboard>(), null, error);
				}
				else
				{
					Eventboard.ParseJsonEventboardList(response.Text, out eventboards, out meta, out error);
					callback.Invoke(eventboards, meta, error);
				}
			});
		}

		/// <summary>
		/// イベントボード情報の取得
		/// </summary>
		/// <param name="eventboardId">Eventboard ID</param>
		/// <param name="callback">イベントボード情報、 エラー情報</param>
		public void GetEventboard(string eventboardId, Action<Eventboard, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets a null
			// eventboard.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetEventboard(eventboardId, callback);
					}
					else
					{
						callback.Invoke(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			// Like GetEvent, the SDK header follows the running platform and is left out on
			// platforms other than iOS and Android.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformIOS + "/" + FAS.Version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			}
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboard/eventboards/" + eventboardId;
			Eventboard eventboard = null;
			Error error = null;
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
				}
				else
				{
					eventboard = Eventboard.ParseJson(response.Text, out error);
				}
				// The callback is invoked once after either branch, with eventboard left null if
				// the transport failed.
				callback.Invoke(eventboard, error);
			});
		}

		/// <summary>
		/// イベントボードのランキング取得
		/// </summary>
		/// <param name="eventboardId">Eventboard ID</param>
		/// <param name="onlyFriends">フレンドだけを含める</param>
		/// <param name="page">ページ番号</param>
		/// <param name="callback">ランキングの配列、 ページに関するパラメータ、 エラー情報</param>
		public void GetEventboardRanking(string eventboardId, bool onlyFriends, uint page, Action<IList<Score>, ListMeta, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets an empty score
			// list, null meta and NotLogIn.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetEventboardRanking(eventboardId, onlyFriends, page, callback);
					}
					else
					{
						callback.Invoke(new List<Score>(), null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			List<string> paramList = new List<string>();
			if(onlyFriends){
				paramList.Add("only_friends=true");
			}
			if(page != DefaultPageNumber){
				paramList.Add("page=" + page);
			}
			// The query is joined the same way as in GetRanking; with no friends filter and page 1
			// the URL ends in "/ranking?".
			string param = "?";
			for (int i = 0; i < paramList.Count; i++) {
				param += paramList[i];
				if(i != paramList.Count - 1){
					param += "&";
				}
			}
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboard/eventboards/" + eventboardId + "/ranking" + param;
			Error error = null;
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(new List<Score>(), null, error);
				}
				else
				{
					ListMeta meta = null;
					IList<Score> scores;
					// As in the other ranking calls, the parser takes meta before scores.
					Score.ParseJsonScoreList(response.Text, out meta, out scores, out error);
					callback.Invoke(scores, meta, error);
				}
			});
		}

		/// <summary>
		/// ユーザーのランキング情報の取得
		/// </summary>
		/// <param name="eventboardId">Eventboard ID</param>
		/// <param name="userId">ユーザー ID</param>
		/// <param name="onlyFriends">フレンドだけを含める</param>
		/// <param name="callback">ユーザーのスコア情報、 ユーザーのランク情報、 エラー情報</param>
		public void GetEventboardUserRanking(string eventboardId, string userId, bool onlyFriends, Action<Rank, Error> callback)
		{
			// Same re-login and retry pattern; on login failure the callback gets a null Rank.
			if (!this.client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn(delegate (Error loginError) {
					if (loginError == null)
					{
						GetEventboardUserRanking(eventboardId, userId, onlyFriends, callback);
					}
					else
					{
						callback.Invoke(null, new Error(Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			var request = new WebClientRequest();
			request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// The friends filter is the only possible query here, so it is appended directly with
			// '?' and the URL has no trailing "?" when the filter is off.
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/leaderboard/eventboards/" + eventboardId + "/users/" + userId + "/rank" + (!onlyFriends ? string.Empty : "?only_friends=true");
			Error error = null;
			WebClientRunner.Get(request, delegate(WebClientResponse response) {
				if (response.Status != WebExceptionStatus.Success)
				{
					error = new Error(response);
					callback.Invoke(null, error);
				}
				else
				{
					// On a successful transport status the body is parsed into a Rank, and any
					// parse error is passed alongside it.
					Rank rank = Rank.ParseJson(response.Text, out error);
					callback.Invoke(rank, error);
				}
			});
		}	

	}

}
