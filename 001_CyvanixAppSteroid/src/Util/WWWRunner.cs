/*
 * Runs HTTP requests through Unity's WWW inside coroutines on a supplied MonoBehaviour, then fills
 * in the WWWRequest with the result and passes it to a callback. When the device is offline,
 * DoRequest answers at once with a network-unreachable status and starts nothing. Otherwise a
 * request coroutine and a timeout coroutine race each other. Both use the static wwwRequests
 * table, keyed by request id. Whichever side finds and removes the entry first sets the response
 * and fires the callback, and the other side then does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
	public class WWWRunner
	{
		private MonoBehaviour mono;
		/// <summary>
		/// Shared by all runners; an entry exists only while its request is in flight and is
		/// removed by completion or timeout, whichever comes first.
		/// </summary>
		private static Dictionary<int, WWW> wwwRequests = new Dictionary<int, WWW>();
		private static int count = 0;

		public WWWRunner (MonoBehaviour mono)
		{
			this.mono = mono;
		}
				
		public void DoRequest(WWWRequest wwwRequest, Action<WWWRequest> callback)
		{
			DoRequest (wwwRequest, callback, null);
		}

		public void DoRequest(WWWRequest wwwRequest, Action<WWWRequest> callback, Action<float> uploadProgress)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				wwwRequest.SetResponse((int)AppSteroid.Models.Error.ErrorCode.NetworkNotReachable, AppSteroid.Models.Error.ErrorCode.NetworkNotReachable.ToString(), null);
				callback (wwwRequest);
				return;
			}

			mono.StartCoroutine (DoRequestCoroutine (wwwRequest, callback, uploadProgress));
		}

		private IEnumerator DoRequestCoroutine(WWWRequest wwwRequest, Action<WWWRequest> callback, Action<float> uploadProgress)
		{
			byte[] postData = wwwRequest.Param;

			Dictionary<string, string> wwwHeaders = new Dictionary<string, string>();
			if (wwwRequest.Headers != null) {
				foreach (KeyValuePair<string, string> iter in wwwRequest.Headers) {
					wwwHeaders.Add (iter.Key, iter.Value);
				}
			}

			WWW www = new WWW(wwwRequest.Url, postData, wwwHeaders);

			count++;
			// Ids come from the static counter, so they stay distinct across every runner
			// instance.
			wwwRequest.id = count;
			wwwRequests.Add(wwwRequest.id, www);

			// Bodies up to TimeoutDataSizeThreashold bytes get TimeoutSecound; e.g. a 2 MB upload
			// exceeds 1048576 and gets TimeoutSendDataSecound (30 s), while a request with no body
			// gets 15 s.
			if (postData != null) {
				mono.StartCoroutine (TimeOutChecker (wwwRequest, postData.Length <= WWWRequest.TimeoutDataSizeThreashold ? WWWRequest.TimeoutSecound : WWWRequest.TimeoutSendDataSecound, callback));
			} else {
				mono.StartCoroutine (TimeOutChecker (wwwRequest, WWWRequest.TimeoutSecound, callback));
			}

			while (true) {
				try{
					// The try/catch ends the coroutine quietly if touching the WWW throws, for
					// instance after the timeout has disposed it.
					if (www == null)
						yield break;
					
					if (www.isDone)
							break;

					if (uploadProgress != null)
						uploadProgress (www.uploadProgress);
				}catch{
					yield break;
				}

				yield return 1;
			}
			// A missing entry means the timeout already disposed the WWW and delivered its own
			// result, so nothing more is reported.
			if (!wwwRequests.ContainsKey (wwwRequest.id))
				yield break;
			wwwRequests.Remove(wwwRequest.id);

			wwwRequest.Headers = www.responseHeaders;
			// With no error string the request counts as 200.
			int responseCode = 200;
			byte[] responseData = null;
			string responseText = string.Empty;
			string errorMsg = www.error;
			if (!string.IsNullOrEmpty(errorMsg)) 
			{
				responseCode = ParseResponseCode(errorMsg);
				responseText = www.error;
			}
			else
			{
				responseText = www.text;
				if(www.bytes.Length > 0)
				{
					responseData = new byte[www.bytes.Length];
					www.bytes.CopyTo(responseData, 0);
				}
			}

			wwwRequest.SetResponse (responseCode, responseText, responseData);
			
			www.Dispose();
			www = null;

			callback (wwwRequest);
		}

		private IEnumerator TimeOutChecker(WWWRequest wwwRequest, float timeout, Action<WWWRequest> callback)
		{
			yield return new WaitForSeconds(timeout);

			if (wwwRequests.ContainsKey(wwwRequest.id))
			{
				WWW www = wwwRequests[wwwRequest.id];
				www.Dispose();
				wwwRequests.Remove(wwwRequest.id);
				// Timeout reports status 13 with text "TimeOut" and no data.
				wwwRequest.SetResponse(13, "TimeOut", null);
				callback(wwwRequest);
			}
		}

		/// <summary>
		/// Uses the first three characters as the code, e.g. "404 Not Found" gives 404; text whose
		/// first three characters are not a number gives -1.
		/// </summary>
		private int ParseResponseCode(string text)
		{
			int ret;
			try{
				ret = int.Parse(text.Substring(0,3));
			}catch(FormatException){
				ret = -1;
			}
			
			return ret;
		}
	}
}
