/*
 * Runs queued HTTP requests one at a time. Push appends a RequestParam and arms a 0.01-second
 * timer; when the timer fires and the buffer is idle, the callback moves the head of the queue
 * into currentRequest and sends it through the shared RequestHttpString. On a transport or
 * Verification failure the request stays current and isPause turns true, which holds the queue
 * until Retry resends it or RetryAbort drops it. Success and Abort both clear the request's
 * requestBuffer link, raise onRequestRemoved with the success flag, and arm the timer again for
 * the next request.
 */
using UnityEngine;
using System.Collections.Generic;
using Log = Prirerex.Log;

namespace Prirerex
{
	/// <summary>
	/// Built by InvokeError and handed first to the failing request's OnError, then to the buffer's
	/// onError subscribers.
	/// </summary>
	public class RequestBufferError
	{
		public RequestHttpErrorType errorType;
		public string errorMessage;
		public RequestParam requestParam;
	}

	/// <summary>
	/// サーバーリクエスト用バッファクラス
	/// </summary>
	public class RequestBuffer
	{
		/// <summary>
		/// Holds only waiting requests; the one being sent or paused is moved out into
		/// currentRequest, so both must be checked to see everything the buffer owns.
		/// </summary>
		private List<RequestParam> requestList; // リクエストリスト
		private RequestParam currentRequest; // 現在動作しているリクエスト
		
		public event System.Action<RequestBufferError> onError; // 内部でエラーが発生した場合のコールバック
		public event System.Action<RequestParam> onSend; // 送信時のコールバック
		public event System.Action<RequestParam, bool> onRequestRemoved; // 要求処理が終了した際のコールバック（nowRequestが外されるのと、リクエストが削除される）
		public event System.Action<RequestParam> onRequestPushed; // 要求が追加された際のコールバック

		private WaitTimerSecond nextRequestWaitTimer; // 次リクエストを発行する場合のウエイト

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RequestBuffer ()
		{
			requestList = new List<RequestParam> ();
			requestHttp = new RequestHttpString ();
			nextRequestWaitTimer = new WaitTimerSecond();
			currentRequest = null;
		}
		
		/// <summary>
		/// 削除～初期化まで
		/// </summary>
		public void Clear ()
		{
			// Aborting before the handlers are dropped lets the current subscribers still see an
			// onRequestRemoved for each aborted request.
			AbortAll ();
			
			currentRequest = null;
			requestList.Clear ();
			
			nextRequestWaitTimer.Clear ();
			
			isPause = false;
			
			onError = null;
			onSend = null;
			onRequestRemoved = null;
			onRequestPushed = null;
		}

		/// <summary>
		/// リクエストを追加
		/// </summary>
		/// <param name="param">追加するリクエスト</param>
		public void Push (RequestParam param)
		{
			// A request can sit in one buffer at a time; the link set next is cleared only when it
			// succeeds or is aborted.
			Log.Assert (param.requestBuffer == null, "すでにこのリクエストはRequestBufferに追加されている");
			
			param.requestBuffer = this;
			
			requestList.Add (param);
			
			InvokeRequestPushed (param);
			
			// Sending is deferred to the timer, and each push clears and restarts it, so pushes
			// within 0.01 seconds of each other lead to a single start once the wait expires.
			NextRequest ();
		}
		
		public RequestHttpString requestHttp{ get; private set; } // URLリクエストを行うクラス

		public int requestCount {
			get {
				int count = 0;
				if (currentRequest != null) {
					count ++;
				}
				
				return count + requestList.Count;
			}
		}
		
		public RequestParam GetRequestAt (int index)
		{
			// Index 0 is currentRequest when one exists: with a current request and two queued,
			// requestCount is 3 and index 2 maps to requestList[1].
			Log.Assert (0 <= index && index < requestCount);
			
			if (currentRequest != null) {
				if (index == 0) {
					return currentRequest;
				} else {
					return requestList [index-1];
				}
			} else {
				return requestList [index];
			}
		}
		
		/// <summary>
		/// パラメータの存在チェック
		/// </summary>
		/// <param name="param">チェックするリクエストパラメータ</param>
		public bool Exists (RequestParam param)
		{
			if (param == null) {
				return false;
			}
			return (currentRequest == param || requestList.IndexOf (param) >= 0);
		}
		
		/// <summary>
		/// リクエストを中断する
		/// </summary>
		/// <param name="param">中断するリクエスト</param>
		/// <returns>成功したらTrue</returns>
		public bool Abort (RequestParam param)
		{
			if (param == null) {
				Log.Warning ("param is null");
				return false;
			}
			if (currentRequest == param) {
				// 現在動作しているリクエストを中断
				
				requestHttp.Abort (); // 現在のリクエストを中断

				// ポーズ解除
				isPause = false;
				
				RequestParam tmp = currentRequest;
				// currentRequest is cleared before OnAbort runs, so by then Exists and
				// requestCount no longer include it and the next request can be started.
				currentRequest = null;
				tmp.OnAbort ();
				tmp.requestBuffer = null;
				
				InvokeRequestRemoved (tmp, false);
				
				// 次を起動する
				NextRequest ();
				
				return true;
			} else {
				int index = requestList.IndexOf (param);
				if (index < 0) {
					Log.Warning ("Abort Failure");
					return false;
				}
				RequestParam tmp = requestList [index];
				// A queued request has not been sent yet, so removing it needs no HTTP abort and
				// does not disturb the running request.
				requestList.RemoveAt (index);
				tmp.OnAbort ();
				tmp.requestBuffer = null;
				
				InvokeRequestRemoved (tmp, false);
				
				return true;
			}
		}
		
