using UnityEngine;
using System.Collections.Generic;
using Log = Prirerex.Log;

namespace Prirerex
{
	/// <summary>
	/// HTTPリクエスト用パラメータ保持クラス
	/// </summary>
	public abstract class RequestParam
	{
		public abstract string GetURL ();

		public abstract Dictionary<string, string> GetVariable ();

		/// <summary>
		/// 検査処理
		/// </summary>
		/// <param name="recvstring">レスポンス</param>
		/// <returns>結果が正しければTrue</returns>
		public abstract bool Verification (string recvstring);

		/// <summary>
		/// やり取り成功ハンドル
		/// Verificationが成功したら呼ばれる
		/// </summary>
		public virtual void OnSuccess ()
		{
			// The base handlers check that the request still belongs to a buffer. The buffer
			// clears the link only after OnSuccess or OnAbort.
			Log.Assert (requestBuffer != null);
		}

		/// <summary>
		/// 中断を受けた際のハンドル
		/// </summary>
		public virtual void OnAbort ()
		{
			Log.Assert (requestBuffer != null);
		}
		
		/// <summary>
		/// 送受信試行ハンドル
		/// </summary>
		public virtual void OnSend ()
		{
			Log.Assert (requestBuffer != null);
		}
		
		/// <summary>
		/// エラー時のハンドル
		/// </summary>
		public virtual void OnError (RequestBufferError err)
		{
			Log.Assert (requestBuffer != null);
		}

		/// <summary>
		/// このパラメータを使用しているRequestBuffer
		/// </summary>
		public RequestBuffer requestBuffer { get; set;}
	}
}
