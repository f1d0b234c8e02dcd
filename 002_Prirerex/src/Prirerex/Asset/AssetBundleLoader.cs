/*
 * Loads one AssetBundle asynchronously through Unity's WWW, either as a fresh download or through
 * the cache, and reports the result to a single callback. A Load method sets up the URL, the WWW
 * object and the callback, then starts LoadCoroutine on a FrameCoroutine. The coroutine polls the
 * WWW each frame and fails the load if progress stops rising for too long. It finishes through
 * LoadEnd, which disposes the WWW and calls the callback once. Only one load may run at a time,
 * because the `www` field being non-null is what marks a load as in progress.
 */
namespace Prirerex.Asset
{
	using Prirerex;

	using System;
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	/// <summary>
	/// AssetBundleローダー。
	/// </summary>
	public class AssetBundleLoader
	{
		/// <summary>
		/// How often, in milliseconds, LoadCoroutine logs progress while a download is still
		/// running.
		/// </summary>
		private const int ProgressLogIntervalMilliseconds = 1000;

		/// <summary>
		/// Non-null exactly from the start of a load until LoadEnd or LoadCancel disposes it;
		/// nowLoading reads this field.
		/// </summary>
		private WWW			www = null;
		private FrameCoroutine		frameCoroutine = null;
		private Action<AssetBundle>	endAction = null;
		/// <summary>
		/// Includes the appended query suffix, and the cached path reuses this exact string for
		/// Caching.MarkAsUsed.
		/// </summary>
		private string			assetBundleURL = null;
	
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public AssetBundleLoader()
		{
			this.frameCoroutine = new FrameCoroutine();
			this.errorMessage = null;
			// The timeout counts time without progress, not total time, since LoadCoroutine resets
			// its timer whenever progress rises.
			this.timeoutMilliseconds = 30000;
			this.assetBundleURL = String.Empty;
			this.progress = 0.0f;
			this.cachingCheckOnLoadFromCacheOrDownload = false;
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
		/// タイムアウト時間。ミリ秒。
		/// </summary>
		public int timeoutMilliseconds { get; set; }

		/// <summary>
		/// LoadFromCacheOrDownloadを使用するときのキャッシュにあるかのチェックで、
		/// 対象がキャッシング化になかったとき失敗とする処理を有効にする。
		/// </summary>
		public bool cachingCheckOnLoadFromCacheOrDownload { get; set; }
	
		/// <summary>
		/// アセットバンドルをダウンロードしてロードする。
		/// </summary>
		public void LoadFromDownload(string url, Action<AssetBundle> action)
		{
			Log.Assert(!this.nowLoading, "すでにロード中");
		
			this.errorMessage = null;
		
			this.endAction = action;
			// Appends a random number from 0 to 10000 as a query string, for example
			// "bundle?4821", so each download requests a distinct URL.
			this.assetBundleURL = string.Format("{0}?{1}", url, (int)(UnityEngine.Random.value * 10000));
			Log.Info("url:{0}", assetBundleURL);
		
			this.www = new WWW(this.assetBundleURL);
			this.progress = 0.0f;
		
			// The default Hash128 is passed only to fill the parameter, because the cache check is
			// skipped when usecaching is false.
			this.frameCoroutine.Start(this.LoadCoroutine(false, default(Hash128)));
		}
	
		/// <summary>
		/// キャッシュにあるなら読み込む。
		/// 無ければダウンロードしてキャッシュに保存し読み込む。
		/// </summary>
		public void LoadFromCacheOrDownload(string url, Hash128 version, uint crc, Action<AssetBundle> action)
		{
			Log.Assert(!this.nowLoading, "すでにロード中");
		
			this.errorMessage = null;
		
			this.endAction = action;
			// The version becomes the query suffix, and the same full string is later passed to
			// Caching.MarkAsUsed.
			this.assetBundleURL = string.Format("{0}?{1}", url, version);
			Log.Info("url:{0}", assetBundleURL);
		
			this.progress = 0.0f;
		
			this.www = WWW.LoadFromCacheOrDownload(this.assetBundleURL, version, crc);
		
			this.frameCoroutine.Start(this.LoadCoroutine(true, version));
		}
	
		/// <summary>
		/// ロードを中断する。
		/// </summary>
		public void LoadCancel()
		{
			if (!this.nowLoading)
			{
				return;
			}
		
			// Unloads the bundle, including its loaded objects, only when the download had already
			// finished without an error.
			if (this.www.isDone && this.www.error == null)
			{
				this.www.assetBundle.Unload(true);
			}

			this.www.Dispose();
			Log.Warning("Dispose");
			this.www = null;
		
			this.endAction = null;
			this.assetBundleURL = String.Empty;
			this.progress = 0.0f;
		
			// Stops the coroutine, so LoadEnd never runs and the cancelled load's callback is
			// never invoked.
			this.frameCoroutine.Clear();
		}
	
		/// <summary>
		/// [0.0f, 1.0f]のロード経過。
		/// </summary>
		public float progress { get; private set; }
		/// <summary>
		/// Polls the WWW once per frame until it is done, then picks success or one of the failure
		/// messages and hands it to LoadEnd.
		/// </summary>
		private IEnumerator LoadCoroutine(bool usecaching, Hash128 version)
		{
			this.progress = 0.0f;
		
			DateTime	update_time = DateTime.Now;
			DateTime	log_time    = DateTime.Now;
			// The cached path waits for Caching.ready before it polls, and that waiting time does
			// not count toward the timeout.
			if (usecaching)
			{
				while (!Caching.ready) yield return 0;
			}
			while (!this.www.isDone)
			{
				// Progress only moves forward. For example, if it stays at 0.4 for
				// timeoutMilliseconds (30000 by default), the load fails with "Progress Error".
				if (this.progress < www.progress)
				{
					update_time   = DateTime.Now;
					this.progress = www.progress;
				}
			
				if (this.MillisecondsFrom(update_time) >= this.timeoutMilliseconds)
				{
					string msg = String.Format("Progress Error {0} url:{1}", this.MillisecondsFrom(update_time), this.assetBundleURL);
					this.LoadEnd(msg);
					yield break;
				}
				if (this.MillisecondsFrom(log_time) >= ProgressLogIntervalMilliseconds)
				{
					log_time = DateTime.Now;
					Log.Info("progress:{0} stoptime:{1}", this.www.progress, this.MillisecondsFrom(update_time));
				}
			
				yield return 0;
			}
		
			// With the cache check enabled, a successful download still fails if MarkAsUsed
			// reports that the bundle is not in the cache under this URL and version.
			if (this.www.isDone && this.www.error == null && usecaching && this.cachingCheckOnLoadFromCacheOrDownload)
			{
				if (!Caching.MarkAsUsed(this.assetBundleURL, version))
				{
					string msg = String.Format("Caching Failure url:{0}", this.assetBundleURL);
					this.LoadEnd(msg);
					yield break;
				}
			}
		
			// Set to 1.0 on both success and failure, once polling has ended.
			this.progress = 1.0f;
		
			if (this.www.isDone && this.www.error == null && this.www.assetBundle != null)
			{
				this.LoadEnd(null);
			}
			else
			{
				string msg = String.Format("AssetBundle Load Failure assetBundleURL:{0} error:{1}", this.assetBundleURL, this.www.error == null ? "(null)" : this.www.error);
				this.LoadEnd(msg);
			}
		}
	
		/// <summary>
		/// ロード完了。
		/// </summary>
		private void LoadEnd(string message)
		{
			// A null message means success. Any other message makes the result null and unloads
			// the bundle if one was loaded.
			AssetBundle assetbundle;
			if (message == null)
			{
				this.errorMessage = null;
				assetbundle = this.www.assetBundle;
			}
			else
			{
				this.errorMessage = message;
			
				assetbundle = null;
			
				Log.Warning("LoadFailure assetBundleURL:{0} errorMessage:{1}", this.assetBundleURL, this.errorMessage);
				if (this.www.isDone && this.www.error == null && this.www.assetBundle != null)
				{
					this.www.assetBundle.Unload(true);
				}
			}
		
			// The WWW is disposed and cleared before the callback runs, so nowLoading is already
			// false and the callback may start a new load.
			this.www.Dispose();
			this.www = null;
			this.assetBundleURL = String.Empty;
		
			if (this.endAction != null)
			{
				// The callback is cleared before it is invoked, so it runs at most once per load.
				Action<AssetBundle> action = this.endAction;
				this.endAction = null;
				action(assetbundle);
			}
		}
	
		private int MillisecondsFrom(DateTime date)
		{
			// Truncates the elapsed time to whole milliseconds.
			return (int)(DateTime.Now - date).TotalMilliseconds;
		}
	
	}
}
