/*
 * Wraps the server's video endpoints: listing, uploading, downloading, deleting, liking, unliking
 * and counting playbacks, plus a direct upload to the YouTube Data API. Each method that talks to
 * FAS.Host or UploadHost first checks client.AccessToken; if the token is invalid it calls ReLogIn
 * and then runs itself again with the same arguments, or reports NotLogIn. Those requests share
 * four headers (accept type, session token, app id, SDK version) and go through
 * FAS.Instance.WWWRunner.DoRequest. The response lambda turns an unexpected status into an Error
 * or parses the JSON body through Video. Results arrive only through the callbacks, never as
 * return values, so callers must not expect data when a method returns.
 */
using System.Collections.Generic;
using System.IO;
using Cyvanix.AppSteroid.Models;
using UnityEngine;
using Error = Cyvanix.AppSteroid.Models.Error;


namespace Cyvanix.AppSteroid.Services
{
    /// <summary>
    /// 動画　サービス
    /// </summary>
    public class VideoService
    {
        /// <summary>
        /// クライアント
        /// </summary>
        protected FASClient client;
        
        /// <summary>
        /// The client's AccessToken and UserServece are read on every authenticated call, so the
        /// token is checked again each time rather than cached here.
        /// </summary>
        public VideoService(FASClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Page 1 is treated as the default, so list URLs leave out the page parameter for it.
        /// </summary>
        private static readonly uint DefaultPageNumber = 1;
        /// <summary>
        /// Public static and writable: it is read each time a YouTube upload URL is built, so a
        /// change applies to all later uploads from every instance.
        /// </summary>
        public static string YoutubeUploadHost = "www.googleapis.com";
        /// <summary>
        /// Read from FAS.VideoUploadHost on every access. UploadVideo posts to this host, while the
        /// other methods use FAS.Host.
        /// </summary>
        public string UploadHost {
            get { return FAS.VideoUploadHost; }
        }

        /// <summary>
        /// 動画一覧を取得
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="callback">Errorがnullではない場合、リクエストが失敗。</param>
        public void GetVideoList(uint page, string query, System.Action<IList<Video>, ListMeta, Error> callback)
        {
            // An invalid token triggers a re-login before any request is built. On success the
            // method calls itself again, which repeats this check with the refreshed token.
            if (!client.AccessToken.IsValid())
            {
				client.UserServece.ReLogIn((Error loginError) =>
                {
                    if (loginError == null)
                    {
                        // The retry reuses page, query and callback unchanged, so the caller's
                        // callback is invoked exactly once, from the retried call.
                        this.GetVideoList(page, query, callback);
                    }
                    else
                    {
                        // A failed login still hands back an empty list, not null, so callers can
                        // loop over the result without a null check.
                        callback(new List<Video>(), null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                // Returning here stops the request from also being sent with the invalid token
                // while the re-login is still running.
                return;
            }
            // These locals are captured and assigned by the response lambda, which runs after this
            // method has returned.
            Error error = null;
            ListMeta meta = null;
            //header設定
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // Dictionary.Add throws on a duplicate key, so each header name must differ from the
            // others. The SDK version value has the form "<PlatformAndroid>/<Version>".
            headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

            //URLを作成
            string escapedQuery = WWW.EscapeURL(query);
            // Building the query string: page 1 with an empty query gives "/videos"; page 1 with
            // query "cat" gives "/videos?query=cat"; page 2 with "cat" gives
            // "/videos?page=2&query=cat". The "?" test uses the raw query, while the query= part
            // uses the escaped one.
            WWWRequest request = new WWWRequest(
				FAS.SchemeHttps + "://" + FAS.Host + "/videos" + 
                (page == DefaultPageNumber && string.IsNullOrEmpty(query) ? string.Empty : "?") +
                (page == DefaultPageNumber ? string.Empty : "page=" + page.ToString()) +
                (page == DefaultPageNumber ? string.Empty : "&") +
                (string.IsNullOrEmpty(escapedQuery) ? string.Empty : "query=" + escapedQuery),
                headers, Method.GET);

            // Any status other than 200 fails, and the caller gets an Error built from the status
            // and body text, an empty list and null meta.
            FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
                if (response.Status != 200)
                {
                    error = new Error(response.Status, response.Text);
                    callback(new List<Video>(), null, error);
                }
                else
                {
                    IList<Video> videos;
                    // On 200 the parser fills videos, meta and error together, and all three are
                    // passed through unchanged, so a 200 can still produce a non-null error when
                    // parsing fails.
                    Video.ParseJsonVideoList(response.Text, out videos, out meta, out error);
                    callback(videos, meta, error);
                }
            });
        }

        /// <summary>
        /// ユーザーの投稿した動画一覧を取得
        /// </summary>
        /// <param name="page"></param>
        /// <param name="callback">Error情報。</param>
        public void GetCurrentUserVideoList(uint page, System.Action<IList<Video>, ListMeta, Error> callback)
        {
            // Follows the same re-login and retry pattern as GetVideoList.
            if (!client.AccessToken.IsValid())
            {
                client.UserServece.ReLogIn((Error loginError) =>
                {
                    if (loginError == null)
                    {
                        // The retry repeats the token check before building the request.
                        this.GetCurrentUserVideoList(page, callback);
                    }
                    else
                    {
                        callback(new List<Video>(), null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }
            Error error = null;
            ListMeta meta = null;
            //header設定
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

            //URLを作成
			WWWRequest request = new WWWRequest(
				FAS.SchemeHttps + "://" + FAS.Host + "/account/videos" + 
				(page == DefaultPageNumber ? string.Empty : "?page=" + page.ToString()),
				headers, Method.GET);

			// The URL is "/account/videos", with "?page=N" added only when page is not 1 (for
			// example, page 3 gives "/account/videos?page=3"). Status and parsing work the same
			// way as in GetVideoList.
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
                if (response.Status != 200)
                {
                    error = new Error(response.Status, response.Text);
                    callback(new List<Video>(), null, error);
                }
                else
                {
                    IList<Video> videos;
					Video.ParseJsonVideoList(response.Text, out videos, out meta, out error);
					callback(videos, meta, error);
                }
			});
        }


        /// <summary>
        /// 自サーバに動画をアップロード
        /// </summary>
        /// <param name="videoFilePath">Video file path.</param>
        /// <param name="thumbnail">Thumbnail.</param>
        /// <param name="title">Title.</param>
        /// <param name="callback">Errorがnullではない場合、アップロード失敗。</param>
        /// <param name="uploadProgress">更新進捗　0 ~ 1.0</param>
        public void UploadVideo(string videoFilePath, Texture2D thumbnail, string title, System.Action<Video, Error> callback, System.Action<float> uploadProgress)
        {
            // The file check comes before the token check, so a missing file fails at once with
            // InvalidParameters and never triggers a re-login.
            if (!File.Exists(videoFilePath))
            {
                //存在しないファイルを指定された場合、処理を行わない。
                callback(null, new Error(Error.ErrorCode.InvalidParameters));
                return;
            }
            if (!client.AccessToken.IsValid())
            {
                client.UserServece.ReLogIn((Error loginError) =>
                {
                    if (loginError == null)
                    {
                        // The retry checks the file again, so a file deleted during the login also
                        // ends with InvalidParameters.
                        this.UploadVideo(videoFilePath, thumbnail, title, callback, uploadProgress);
                    }
                    else
                    {
                        callback(null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }
            // Assigned inside the response lambda once the upload completes.
            Video video = null;
            Error error = null;
            //header設定
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

            //URLを作成
            WWWForm form = new WWWForm();
            // An empty or null title sends no title field at all, rather than an empty one.
            if(!string.IsNullOrEmpty(title)) {
				form.AddField("title", title);
			}
			// File.ReadAllBytes loads the whole video into memory, and the form body then holds a
			// further copy; the file name is sent without its directory.
			form.AddBinaryData ("data", File.ReadAllBytes (videoFilePath), Path.GetFileName (videoFilePath), "video/*");
			// The form's own headers, such as the multipart Content-Type, are merged in. Add
			// throws if one of them matches a key that was already added.
			foreach (var header in form.headers) {
				headers.Add(header.Key.ToString(), header.Value.ToString());
			}
            // The upload goes to UploadHost, not FAS.Host, and the multipart body is taken from
            // form.data.
            WWWRequest request = new WWWRequest(
                FAS.SchemeHttps + "://" + UploadHost + "/videos", 
                headers, Method.POST, form.data);
            
            // uploadProgress is passed on to DoRequest, and both 200 and 201 count as success; the
            // body is then parsed as a single Video.
            FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => 
            {
                if (response.Status != 200 && response.Status != 201)
                {
                    error = new Error(response.Status, response.Text);

                    callback(null, error);
                }
                else
                {
                    video = Video.ParseJson(response.Text, out error);

                    callback(video, error);
                }
            }, uploadProgress);
        }

        /// <summary>
        /// WWW経由で動画をダウンロード
        /// </summary>
        /// <param name="videoUrl">Video URL.</param>
        /// <param name="callback">Errorがnullではない場合、リクエスト失敗。</param>
        /// <param name="bytesDownloaded">Progress.</param>
        public void DownloadVideo(string videoUrl, System.Action<byte[], Error> callback, System.Action<float> bytesDownloaded)
        {
            // Runs the download as a coroutine on the client's MonoBehaviour and returns at once.
            // No auth headers are sent, and the URL is fetched as given.
            FAS.Instance.Client.GetMono().StartCoroutine(
                this.DownloadVideoCoroutine(videoUrl, callback, bytesDownloaded));
        }

        /// <summary>
        /// WWW経由で動画をダウンロード
        /// </summary>
        /// <param name="videoUrl">Video URL.</param>
        /// <param name="callback">Errorがnullではない場合、リクエスト失敗。</param>
        public void DownloadVideo(string videoUrl, System.Action<byte[], Error> callback)
        {
            // Passes a null progress callback, which the coroutine checks before each call.
            FAS.Instance.Client.GetMono().StartCoroutine(
                this.DownloadVideoCoroutine(videoUrl, callback, null));
        }

        /// <summary>
        /// WWW経由で動画をダウンロード
        /// </summary>
        /// <returns>コルーチン</returns>
        /// <param name="videoUrl">Video URL.</param>
        /// <param name="callback">Errorがnullではない場合、リクエスト失敗。</param>
        /// <param name="progress">Progress.</param>
        private System.Collections.IEnumerator DownloadVideoCoroutine(string videoUrl, System.Action<byte[], Error> callback, System.Action<float> progress)
        {
            // The WWW request starts as soon as it is constructed; the loop below only polls it.
            WWW www = new WWW(videoUrl);

            while (!www.isDone)
            {
                if (progress != null)
                    progress(www.progress);

                yield return 1;
            }

            // エラーが発生した場合はYoutube動画のアップロードに失敗したものとして扱う。
            if (!string.IsNullOrEmpty(www.error))
            {
                callback(null, new Error(Error.ErrorCode.YoutubeUploadingFailed));
            }
            else
            {
                // On success the whole response body is handed over as one byte array.
                callback(www.bytes, null);
            }
        }

        /// <summary>
        /// 指定したIDの動画を削除
        /// </summary>
        /// <param name="videoId">Video identifier.</param>
        /// <param name="callback">第一引数がnullではない場合、削除に失敗。</param>
        public void DeleteVideo(string videoId, System.Action<Error> callback)
        {
            // Stays null unless the status check fails, so a successful delete reports a null
            // error.
            Error error = null;
            if (!client.AccessToken.IsValid())
            {
                client.UserServece.ReLogIn((Error loginError) =>
                {
                    if (loginError == null)
                    {
                        this.DeleteVideo(videoId, callback);
                    }
                    else
                    {
                        callback(new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }
            //header設定
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

            //URLを作成
			WWWForm form = new WWWForm();
			// The request is sent as POST carrying a "_method=delete" form field, following the
			// method-override convention; the real HTTP verb stays POST.
			form.AddField("_method", "delete");
            WWWRequest request = new WWWRequest(
				FAS.SchemeHttps + "://" + FAS.Host + "/videos/" + videoId, 
				headers, Method.POST, form.data);

			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				// Both 200 and 201 count as success; no body is parsed on this path.
				if (response.Status != 200 && response.Status != 201)
				{
					error = new Error(response.Status, response.Text);

					callback(error);
				}
				else
                {
                    callback(error);
				}
			});
        }

        /// <summary>
        /// Has no token check or re-login: the caller supplies an OAuth token, which is sent as a
        /// Bearer Authorization header. Every upload is marked public.
        /// </summary>
        public void UploadVideoToYoutube(string videoFilePath, string token, string title, string description, System.Action<Error> callback, System.Action<float> uploadProgress)
        {
            //header設定
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Authorization", "Bearer " + token);

            //URLを作成

            WWWForm form = new WWWForm();

            // Builds the metadata JSON
            // {"snippet":{"title":…,"description":…},"status":{"privacyStatus":"public"}}.
            Dictionary<string, Dictionary<string, string>> snippetFields = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> snippetInfo = new Dictionary<string, string>();
            snippetInfo.Add ("title", title);
            snippetInfo.Add ("description", description);
            snippetFields.Add ("snippet", snippetInfo);

            Dictionary<string, string> statusInfo = new Dictionary<string, string> ();
            statusInfo.Add ("privacyStatus", "public");
            snippetFields.Add ("status", statusInfo);

            string bodyString = Util.Json.Serialize (snippetFields);

			// The JSON is percent-escaped with EscapeDataString before ASCII encoding, so no
			// character is lost in the encoding. The part carries a null file name and an
			// application/json type.
			form.AddBinaryData("snippet", System.Text.Encoding.ASCII.GetBytes(System.Uri.EscapeDataString(bodyString)), null, "application/json");
			// As in UploadVideo, the whole file is read into memory.
			form.AddBinaryData("file", File.ReadAllBytes (videoFilePath), Path.GetFileName (videoFilePath), "video/*");
			// A form header named Authorization would make Add throw, because that key is already
			// present.
			foreach (var header in form.headers) {
				headers.Add(header.Key.ToString(), header.Value.ToString());
			}
			// The escaped sequence %2C is a comma, so the request asks for both the status and
			// snippet parts.
			string url = "https://" + YoutubeUploadHost + "/upload/youtube/v3/videos?part=status%2Csnippet";

			WWWRequest request = new WWWRequest(
				url, 
				headers, Method.POST, form.data);

			Error error = null;
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => 
			{
                // Only 200 counts as success here, and no video is returned: the callback gets
                // just null or an Error.
                if (response.Status != 200)
                {
                    error = new Error(response.Status, response.Text);

                    callback(error);
                }
                else
                {
                    callback(null);
                }
			}, uploadProgress);
		}


        /// <summary>
        /// 動画を指定したIDに対してLike
        /// </summary>
        /// <param name="videoId">Video identifier.</param>
        /// <param name="callback">Errorがnullではない場合、リクエスト失敗。</param>
        public void LikeVideo(string videoId, System.Action<Video, Error> callback)
        {
            // Follows the same re-login pattern; the like is sent as POST with "_method=put" to
            // /videos/{id}/like.
            if (!client.AccessToken.IsValid())
            {
                client.UserServece.ReLogIn((Error loginError) =>
                {
                    if (loginError == null)
                    {
                        this.LikeVideo(videoId, callback);
                    }
                    else
                    {
                        callback(null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }
            Video video = null;
            Error error = null;
            //header設定
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

            //URLを作成
			WWWForm form = new WWWForm();
			form.AddField("_method", "put");
            WWWRequest request = new WWWRequest(
				FAS.SchemeHttps + "://" + FAS.Host + "/videos/" + videoId + "/like", 
				headers, Method.POST, form.data);

			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				// Both 200 and 201 count as success, and the body is then parsed into the updated
				// Video.
				if (response.Status != 200 && response.Status != 201)
				{
					error = new Error(response.Status, response.Text);

					callback(null, error);
				}
				else
				{
					video = Video.ParseJson(response.Text, out error);

					callback(video, error);
				}
			});
        }

        /// <summary>
        /// 動画を指定したIDに対してLike解除
        /// </summary>
        /// <param name="videoId">Video identifier.</param>
        /// <param name="callback">Errorがnullではない場合、リクエスト失敗。</param>
		public void UnlikeVideo(string videoId, System.Action<Video, Error> callback)
		{
			// Same as LikeVideo, but success is 200 or 204 instead of 200 or 201.
			if (!client.AccessToken.IsValid())
			{
                client.UserServece.ReLogIn((Error loginError) =>
                {
                    if (loginError == null)
                    {
                        this.UnlikeVideo(videoId, callback);
                    }
                    else
                    {
                        callback(null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }
			Video video = null;
			Error error = null;
			//header設定
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			//URLを作成
			WWWForm form = new WWWForm();
			form.AddField("_method", "put");
            WWWRequest request = new WWWRequest(
				FAS.SchemeHttps + "://" + FAS.Host + "/videos/" + videoId + "/unlike", 
				headers, Method.POST, form.data);

			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				if (response.Status != 200 && response.Status != 204)
				{
					error = new Error(response.Status, response.Text);

					callback(null, error);
				}
				else
				{
					// On 204 the parsed text is whatever body came back, so the result depends on
					// how Video.ParseJson treats that text.
					video = Video.ParseJson(response.Text, out error);

					callback(video, error);
				}
			});
		}

		/// <summary>
		/// 動画を指定したIDに対して再生カウントのインクリメント
		/// </summary>
		/// <param name="videoId">Video identifier.</param>
		/// <param name="callback">Errorがnullではない場合、リクエスト失敗。</param>
		public void IncrementVideoPlaybackCount(string videoId, System.Action<Video, Error> callback)
		{
			// Same pattern again, targeting /videos/{id}/increment_playback_count with
			// "_method=put".
			if (!client.AccessToken.IsValid())
			{
                client.UserServece.ReLogIn((Error loginError) =>
                {
                    if (loginError == null)
                    {
                        this.IncrementVideoPlaybackCount(videoId, callback);
                    }
                    else
                    {
                        callback(null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }
			Video video = null;
			Error error = null;
			//header設定
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			//URLを作成
			WWWForm form = new WWWForm();
			form.AddField("_method", "put");
			WWWRequest request = new WWWRequest(
				FAS.SchemeHttps + "://" + FAS.Host + "/videos/" + videoId + "/increment_playback_count",
				headers, Method.POST, form.data);

			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				// Success is 200 or 204, the same as for UnlikeVideo.
				if (response.Status != 200 && response.Status != 204)
				{
					error = new Error(response.Status, response.Text);
					callback(null, error);
				}
				else
				{
					video = Video.ParseJson(response.Text, out error);

					callback(video, error);
				}
			});
		}
    }
}
