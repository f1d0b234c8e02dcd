using UnityEngine;
using System.Collections.Generic;

namespace Prirerex
{
	public class WaitTimerFrame
	{
		/// <summary>
		/// Static, so all WaitTimerFrame instances share one checker driven on Update.
		/// </summary>
		private static WaitTimerFrameUpdateCheck waitUpdateCheck; // 全WaitTimerFrameで使用するクラス
		
		/// <summary>
		/// Only serials started through this instance are tracked, so Clear stops only its own
		/// timers.
		/// </summary>
		private List<int> waitSerialList; // インスタンスで待っているシリアル
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public WaitTimerFrame ()
		{
			if (waitUpdateCheck == null) {
				// 初回
				waitUpdateCheck = new WaitTimerFrameUpdateCheck ();
			}
			waitSerialList = new List<int> ();
		}
		
		/// <summary>
		/// 待ち開始
		/// </summary>
		/// <param name="frame">待ちフレーム数</param>
		/// <param name="action">終了時のコールバック</param>
		public int Start (int frame, System.Action<int> action)
		{
			int serial = waitUpdateCheck.StartTimer (frame, (int n) => {
				OnEndCallbackWaitTimerWatch (n, action);
			});
			waitSerialList.Add (serial);
			
			return serial;
		}
		
		/// <summary>
		/// 待ちのクリアー
		/// </summary>
		public void Clear ()
		{
			foreach (int serial in waitSerialList) {
				waitUpdateCheck.StopTimer (serial);
			}
			waitSerialList.Clear ();
		}
		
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
