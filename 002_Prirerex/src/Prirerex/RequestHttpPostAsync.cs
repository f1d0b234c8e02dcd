/*
 * Performs one POST at a time through HttpWebRequest's asynchronous chain: get the request stream
 * and write the body, get the response, then read it in 1024-byte chunks into a MemoryStream until
 * a read returns 0. Every Begin call is paired with a thread-pool wait that aborts the transfer,
 * if it is still current, after connectionTimeout milliseconds. Callbacks run on pool threads and
 * share state under lockObj; currentParam marks the live transfer, and a callback whose param is
 * no longer current is ignored. A transfer ends in ReadComplete or AbortInternal, both of which
 * clear currentParam, so callers poll nowBusy and then read recvData, errorType and errorMessage.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Log = Prirerex.Log;

namespace Prirerex
{
	/// <summary>
	/// 非同期POST通信用クラス
	/// 各コールバック関数はスレッドで動くので注意
	/// </summary>
	public class RequestHttpPostAsync
	{
		/// <summary>
		/// A 2500-byte response is read as 1024, 1024 and 452 bytes, and a fourth read returning 0
		/// ends it.
		/// </summary>
		private const int ReadBufferSize = 1024;
		
		/// <summary>
		/// Per-transfer state passed as AsyncState through every callback; Send creates a new one
		/// each time, so stale callbacks are recognized by reference.
		/// </summary>
		public class AsyncParam
		{
			public HttpWebRequest webRequest;
			public Stream responseStream;
			public byte[] sendData;
			public byte[] readBuffer;
			public MemoryStream readMemoryStream;
			public int connectionTimeout;
		}
		
		public class AsyncTimeoutParam
		{
			public AsyncParam param;
			public System.Threading.RegisteredWaitHandle waitHandle;
		} 

		private object lockObj; // ロック用
		/// <summary>
		/// Read without the lock by nowBusy from the polling thread.
		/// </summary>
		private volatile AsyncParam currentParam; // パラメータ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RequestHttpPostAsync ()
		{
			lockObj = new object ();
			currentParam = null;
			contentType = "application/x-www-form-urlencoded";
			connectionTimeout = 10000;
		}
		
		/// <summary>
		/// 中断リクエスト
		/// </summary>
		public void Abort ()
		{
			// Records Abort as the error type, which RequestHttpString copies right after calling
			// this.
			AbortInternal (RequestHttpErrorType.Abort, "Abort");
		}

		public bool nowBusy { get { return currentParam != null; } } // 通信中か？
		
		public byte[] recvData { // 受け取ったデータ
			get {
				Log.Assert(!nowBusy, "nowBusy");
				
				return mRecvData;
			}
		} 
		private byte[] mRecvData;
		
		public RequestHttpErrorType errorType { 
			get {
				Log.Assert(!nowBusy, "nowBusy");

				return mErrorType;
			} 
		} // エラーの種類
		private RequestHttpErrorType mErrorType;
		
		public string errorMessage { 
			get {
				Log.Assert(!nowBusy, "nowBusy");
				
				return mErrorMessage;
			} 
		} // エラーメッセージ
		private string mErrorMessage;

		public string contentType { get; set; } // Content-Type

		public int connectionTimeout { get; set; } // 通信のタイムアウト値

		public CookieContainer cookieContainer { get; set; } // Cookieコンテナ

		/// <summary>
		/// データの送信
		/// </summary>
		public void Send (string url, byte[] senddata)
		{
			Log.Assert (!nowBusy, "すでに通信中");

			lock (lockObj) {
				Log.Info ("url:{0}", url);

				mErrorType = RequestHttpErrorType.None;
				mErrorMessage = string.Empty;
				mRecvData = null;
				currentParam = new AsyncParam ();
				currentParam.sendData = senddata;
				currentParam.readBuffer = new byte[ReadBufferSize];
				currentParam.readMemoryStream = new MemoryStream ();
				// The timeout is copied, so changing connectionTimeout during a transfer affects
				// only later sends.
				currentParam.connectionTimeout = connectionTimeout;
				
				try {
					currentParam.webRequest = (HttpWebRequest)WebRequest.Create (url);
					currentParam.webRequest.Method = "POST";
					currentParam.webRequest.ContentType = contentType;
					// ContentLength must match the body written later in GetRequestStreamCallback.
					currentParam.webRequest.ContentLength = currentParam.sendData.Length;
					currentParam.webRequest.Proxy = null; // ※iOSだと毎回プロキシ設定が呼ばれて時間がかかるので、nullをセットして、システム側のプロキシ設定を見ないようにする
					currentParam.webRequest.CookieContainer = cookieContainer;

					var ar = currentParam.webRequest.BeginGetRequestStream (GetRequestStreamCallback, currentParam);
					SetTimeout (currentParam, ar);
					
				} catch (Exception e) {
					// currentParam is still this transfer here, so OnError records a Connection
					// error and ends it.
					OnError (currentParam, RequestHttpErrorType.Connection, "Send:"+e.ToString());
				}
			}
		}
		
		/// <summary>
		/// GetRequestStreamの非同期コールバック
		/// </summary>
		private void GetRequestStreamCallback (IAsyncResult ar)
		{
			var param = (AsyncParam)ar.AsyncState;
			
			lock (lockObj) {

				try {
					Stream stream = param.webRequest.EndGetRequestStream (ar);

					stream.Write (param.sendData, 0, param.sendData.Length);
					stream.Close ();
	
					var newAr = param.webRequest.BeginGetResponse (GetResponseCallback, param);
					SetTimeout (param, newAr);
					
				} catch (Exception e) {
					OnError (param, RequestHttpErrorType.Connection, "GetRequestStreamCallback:"+e.ToString ());
				}
			}
		}

		/// <summary>
		/// GetResponseの非同期コールバック
		/// </summary>
		private void GetResponseCallback (IAsyncResult ar)
		{
			var param = (AsyncParam)ar.AsyncState;
			
			lock (lockObj) {
				try {
					// EndGetResponse also throws for error HTTP statuses, so those end up as
					// Connection errors too.
					HttpWebResponse response = (HttpWebResponse)param.webRequest.EndGetResponse (ar);
					param.responseStream = response.GetResponseStream ();
					
					var newAr = param.responseStream.BeginRead (param.readBuffer, 0, param.readBuffer.Length, ReadCallback, param);
					SetTimeout (param, newAr);
	
				} catch (Exception e) {
					CloseResponseStream (param);
					OnError (param, RequestHttpErrorType.Connection, "GetResponseCallback:"+e.ToString ());
				}
			}
		}
		
		/// <summary>
		/// BeginReadの非同期コールバック
		/// </summary>
		private void ReadCallback (IAsyncResult ar)
		{
			var param = (AsyncParam)ar.AsyncState;
			
			lock (lockObj) {
				try {
					int read = param.responseStream.EndRead (ar);
					
					// A read of 0 bytes marks the end of the response body.
					if (read > 0) {
						param.readMemoryStream.Write (param.readBuffer, 0, read);
	
						var newAr = param.responseStream.BeginRead (param.readBuffer, 0, param.readBuffer.Length, ReadCallback, param);
						SetTimeout (param, newAr);
						
					} else {
						CloseResponseStream (param);
						ReadComplete (param);
					}
					
				} catch (Exception e) {
					CloseResponseStream (param);
					OnError (param, RequestHttpErrorType.Connection, "ReadCallback:"+e.ToString ());
				}
			}
		}

		/// <summary>
		/// Closes the response stream, which also releases the response and its connection.
		/// </summary>
		private static void CloseResponseStream (AsyncParam param)
		{
			try {
				if (param.responseStream != null) {
					param.responseStream.Close ();
				}
			} catch (Exception e) {
				Log.Warning ("CloseResponseStream:{0}", e.ToString ());
			}
		}
		
		/// <summary>
		/// リードが完了した際に実行する処理
		/// </summary>
		/// <param name='param'>送信時に渡したパラメータ</param>
		private void ReadComplete (AsyncParam param)
		{
			lock (lockObj) {
				if (currentParam != param) {
					// ※Abortされていたら
					Log.Warning ("Already Aborted");
					return;
				}

				mRecvData = param.readMemoryStream.ToArray ();

				Log.Info ("recvData length:{0}", mRecvData.Length);
				
				mErrorType = RequestHttpErrorType.None;
				mErrorMessage = string.Empty;
				
				// Clearing currentParam last publishes the result: nowBusy turns false only after
				// recvData and the error fields are set.
				currentParam = null;
			}
		}
		
		/// <summary>
		/// エラーハンドル
		/// </summary>
		/// <param name="type">エラーの種類</param>
		/// <param name="msg">エラーメッセージ</param>
		private void OnError (AsyncParam param, RequestHttpErrorType type, string msg)
		{
			lock (lockObj) {
				if (currentParam != param) {
					// ※Abortされていたら
					Log.Warning ("Already Aborted type:{0} [msg:{1}]", type, msg);
					return;
				}
				Log.Warning ("Error type:{0} [msg:{1}]", type, msg);
				AbortInternal (type, msg);
			}
		}

		/// <summary>
		/// タイムアウトを設定する
		/// </summary>
		private void SetTimeout (AsyncParam param, IAsyncResult ar)
		{
			lock (lockObj) {
				AsyncTimeoutParam tp = new AsyncTimeoutParam ();
				tp.param = param;
				// executeOnlyOnce is true, so TimeoutCallback runs once: with timedout true if the
				// operation has not signaled within the timeout (10000 ms by default), otherwise
				// with false.
				tp.waitHandle = ThreadPool.RegisterWaitForSingleObject (ar.AsyncWaitHandle, TimeoutCallback, tp, param.connectionTimeout, true);
			}
		}
		
		/// <summary>
		/// タイムアウト検知用ハンドル
		/// </summary>
		/// <param name="state">登録時に渡したオブジェクト</param>
		/// <param name="timedout">タイムアウトしたらtrue</param>
		private void TimeoutCallback (object state, bool timedout)
		{
			var param = (AsyncTimeoutParam)state;
			
			lock (lockObj) {

				if (timedout) {
					if (param.param != currentParam) {
						// ※Abortされていたら
						Log.Warning ("Already Aborted");
						return;
					}
					// A timeout counts only if the transfer it watched is still current.
					AbortInternal (RequestHttpErrorType.Timeout, "Timeout connectionTimeout:" + param.param.connectionTimeout);
				} else {
					Log.Assert (param != null, "timeoutparam is null");
					Log.Assert (param.waitHandle != null, "timeoutparam waitHandle is null");
					// The step finished in time, so its wait registration is released.
					param.waitHandle.Unregister (null);
				}
			}
		}

		/// <summary>
		/// 中断処理
		/// </summary>
		/// <param name="type">エラーの種類</param>
		/// <param name="message">エラーメッセージ</param>
		private void AbortInternal (RequestHttpErrorType type, string message)
		{
			// lockObj is reentrant, so OnError and TimeoutCallback can call this while already
			// holding it.
			lock (lockObj) {
				
				if (currentParam == null) {
					// 停止させたいのに呼び出したときにはすでに処理が終わってる
					return;
				}
				
				AsyncParam param = currentParam;
				
				mRecvData = null;
				mErrorType = type;
				mErrorMessage = message;
				
				// currentParam is cleared before webRequest.Abort, so the callbacks that the abort
				// makes fail reach OnError as stale and are only logged.
				currentParam = null;
				
				if (param.webRequest != null) {
					Log.Warning ("aborttype:{0}", type);
					param.webRequest.Abort ();
				} else {
					Log.Warning ("aborttype:{0} param.webRequest is null", type);
				}
			}
		}
	}
}
