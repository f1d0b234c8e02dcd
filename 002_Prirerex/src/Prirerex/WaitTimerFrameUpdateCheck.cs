/*
 * Fires callbacks after a given number of frames, counting each entry down by one in an update
 * handler that is registered with UpdateEventComponent only while entries exist. OnUpdate
 * enumerates waitDictionary, so starts and stops requested while it runs, including from the
 * callbacks it invokes, go into startReserveList and stopList and are applied after the loop.
 * Serials come from a static counter, so they are unique across all instances.
 */
using UnityEngine;
using System.Collections.Generic;
using Log = Prirerex.Log;

namespace Prirerex
{
	/// <summary>
	/// フレームカウントで待ちを実現するクラス
	/// 1/60単位でウエイトできますが、端末によってアップデートスピードが違うので、1フレームが厳密には
	/// 1/60秒とは限りません
	/// </summary>
	public class WaitTimerFrameUpdateCheck
	{
		/// <summary>
		/// 待ち用エントリ
		/// </summary>
		private class WaitEntry
		{
			public int serial; // 待ちのユニークの番号
			public bool enabled; // 動作中になっているか
			public int remainFrame; // 残りフレーム数
			
			public System.Action<int> endCallback; // 終了時のコールバック　引数はserial
		}
		
		private Dictionary<int, WaitEntry> waitDictionary; // 待ちの辞書
		
		/// <summary>
		/// Serials to remove after the current pass: both finished timers and those stopped during
		/// it.
		/// </summary>
		private List<int> stopList;
		private List<WaitEntry> startReserveList;
		
		private bool nowUpdate; // 現在更新中フラグ

		/// <summary>
		/// Keeps add and remove calls to UpdateEventComponent paired, so OnUpdate is registered at
		/// most once.
		/// </summary>
		private bool registUpdateEventFlg; // メインスレッドのアップデートイベント登録フラグ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public WaitTimerFrameUpdateCheck ()
		{
			registUpdateEventFlg = false;
			waitDictionary = new Dictionary<int, WaitEntry> ();
			startReserveList = new List<WaitEntry> ();
			
			stopList = new List<int> ();
		}

		/// <summary>
		/// シリアルの割り当て用
		/// </summary>
		private static int nextSerial = 0;

		/// <summary>
		/// クリアー
		/// </summary>
		public void Clear ()
		{
			if (!nowUpdate) {
				
				// 更新中ではない場合は、そのままクリアー
				
				waitDictionary.Clear ();
				stopList.Clear ();
				startReserveList.Clear ();
				
				RegistUpdateEvent ();
			} else {
				// 更新中だった場合は、動作を停止
				
				foreach (KeyValuePair<int, WaitEntry> pair in waitDictionary) {
					// In update mode StopTimer only flags entries and fills stopList, so
					// enumerating the dictionary here does not modify it.
					StopTimer (pair.Key);
				}
			}			
		}
		
		/// <summary>
		/// 待ち開始
		/// </summary>
		/// <param name="frame">待ちフレーム数</param>
		/// <param name="action">終了時のコールバック</param>
		public int StartTimer (int frame, System.Action<int> action)
		{
			int serial = nextSerial++;
			WaitEntry ent = new WaitEntry ();
			ent.enabled = true;
			// StartTimer(3) fires on the third OnUpdate after it is added: 3, 2, 1, 0; a frame
			// count of 0 or less fires on the first.
			ent.remainFrame = frame;
			
			ent.endCallback = action;
			
			ent.serial = serial;
	
			if (!nowUpdate) {
				waitDictionary [serial] = ent;
				RegistUpdateEvent ();
			} else {
				// 更新中は予約リストに追加
				startReserveList.Add (ent);
			}
			return serial;
		}
		
		/// <summary>
		/// 待ち停止
		/// </summary>
		/// <param name="serial">停止する待ちのシリアルID</param>
		public void StopTimer (int serial)
		{
			if (!nowUpdate) {
				// 更新中ではない場合は、そのまま処理

				if (waitDictionary.ContainsKey (serial)) {
					// 辞書から削除
					waitDictionary.Remove (serial);	
					RegistUpdateEvent ();
				} else {
					Log.Warning ("serial:{0} 管理されていないシリアル値", serial);
				}
				
			} else {
				// 更新中だった場合は、停止予約する
				if (waitDictionary.ContainsKey (serial)) {
					// Disabling the entry makes the rest of the running loop skip it.
					waitDictionary [serial].enabled = false;
					
					if (!stopList.Contains (serial)) {
						stopList.Add (serial);
					} else {
						Log.Warning ("serial:{0} すでに停止予約済みシリアル値", serial);
					}
					
				} else {
					
					// 起動待ちでキャンセル
					int index = startReserveList.FindIndex (_ent => _ent.serial == serial);
					if (index >= 0) {
						startReserveList.RemoveAt (index);
					} else {
						Log.Warning ("serial:{0} 管理されていないシリアル値", serial);
					}
				}
			}
		}
		
		/// <summary>
		/// 各ウエイトキーのアップデートチェック
		/// </summary>
		private void OnUpdate ()
		{
			nowUpdate = true;
			
			foreach (KeyValuePair<int, WaitEntry> pair in waitDictionary) {
				if (pair.Value.enabled == false) {
					
					// フラグOFFの場合は、何もしない
					// ※ 停止予約が入っているかもしれないし
					
					continue;
				}
		
				pair.Value.remainFrame --;
				if (pair.Value.remainFrame <= 0) {
					// 終了

					// 停止リストに追加
					stopList.Add (pair.Key);
		
					// endActionが登録されていたら実行
					if (pair.Value.endCallback != null) {
						// The callback runs with nowUpdate still true, so any StartTimer or
						// StopTimer it calls is deferred.
						pair.Value.endCallback (pair.Key);
					}
				}
			}
			
			nowUpdate = false;
			

			// Removals are applied before reserved starts, and the reserved entries begin counting
			// on the next OnUpdate.
			if (stopList.Count > 0) {
				// 停止処理が入っている(待ち終了処理や停止予約)
				foreach (int serial in stopList) {
					// 追加されたエントリを辞書から削除
					waitDictionary.Remove (serial);
				}
				stopList.Clear ();
				RegistUpdateEvent ();
			}
			
			if (startReserveList.Count > 0) {
				// 起動予約が入っている
				foreach (WaitEntry ent in startReserveList) {
					waitDictionary [ent.serial] = ent;
				}
				startReserveList.Clear ();
				RegistUpdateEvent ();
			}
		}
		
		/// <summary>
		/// アップデートイベントの登録・削除
		/// </summary>
		private void RegistUpdateEvent ()
		{
			// メインスレッドのアップデートイベント登録
			if (waitDictionary.Count > 0) {
				if (!registUpdateEventFlg) {
					registUpdateEventFlg = true;
					UpdateEventComponent.AddUpdate (OnUpdate);
				}
			} else {
				// With no entries left the handler is removed, so an idle timer costs no per-frame
				// work.
				if (registUpdateEventFlg) {
					registUpdateEventFlg = false;
					UpdateEventComponent.RemoveUpdate (OnUpdate);
				}
			}
		}
	}
}
