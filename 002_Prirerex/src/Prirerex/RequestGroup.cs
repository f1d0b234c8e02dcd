/*
 * Tracks the requests pushed through it into a shared RequestBuffer and reports when all of them
 * have left that buffer. It listens to onRequestRemoved only while its own list is non-empty and
 * drops each request as the buffer removes it. When the list becomes empty it unsubscribes and
 * fires the one-shot action set by WaitRequestEmpty.
 */
using UnityEngine;
using System.Collections.Generic;
using Log = Prirerex.Log;

namespace Prirerex
{
	/// <summary>
	/// RequestBufferで通信を行う場合に、グループ化して管理するクラス
	/// </summary>
	public class RequestGroup
	{
		private List<RequestParam> requestList; // このグループで管理しているリクエスト
		private System.Action endAction; // 全リクエスト終了時のアクション
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="buf">使用するRequestBuffer</param>
		public RequestGroup (RequestBuffer buf)
		{
			requestBuffer = buf;
			requestList = new List<RequestParam> ();
		}
		
		public RequestBuffer requestBuffer { get; private set; }

		public int requestCount { get { return requestList.Count; } }

		/// <summary>
		/// リクエストを追加
		/// </summary>
		/// <param name="param">追加するリクエストパラメータ</param>
		public void Push (RequestParam param)
		{
			// The buffer sends only after its timer fires, so subscribing after this push still
			// catches the request's removal.
			requestBuffer.Push (param);
			
			requestList.Add (param);
			
			if (requestList.Count == 1) {
				// 初回検知イベントを通知して処理
				requestBuffer.onRequestRemoved += OnRequestRemoved;
			}
		}
		
		/// <summary>
		/// 全削除
		/// </summary>
		public void Clear ()
		{
			endAction = null;
			// Unsubscribing first keeps the aborts from calling OnRequestRemoved, which would
			// remove items from requestList while the loop below enumerates it.
			requestBuffer.onRequestRemoved -= OnRequestRemoved;
			foreach (var r in requestList) {
				requestBuffer.Abort (r);
			}
			requestList.Clear ();
		}
		
		/// <summary>
		/// 登録されている全リクエスト終了待ち
		/// requestListが空になった場合に、このクラスのみ終了
		/// 完了時にactionを実行する
		/// </summary>
		/// <param name="action">完了時に実行する任意引数なしのアクション</param>
		public void WaitRequestEmpty (System.Action action)
		{
			if (action == null) {
				ClearWaitRequestEmpty ();
				return;
			}
			
			Log.Assert (endAction == null, "WaitRequestEmptyを多重に登録しようとしている");
			
			if (requestList.Count == 0) {
				// このクラスのリクエストが何も登録されていない場合はすぐに終了
				
				endAction = null;
				
				if (action != null) {
					action ();
				}
			} else {
				// 完了待ち　登録
				endAction = action;
			}
		}
		
		/// <summary>
		/// 終了待ちのクリアー
		/// </summary>
		public void ClearWaitRequestEmpty ()
		{
			endAction = null;
		}
		
		private void OnRequestRemoved (RequestParam param, bool success)
		{
			int index = requestList.IndexOf (param);
			if (index < 0) {
				// 関係ないやつ
				return;
			}
			
			requestList.RemoveAt (index);
			
			if (requestList.Count == 0) {
				
				// 処理終了
				
				requestBuffer.onRequestRemoved -= OnRequestRemoved;
			
				if (endAction != null) {
					// The action is cleared before it runs so that it can call WaitRequestEmpty
					// again without tripping the single-registration assert.
					var t = endAction;
					endAction = null;
					t ();
				}
			}
		}
	}
}
