/*
 * Gives each owner its own set of second-based timers over one static WaitTimerSecondUpdateCheck,
 * which the first constructor builds with TimeRealTimeStartup and Update events and which every
 * instance shares. Each instance remembers the serials it started, so its Clear stops only those.
 */
using UnityEngine;
using System.Collections.Generic;
using Log = Prirerex.Log;

namespace Prirerex
{
	public class WaitTimerSecond
	{
		private static WaitTimerSecondUpdateCheck waitUpdateCheck; // 全WaitTimerSecondで使用するクラス
		
		private List<int> waitSerialList; // インスタンスで待っているシリアル（この判定クラスで勝手に他でクリア―とかされたらあれだからチェックする）
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public WaitTimerSecond ()
		{
			if (waitUpdateCheck == null) {
				// 初回
				waitUpdateCheck = new WaitTimerSecondUpdateCheck (new TimeRealTimeStartup (), WaitTimerSecondUpdateCheck.UpdateEventType.Update);
			}
			waitSerialList = new List<int> ();
		}
		
		/// <summary>
		/// 待ち開始
		/// </summary>
		/// <param name="second">待ち秒数（小数点可）</param>
		/// <param name="action">終了時のコールバック</param>
		public int Start (float second, System.Action<int> action)
		{
			// The wrapper removes the serial from waitSerialList before the caller's action runs,
			// so Count already excludes a timer whose action is executing.
			int serial = waitUpdateCheck.StartTimer (second, (int n) => {
				OnEndCallbackWaitTimerWatch (n, action);
			});
			waitSerialList.Add (serial);
			
			return serial;
		}
		
		/// <summary>
		/// 待ちの停止
		/// </summary>
		/// <param name="serial">シリアルID</param>
		public void Stop (int serial)
		{
			Log.Assert (waitSerialList.Contains (serial), "管理していないシリアル値。serial:{0}", serial);
			
			waitSerialList.Remove (serial);
			
			waitUpdateCheck.StopTimer (serial);
		}
		
		/// <summary>
		/// 待ちのクリアー
		/// </summary>
		public void Clear ()
		{
			// Serials that already fired were removed by the wrapper, so only pending timers are
			// stopped.
			foreach (int serial in waitSerialList) {
				waitUpdateCheck.StopTimer (serial);
			}
			waitSerialList.Clear ();
		}

		public int Count {get { return waitSerialList.Count; }}
		
		/// <summary>
		/// タイマー終了地のハンドル
		/// </summary>
		/// <param name="serial">シリアルID</param>
		/// <param name="action">外部から渡されたハンドル</param>
		private void OnEndCallbackWaitTimerWatch (int serial, System.Action<int> action)
		{
			Log.Assert (waitSerialList.Contains (serial), "管理していないシリアル値。serial:{0}", serial);
			
			waitSerialList.Remove (serial);
			
			if (action != null) {
				action (serial);
			}
		}		
	}
}
