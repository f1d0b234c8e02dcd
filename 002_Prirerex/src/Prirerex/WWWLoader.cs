using System;
using System.Collections;
using UnityEngine;

namespace Prirerex
{
	/// <summary>
	/// Loads one URL at a time with WWW and calls back on the main thread. The callback gets the
	/// finished WWW, or null with errorMessage set when the load failed or timed out. The loader is
	/// free again when the callback runs, so the callback may start the next Load.
	/// </summary>
	public class WWWLoader
	{
		private WWW www = null;
		private FrameCoroutine frameCoroutine = null;
		private Action<WWW> endAction = null;

		public WWWLoader()
		{
			this.frameCoroutine = new FrameCoroutine();
			this.errorMessage = null;
			this.timeoutMilliseconds = 30000;
		}

		/// <summary>
		/// 簡易エラーメッセージ。
		/// </summary>
		public string errorMessage { get; private set; }

		/// <summary>
		/// ロード中ならtrue。
		/// </summary>
		public bool nowLoading
		{
			get { return this.www != null; }
		}

		/// <summary>
		/// タイムアウト時間。ミリ秒。ロード開始からの時間。
		/// </summary>
		public int timeoutMilliseconds { get; set; }

		public void Load(string url, Action<WWW> action)
		{
			Log.Assert(!this.nowLoading, "すでにロード中");
			this.Clear();

			this.endAction = action;
			this.www = new WWW(url);
			this.frameCoroutine.Start(this.LoadCoroutine(url));
		}

		/// <summary>
		/// ロードを中断する。コールバックは呼ばれない。
		/// </summary>
		public void Clear()
		{
			this.frameCoroutine.Clear();
			if (this.www != null)
			{
				this.www.Dispose();
				this.www = null;
			}
			this.endAction = null;
			this.errorMessage = null;
		}

		private IEnumerator LoadCoroutine(string url)
		{
			DateTime start_time = DateTime.Now;
			while (!this.www.isDone)
			{
				if ((DateTime.Now - start_time).TotalMilliseconds >= this.timeoutMilliseconds)
				{
					this.LoadEnd(string.Format("Timeout {0}ms url:{1}", this.timeoutMilliseconds, url));
					yield break;
				}
				yield return 0;
			}

			if (!string.IsNullOrEmpty(this.www.error))
			{
				this.LoadEnd(string.Format("WWW error url:{0} error:{1}", url, this.www.error));
				yield break;
			}
			this.LoadEnd(null);
		}

		/// <summary>
		/// message == nullならば成功。
		/// </summary>
		private void LoadEnd(string message)
		{
			WWW result = this.www;
			Action<WWW> action = this.endAction;

			// 次のLoadをコールバック内で始められるように先に空ける
			this.www = null;
			this.endAction = null;
			this.errorMessage = message;
			if (message != null)
			{
				Log.Warning("LoadFailure {0}", message);
			}

			if (action != null)
			{
				action(message == null ? result : null);
			}
			result.Dispose();
		}
	}
}
