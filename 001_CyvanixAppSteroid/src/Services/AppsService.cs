/*
 * AppsService fetches an app's details and its forum threads, videos and leaderboard events, all
 * with the same pattern. If the client's token is invalid, it calls ReLogIn and re-invokes itself
 * with the same arguments, or reports NotLogIn if re-login fails. Otherwise it builds an HTTPS GET
 * under /apps/{appId} with accept, session token, application id and SDK-version headers, and
 * sends it through WebClientRunner. On transport success it parses the JSON and passes on any
 * parse error. Otherwise it wraps the response in an Error. The list methods hand callbacks an
 * empty list and null meta on failure, never a null list.
 */
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Services {
    /// <summary>
    /// Appsに対するサービス
    /// </summary>
    public class AppsService {
        /// <summary>通信クライアント</summary>
        protected FASClient client;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="client">クライアント</param>
        public AppsService(FASClient client) {
            // The client supplies the access token and UserServece for every call, so both must
            // exist before any method here runs.
            this.client = client;
        }

        /// <summary>
        /// アプリケーション詳細の取得
        /// </summary>
        /// <param name="appId">アプリケーションID</param>
        /// <param name="callback">コールバック</param>
        public void GetApp(string appId, System.Action<App, Error> callback) {
            // After a successful ReLogIn the method calls itself again, which re-checks the token
            // before building the request. The callback therefore fires once, either from the
            // retry or with NotLogIn.
            if (!this.client.AccessToken.IsValid()) {
                this.client.UserServece.ReLogIn((Error loginError) => {
                    if (loginError != null) {
                        callback(null, new Error(Error.ErrorCode.NotLogIn));
                    }
                    else {
                        this.GetApp(appId, callback);
                    }
                });
                return;
            }

            // The error is declared here so the response lambda can assign it and pass it to the
            // callback.
            Error error = null;

            WebClientRequest cli = new WebClientRequest();
            cli.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            cli.Headers.Add(FAS.HeaderSessionToken, this.client.AccessToken.Token);
            cli.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            cli.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
            cli.Url = FAS.SchemeHttps + "://" + FAS.Host + "/apps/" + appId;
            WebClientRunner.Get(cli, (WebClientResponse response) => {
                if (response.Status == System.Net.WebExceptionStatus.Success) {
                    // ParseJson's app and error are passed together, so a caller may receive an
                    // app and an error at the same time.
                    App app = App.ParseJson(response.Text, out error);
                    callback(app, error);
                }
                else {
                    error = new Error(response);
                    callback(null, error);
                }
            });
        }


        /// <summary>
        /// スレッド一覧の取得
        /// </summary>
        /// <param name="page">取得ページ数</param>
        /// <param name="perPage">1ページに取得する結果数</param>
        /// <param name="appId">アプリケーションID</param>
        /// <param name="callback">コールバック</param>
        public void GetThreadList(uint page, uint? perPage, string appId, System.Action<IList<Thread>, ListMeta, Error> callback) {
            if (!this.client.AccessToken.IsValid()) {
                this.client.UserServece.ReLogIn((Error loginError) => {
                    if (loginError != null) {
                        // On login failure the callback still gets an empty list, so callers can
                        // iterate without a null check.
                        callback(new List<Thread>(), null, new Error(Error.ErrorCode.NotLogIn));
                    }
                    else {
                        this.GetThreadList(page, perPage, appId, callback);
                    }
                });
                return;
            }

            IList<Thread> threads;
            Error error = null;
            ListMeta meta = null;

            WebClientRequest cli = new WebClientRequest();
            cli.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            cli.Headers.Add(FAS.HeaderSessionToken, this.client.AccessToken.Token);
            cli.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            cli.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
            // Example: page 2 with perPage null gives ".../threads?page=2". The same page with
            // perPage 20 gives ".../threads?page=2&per_page=20".
            cli.Url = FAS.SchemeHttps + "://" + FAS.Host + "/apps/" + appId + "/forum/threads?" + "page=" + page + ((perPage == null) ? string.Empty : "&per_page=" + perPage);
            WebClientRunner.Get(cli, (WebClientResponse response) => {
                if (response.Status == System.Net.WebExceptionStatus.Success) {
                    Thread.ParseJsonThreadList(response.Text, out threads, out meta, out error);
                    callback(threads, meta, error);
                }
                else {
                    error = new Error(response);
                    callback(new List<Thread>(), null, error);
                }
            });
        }

        /// <summary>
        /// ビデオ一覧の取得
        /// </summary>
        /// <param name="appId">アプリケーションID</param>
        /// <param name="page">取得ページ数</param>
        /// <param name="perPage">1ページに取得する結果数</param>
        /// <param name="callback">コールバック</param>
        public void GetVideoList(string appId, uint page, uint? perPage, System.Action<IList<Video>, ListMeta, Error> callback) {
            // An empty query makes the full overload leave out the query parameter entirely.
            this.GetVideoList(appId, page, perPage, string.Empty, callback);
        }

        /// <summary>
        /// ビデオ一覧の取得
        /// </summary>
        /// <param name="appId">アプリケーションID</param>
        /// <param name="page">取得ページ数</param>
        /// <param name="perPage">1ページに取得する結果数</param>
        /// <param name="query">検索条件文字列</param>
        /// <param name="callback">コールバック</param>
        public void GetVideoList(string appId, uint page, uint? perPage, string query, System.Action<IList<Video>, ListMeta, Error> callback) {
            if (!this.client.AccessToken.IsValid()) {
                this.client.UserServece.ReLogIn((Error loginError) => {
                    if (loginError != null) {
                        callback(new List<Video>(), null, new Error(Error.ErrorCode.NotLogIn));
                    }
                    else {
                        this.GetVideoList(appId, page, perPage, query, callback);
                    }
                });
                return;
            }

            IList<Video> videos;
            Error error = null;
            ListMeta meta = null;

            WebClientRequest cli = new WebClientRequest();
            cli.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            cli.Headers.Add(FAS.HeaderSessionToken, this.client.AccessToken.Token);
            cli.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            cli.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
            // The query is URL-escaped before it goes into the URL. The query parameter is
            // appended only when query is non-empty, so an empty query produces the same URL as
            // the shorter overload.
            string queryEncodeStr = UnityEngine.WWW.EscapeURL(query);
            cli.Url = FAS.SchemeHttps + "://" + FAS.Host + "/apps/" + appId + "/videos?" + "page=" + page + ((perPage == null) ? string.Empty : "&per_page=" + perPage) + ((!string.IsNullOrEmpty(query)) ? "&query=" + queryEncodeStr : string.Empty);
            WebClientRunner.Get(cli, (WebClientResponse response) => {
                if (response.Status == System.Net.WebExceptionStatus.Success) {
                    Video.ParseJsonVideoList(response.Text, out videos, out meta, out error);
                    callback(videos, meta, error);
                }
                else {
                    error = new Error(response);
                    callback(new List<Video>(), null, error);
                }
            });
        }

        /// <summary>
        /// イベント一覧の取得
        /// </summary>
        /// <param name="page">取得ページ数</param>
        /// <param name="perPage">1ページに取得する結果数</param>
        /// <param name="appId">アプリケーションID</param>
        /// <param name="callback">コールバック</param>
        public void GetEventList(uint page, uint? perPage, string appId, System.Action<IList<GameEvent>, ListMeta, Error> callback) {
            if (!this.client.AccessToken.IsValid()) {
                this.client.UserServece.ReLogIn((Error loginError) => {
                    if (loginError != null) {
                        callback(new List<GameEvent>(), null, new Error(Error.ErrorCode.NotLogIn));
                    }
                    else {
                        this.GetEventList(page, perPage, appId, callback);
                    }
                });
                return;
            }

            IList<GameEvent> events;
            Error error = null;
            ListMeta meta = null;

            WebClientRequest cli = new WebClientRequest();
            cli.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            cli.Headers.Add(FAS.HeaderSessionToken, this.client.AccessToken.Token);
            cli.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            cli.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
            // Events are read from the app's leaderboard path and use the same page and per_page
            // rules as threads.
            cli.Url = FAS.SchemeHttps + "://" + FAS.Host + "/apps/" + appId + "/leaderboard/events?" + "page=" + page + ((perPage == null) ? string.Empty : "&per_page=" + perPage);
            WebClientRunner.Get(cli, (WebClientResponse response) => {
                // The branches are written in the opposite order to the other methods, but the
                // outcomes are the same: an empty list and an Error on failure, and parsed results
                // on success.
                if (response.Status != System.Net.WebExceptionStatus.Success) {
                    error = new Error(response);
                    callback(new List<GameEvent>(), null, error);
                }
                else {
                    GameEvent.ParseJsonEventList(response.Text, out events, out meta, out error);
                    callback(events, meta, error);
                }
            });
        }

    }
}
