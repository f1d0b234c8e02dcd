/*
 * Fetches a page of the current user's direct messages, fetches a single message by id, and marks
 * all messages as read, each reporting through a callback. Every call first checks the client's
 * access token. If the token is not valid, it asks the user service to log in again and, on
 * success, repeats the same call with the same arguments; otherwise it reports NotLogIn. Requests
 * carry four headers: accept type, session token, application id and SDK version. The list
 * response is parsed on a worker thread while a coroutine on the client's MonoBehaviour waits, so
 * that callback runs from the coroutine on Unity's main thread.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using WebClientResponse = Cyvanix.AppSteroid.Util.WebClientResponse;
namespace Cyvanix.AppSteroid.Services
{
    /// <summary>
    /// 服务类：私信
    /// </summary>
    public class DirectMessageService
    {
        protected FASClient client;

        public DirectMessageService(FASClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// When page equals this value, the list URL carries no page parameter.
        /// </summary>
        private static readonly uint DefaultPageNumber = 1;
		
        /// <summary>
        /// 取得当前用户的私信列表
        /// </summary>
        /// <param name="callback">回调函数，将DirectMessage数组和Error对象作为参数</param>
        public void GetDirectMessageList(uint page, bool unread, Action<IList<DirectMessage>, ListMeta, Error> callback)
        {
            if (!this.client.AccessToken.IsValid())
            {
                this.client.UserServece.ReLogIn((loginError) =>
                {
                    if (loginError == null)
                    {
                        // The retry runs the whole method again, including the token check.
                        GetDirectMessageList(page, unread, callback);
                    }
                    else
                    {
                        callback(new List<DirectMessage>(), null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }

            WebClientRequest request = new WebClientRequest();
            request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            request.Headers.Add(FAS.HeaderSessionToken, this.client.AccessToken.Token);
            request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/"+ FAS.Version);
			// bool.ToString gives "True" or "False", hence ToLower. For page 3 and unread true,
			// the URL ends "/direct_messages?unread=true&page=3"; for page 1 it ends
			// "?unread=true".
			request.Url = FAS.SchemeHttps + "://" + FAS.Host +"/direct_messages?unread=" + unread.ToString().ToLower() + (page == DefaultPageNumber ? string.Empty : "&page=" + page.ToString());

            WebClientRunner.Get(request, (response) =>
            {
                // The response goes to a coroutine started on the client's MonoBehaviour, which
                // parses it off the main thread and invokes callback when done.
                FAS.Instance.Client.GetMono().StartCoroutine(ParseParseJsonDirectMessageListCoroutine (response, callback));
            });
        }

        private IEnumerator ParseParseJsonDirectMessageListCoroutine(WebClientResponse response, Action<IList<DirectMessage>, ListMeta, Error> callback)
        {
            // Shared with the worker thread below. The thread clears it after writing
            // directMessages, meta and error, and the coroutine reads those only after it sees the
            // flag false.
            bool parsing = true;
            IList<DirectMessage> directMessages = null;
            Error error = null;
            ListMeta meta = null;

            new System.Threading.Thread(() =>
            {
                if (response.Status == WebExceptionStatus.Success)
                {
                    // The parser always assigns its out list, empty on failure, so callback never
                    // receives a null list from either branch.
                    DirectMessage.ParseJsonDirectMessageList(response.Text, out directMessages, out meta, out error);
                }
                else
                {
                    if (!string.IsNullOrEmpty(response.Text))
                    {
                        error = Error.ParseJson(response.Text);
                    }
                    else
                    {

                        // With no body, the code is the numeric WebExceptionStatus and the detail
                        // is that empty or null text.
                        error = new Error((int)response.Status, response.Text);

                    }
                    directMessages = new List<DirectMessage>();
                }

                parsing = false;

            }).Start();

            while (parsing)
            {
                // Yields once per frame until the worker finishes, then the callback runs inside
                // the coroutine.
                yield return 1;
            }

            callback(directMessages, meta, error);
        }

        /// <summary>
        /// 取得指定ID的私信
        /// </summary>
        /// <param name="id">指定的ID</param>
        /// <param name="callback">回调函数，将DirectMessage对象和Error对象作为参数</param>
        public void GetDirectMessage(string id, Action<DirectMessage, Error> callback)
        {
            if (!this.client.AccessToken.IsValid())
            {
                this.client.UserServece.ReLogIn((loginError) =>
                {
                    if (loginError == null)
                    {
                        GetDirectMessage(id, callback);
                    }
                    else
                    {
                        callback(null, new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }

            DirectMessage directMessage = null;
            Error error = null;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            headers.Add(FAS.HeaderSessionToken, this.client.AccessToken.Token);
            headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/"+ FAS.Version);
			// This call goes through WWWRunner, whose responses carry an integer HTTP status
			// rather than a WebExceptionStatus.
			var www = new WWWRequest(FAS.SchemeHttps + "://" + FAS.Host +"/direct_messages/" + id, headers, Method.GET);

            FAS.Instance.WWWRunner.DoRequest(www, (response) =>
             {
                 // Only 200 and 201 count as success. Any other status becomes an Error whose code
                 // is that status and whose detail is the body, so 404 gives Code 404. Success
                 // bodies are parsed on whatever thread runs this callback.
                 if (response.Status != 200 && response.Status != 201)
                 {
                     error = new Error(response.Status, response.Text);
                     callback(null, error);
                 }
                 else
                 {
                     directMessage = DirectMessage.ParseJson(response.Text, out error);
                     callback(directMessage, error);
                 }
             });
        }

        /// <summary>
        /// 把所有指定的DirectMessage标记为“已读”
        /// </summary>
        /// <param name="callback">回调函数，将Error对象作为参数</param>
        public void MarkAsReadAllDirectMessages(Action<Error> callback)
        {
            if (!this.client.AccessToken.IsValid())
            {
                this.client.UserServece.ReLogIn((loginError) =>
                {
                    if (loginError == null)
                    {
                        MarkAsReadAllDirectMessages(callback);
                    }
                    else
                    {
                        callback(new Error(Error.ErrorCode.NotLogIn));
                    }
                });
                return;
            }

            Error error = null;

            WebClientRequest request = new WebClientRequest();
            request.Headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
            request.Headers.Add(FAS.HeaderSessionToken, this.client.AccessToken.Token);
            request.Headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
            request.Headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/"+ FAS.Version);
			request.Url = FAS.SchemeHttps + "://" + FAS.Host +"/direct_messages/read";
            // The request goes out as a POST with a _method=put field, which asks the server to
            // treat it as a PUT.
            request.Fields.Add("_method", "put");

            WebClientRunner.Post(request, (response) =>
            {
                if (response.Status != WebExceptionStatus.Success)
                {
                    // Error(response) parses the body when there is one, so the server's code and
                    // message reach the caller; success passes null.
                    error = new Error(response);
                    callback(error);
                }
                else
                {
                    callback(null);
                }
            });
        }
    }
}
