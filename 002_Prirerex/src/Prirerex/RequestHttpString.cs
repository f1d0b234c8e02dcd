/*
 * Adapts RequestHttpPostAsync to frame-based use: Send encodes the variables with
 * requestDataConvert, starts the POST, and runs a FrameCoroutine that yields each frame until the
 * POST is idle. The coroutine then decodes the reply into recvString and calls the end action with
 * true or false. nowBusy here covers the whole span up to that callback, not just the network
 * transfer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Log = Prirerex.Log;

namespace Prirerex
{
	/// <summary>
	/// RequestHttpPostAsyncを包んだ
	/// </summary>
	public class RequestHttpString
	{
		private System.Action<bool> endAction; // 終了時のアクション
		private RequestHttpPostAsync postAsync; // POST用クラス
		private FrameCoroutine frameCoroutine;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RequestHttpString ()
		{
			frameCoroutine = new FrameCoroutine ();
			postAsync = new RequestHttpPostAsync ();
			requestDataConvert = new RequestDataConvertUTF8 ();
			contentType = "application/x-www-form-urlencoded";
		}
		
		/// <summary>
		/// 破棄
		/// </summary>
		public void Clear ()
		{
			Abort ();
		}
		
		public bool nowBusy { get; private set; } // 通信中か？
		
		public string recvString { get; private set; } // 受け取った文字列
		
		public RequestHttpErrorType errorType { get; private set; } // エラーの種類
		
		public string errorMessage { get; private set; } // エラーメッセージ

		public string contentType { 
			get {
				return postAsync.contentType;
			}
			set {
				postAsync.contentType = value;
			}
		} // Content-Type

		public System.Net.CookieContainer cookieContainer { 
			get {
				return postAsync.cookieContainer;
			}
			set {
				postAsync.cookieContainer = value;
			}
		} // cookieContainer
		
		public int connectionTimeout { 
			get {
				return postAsync.connectionTimeout;
			}
			set {
				postAsync.connectionTimeout = value;
			}
		} // 通信のタイムアウト値

		public IRequestDataConvert requestDataConvert { get; set; } // データ変換クラス

		/// <summary>
		/// URLリクエスト開始
		/// </summary>
		public void Send (string url, Dictionary<string,string> variable, System.Action<bool> endaction)
		{
			Log.Assert (!nowBusy, "すでに通信中");
			Log.Assert (requestDataConvert != null, "requestDataConvertがnull");
			
			nowBusy = true;
			
			recvString = null;
			errorType = RequestHttpErrorType.None;
			errorMessage = string.Empty;
			
			endAction = endaction;
			
			byte[] senddata = requestDataConvert.VariableToData (variable);

			// On a null encoding no POST starts, but the coroutine still runs: it finds postAsync
			// idle at once and reports DataConvertError through the end action with false.
			if (senddata != null) {
				postAsync.Send (url, senddata);
			} else {
				errorMessage = "ParameterToData Error";
				errorType = RequestHttpErrorType.DataConvertError;
			}
			
			frameCoroutine.Start (WaitCoroutine ());
		}

		/// <summary>
		/// リクエストを中断する
		/// </summary>
		public void Abort ()
		{
			if (!nowBusy) {
				return;
			}
			
			// postAsync.Abort runs first so the error fields copied below hold its Abort result
			// when a transfer was still running; the end action and coroutine are then dropped, so
			// no callback follows an abort.
			postAsync.Abort ();
			
			nowBusy = false;
			recvString = null;
			errorType = postAsync.errorType;
			errorMessage = postAsync.errorMessage;
			
			endAction = null;
			
			frameCoroutine.Clear ();
		}
		
		/// <summary>
		/// 終了待ちのコルーチン
		/// </summary>
		/// <returns>The coroutine.</returns>
		private IEnumerator WaitCoroutine ()
		{

			while (postAsync.nowBusy) {
				yield return 0;
			}
		
			Log.Assert (postAsync.errorType != RequestHttpErrorType.Abort, "Abortしている");
			
			// An encoding error already set in Send takes precedence over postAsync's result.
			if (errorType == RequestHttpErrorType.None) {
				if (postAsync.errorType != RequestHttpErrorType.None) {
					errorType = postAsync.errorType;
					errorMessage = postAsync.errorMessage;
				}
			}
			
			if (errorType == RequestHttpErrorType.None) {
				// 受け取ったデータを文字列に変換

				recvString = requestDataConvert.RecvDataToString (postAsync.recvData);
				
				if (recvString == null) {
					errorMessage = "RecvDataToString Error";
					errorType = RequestHttpErrorType.DataConvertError;
				}
			}
			
			nowBusy = false;
			
			System.Action<bool> tmp = endAction;
			// nowBusy is already false and the action is cleared before it runs, so the callback
			// may call Send again.
			endAction = null;
			
			if (errorType == RequestHttpErrorType.None) {
				errorMessage = string.Empty;
				
				if (tmp != null) {
					tmp (true);
				}
			} else {
				recvString = null;

				if (tmp != null) {
					tmp (false);
				}
			}
		}
	}
}
