/*
 * Fires callbacks once a time source passes a deadline: each entry gets endTime = start + seconds,
 * read from the injected ITime, and OnUpdate fires every enabled entry whose endTime is at or
 * before the current time. OnUpdate is hooked into UpdateEventComponent's Update or FixedUpdate
 * list, chosen at construction, only while entries exist. Starts and stops made during a pass,
 * including from callbacks, are held in startReserveList and stopList and applied after the loop,
 * since waitDictionary cannot change while it is enumerated. Serials come from a static counter
 * shared by all instances.
 */
using UnityEngine;
using System.Collections.Generic;
using Log = Prirerex.Log;

namespace Prirerex
{
	/// <summary>
	/// 秒数で待ちを実現するクラス
	/// </summary>
	public class WaitTimerSecondUpdateCheck
	{
		/// <summary>
		/// Selects which UpdateEventComponent list drives OnUpdate; it is fixed per instance, so
		/// the later removal targets the list that was added to.
		/// </summary>
		public enum UpdateEventType
		{
			Update,
			FixedUpdate,
		}
		
		/// <summary>
		/// 待ち用エントリ
		/// </summary>
		private class WaitEntry
		{
			public int serial; // 待ちのユニークの番号
			public bool enabled; // 動作中になっているか
			public float startTime; // 開始時間
			public float endTime; // 終了時間
			public float second; // 何秒待つか
			
			public System.Action<int> endCallback; // 終了時のコールバック　引数はserial
		}
		
		private Dictionary<int, WaitEntry> waitDictionary; // 待ちの辞書
		
		private List<int> stopList;
		private List<WaitEntry> startReserveList;
		
		private bool nowUpdate; // 現在更新中フラグ
		
		/// <summary>
		/// Supplies both the clock read as time and the isPause flag checked in OnUpdate.
		/// </summary>
		private ITime checkTime;
		
		private bool registUpdateEventFlg; // メインスレッドのアップデートイベント登録フラグ
		private UpdateEventType updateEventType;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="time">タイムチェックに使用するITimeクラス</param>
		/// <param name="type">UpdateEvent(Unity)のタイプ</param>
		public WaitTimerSecondUpdateCheck (ITime time, UpdateEventType type)
		{
			Log.Assert (time != null, "timeがnull");
			checkTime = time;
			
			registUpdateEventFlg = false;
			waitDictionary = new Dictionary<int, WaitEntry> ();
			startReserveList = new List<WaitEntry> ();
			
			stopList = new List<int> ();
			updateEventType = type;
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
					StopTimer (pair.Key);
				}
			}
		}
		
		/// <summary>
		/// 待ち開始
		/// </summary>
		/// <param name="second">待ち秒数</param>
		/// <param name="action">終了時のコールバック</param>
		public int StartTimer (float second, System.Action<int> action)
		{
			int serial = nextSerial++;
			WaitEntry ent = new WaitEntry ();
			ent.enabled = true;
			ent.second = second;
			ent.startTime = checkTime.time;
			// Started at time 12.5 with 0.01 seconds, endTime is 12.51 and the callback runs in
			// the first OnUpdate that reads 12.51 or later, so the actual delay depends on the
			// update rate.
			ent.endTime = ent.startTime + second;
			ent.endCallback = action;
			
			ent.serial = serial;

			if (!nowUpdate) {

				// 更新中ではない場合は、辞書に追加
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
	
			// ※Pauseの場合は時間はリアルタイムを使わない
			{
				// Time is read once per pass, so every entry is compared against the same moment.
				float now = checkTime.time;
				
				foreach (KeyValuePair<int, WaitEntry> pair in waitDictionary) {
					if (pair.Value.enabled == false) {
						// フラグOFFの場合は、何もしない
						// ※ 停止予約が入っているかもしれないし
						continue;
					}
					
					
					// While paused no entry completes; endTime is not shifted, so once the pause
					// ends each entry is judged by whatever time checkTime then reports.
					if (checkTime.isPause) {
						// ポーズ中は終了の判定をしない
						continue;
					}
					
					if (pair.Value.endTime <= now) {
						// 終了
	
						// 停止リストに追加
						stopList.Add (pair.Key);
						
						// endActionが登録されていたら実行
						if (pair.Value.endCallback != null) {
							// Runs with nowUpdate still true, so a StartTimer or StopTimer from
							// the callback is deferred rather than altering the dictionary
							// mid-loop.
							pair.Value.endCallback (pair.Key);
						}
					}
				}
			}
			nowUpdate = false;
			
			if (stopList.Count > 0) {
				// 停止処理が入っている(待ち終了処理や停止予約)
				foreach (int serial in stopList) {
					// 追加されたエントリを辞書から削除
					waitDictionary.Remove (serial);
				}
				stopList.Clear ();
				RegistUpdateEvent ();
			}
			
			// Reserved starts keep the startTime read when they were requested, so waiting for the
			// loop to end does not push their deadlines back.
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
			// アップデートイベント登録
			if (waitDictionary.Count > 0) {
				if (!registUpdateEventFlg) {
					registUpdateEventFlg = true;
					
					switch (updateEventType) {
					case UpdateEventType.Update:
						// メインスレッドのアップデートイベント登録
						UpdateEventComponent.AddUpdate (OnUpdate);
						break;
					case UpdateEventType.FixedUpdate:
						// 物理演算のアップデートイベント登録
						UpdateEventComponent.AddFixedUpdate (OnUpdate);
						break;
					// Reached only if updateEventType holds a value other than the two declared
					// members.
					default:
						Log.Error ("不明なタイプ updateEventType:{0}", updateEventType);
						break;
					}
					
				}
				
			} else {
				if (registUpdateEventFlg) {
					registUpdateEventFlg = false;
					
					switch (updateEventType) {
					case UpdateEventType.Update:
						// メインスレッドのアップデートイベント削除
						UpdateEventComponent.RemoveUpdate (OnUpdate);
						break;
					case UpdateEventType.FixedUpdate:
						// 物理演算のアップデートイベント削除
						UpdateEventComponent.RemoveFixedUpdate (OnUpdate);
						break;
					default:
						Log.Error ("不明なタイプ updateEventType:{0}", updateEventType);
						break;
					}
				}
			}
		}
	}
}