		/// <summary>
		/// 全リクエストを中断する
		/// </summary>
		public void AbortAll ()
		{
			if (currentRequest != null) {
				Abort (currentRequest);
				Log.Assert (currentRequest == null);
			}
			while (requestList.Count > 0) {
				// Each successful Abort removes index 0; a failed one would leave the list
				// unchanged, so returning keeps the loop from spinning forever.
				if (!Abort (requestList [0])) {
					// 失敗した場合は処理を抜ける
					Log.Error ("AbortFailure");
					return;
				}
			}
		}

		/// <summary>
		/// 現在リトライ中かどうか
		/// </summary>
		public bool isPause { get; private set; }
	
		/// <summary>
		/// リトライ
		/// </summary>
		public void Retry ()
		{
			if (!isPause) {
				Log.Warning ("Ignore");
				return;
			}

			Log.Assert (currentRequest != null, "currentRequest is null");
			
			isPause = false;
			SendCurrentRequest ();
		}
		
		/// <summary>
		/// Abort
		/// </summary>
		public void RetryAbort ()
		{
			if (!isPause) {
				Log.Warning ("Ignore");
				return;
			}

			Log.Assert (currentRequest != null, "currentRequest is null");
			
			isPause = false;
			Abort (currentRequest);
		}
	
		/// <summary>
		/// 次のリクエストを起動
		/// </summary>
		private void NextRequest ()
		{
			// すでに待っていたら、やり直しなのでクリアー
			nextRequestWaitTimer.Clear ();
			
			// 0.01秒後に動かす
			nextRequestWaitTimer.Start (0.01f, _n => {

				// A running or error-paused request blocks the queue; its later removal arms the
				// timer again.
				if (currentRequest != null) {
					// ほかで動いていたらなにもしない
					return;
				}
				
				Log.Assert (!requestHttp.nowBusy, "requestHttpが動作中");
				
				if (requestList.Count <= 0) {
					return;
				}
	
				currentRequest = requestList [0];
				requestList.RemoveAt (0);
	
				SendCurrentRequest ();
			});
		}
		
		private void SendCurrentRequest ()
		{
			currentRequest.OnSend ();
			
			InvokeSend (currentRequest);
			
			requestHttp.Send (currentRequest.GetURL (), currentRequest.GetVariable (), OnEndRequestHttp);
		}
		
		/// <summary>
		/// HTTPリクエスト終了時のハンドル
		/// </summary>
		/// <param name="success">成功したか</param>
		private void OnEndRequestHttp (bool success)
		{
			// Errorチェック
			if (!success) {
				// エラーなので、中断して終了
				InvokeError (requestHttp.errorType, requestHttp.errorMessage, currentRequest);
				// currentRequest is kept rather than removed, so Retry can resend the same
				// request.
				return;
			}

			// レスポンスのチェック
			success = currentRequest.Verification (requestHttp.recvString);
			
			if (!success) {
				// 検査でエラーなので、中断して終了
				InvokeError (requestHttp.errorType, requestHttp.errorMessage, currentRequest);
				return;
			}
			
			isPause = false;
			RequestParam preRequest = currentRequest;
			currentRequest = null;
			preRequest.OnSuccess ();
			preRequest.requestBuffer = null;
			
			InvokeRequestRemoved (preRequest, true);
			
			// 次を起動する
			NextRequest ();
		}
		
		private void InvokeError (RequestHttpErrorType type, string msg, RequestParam param)
		{
			Log.Warning ("errorType:{0} errorMessage:{1}", type, msg);
			
			// リトライモードに変更
			isPause = true;
			
			// ハンドル経由でエラー情報を渡す
			RequestBufferError err = new RequestBufferError();
			err.errorType = type;
			err.errorMessage = msg;
			err.requestParam = param;
			
			// RequestParamにエラー用ハンドルがあれば実行する
			param.OnError (err);
			
			if (onError != null) {
				onError (err);
			}
		}
		
		private void InvokeSend (RequestParam t)
		{
			if (onSend != null) {
				onSend (t);
			}
		}
		
		private void InvokeRequestRemoved (RequestParam t, bool success)
		{
			if (onRequestRemoved != null) {
				onRequestRemoved (t, success);
			}
		}
		
		private void InvokeRequestPushed (RequestParam t)
		{
			if (onRequestPushed != null) {
				onRequestPushed (t);
			}
		}
	}
}
