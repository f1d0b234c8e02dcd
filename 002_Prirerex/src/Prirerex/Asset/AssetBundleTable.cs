/*
 * Downloads and holds the JSON table that describes every AssetBundle file: its file name,
 * version, CRC, asset path, size and dependencies. Load fetches the table text through a
 * WWWLoader, and OnWWWLoaderEnd parses it into TableData. LoadEnd then indexes the entries by
 * asset path, adds up their sizes and notifies listeners. On success, listeners run in this order:
 * callbacks queued through WaitReady, then onLoadEnd, then the end callback passed to Load. Clear
 * drops all table state; if a download was in progress, it also reports onLoadEnd(false).
 */
namespace Prirerex.Asset
{
	using Prirerex;

	using System;
	using System.Collections.Generic;

	using UnityEngine;

	/// <summary>
	/// アセットバンドルテーブル。
	/// アセットバンドル構築時に作成されるテーブルを扱います。
	/// </summary>
	public class AssetBundleTable
	{
		/// <summary>
		/// ファイルデータ。
		/// </summary>
		public class FileData
		{
			/// <summary>
			/// ファイル名。
			/// </summary>
			public string fileName = string.Empty;
			/// <summary>
			/// バージョン。
			/// </summary>
			public string version = string.Empty;
			/// <summary>
			/// CRCインデかな？
			/// </summary>
			public uint crc = 0;
			/// <summary>
			/// アセットパス。
			/// </summary>
			public string assetPath = string.Empty;
			/// <summary>
			/// データサイズ。
			/// </summary>
			public long size = 0;
			/// <summary>
			/// 依存情報。
			/// </summary>
			public List<string> dependencies = new List<string>();
		
			/// <summary>
			/// Hash128にしたバージョン。
			/// </summary>
			public Hash128 GetVersionHash128()
			{
				// Parses the version string of the table entry into a Hash128, for use as the
				// cache version.
				return Hash128.Parse(this.version);
			}
		}
	
		/// <summary>
		/// テーブルデータ。
		/// </summary>
		public class TableData
		{
			/// <summary>
			/// ビルド日付。
			/// </summary>	
			public string buildDate = string.Empty;
		
			/// <summary>
			/// 利用可能な最大のディスク容量。バイト
			/// </summary>	
			public long maximumAvailableDiskSpace = -1;
		
			/// <summary>
			/// ファイルデータのアセットパスのベースディレクトリ。
			/// order_dir/hoge.binは※order_dir/assetbundle/order_dir/hoge.binとしてアクセスされる。
			/// </summary>	
			public string assetNameBasePath = string.Empty;	
		
			/// <summary>
			/// ファイルテーブル。
			/// </summary>
			public List<FileData> table = new List<FileData>();
		}

		/// <summary>
		/// Provides assetBundleDirectoryURL, which serves as the base for both the table URL and
		/// each bundle URL.
		/// </summary>
		private AssetBundleContainerFactory containerFactory = null;
		/// <summary>
		/// Maps assetPath to its entry. It is rebuilt from dataTable on each successful load.
		/// </summary>
		private Dictionary<string, FileData> fileDataMap = null;
		private TableData dataTable = null;
		private long totalFileSize = 0;	
		private WWWLoader wwwLoader = null;
	
		/// <summary>
		/// Callbacks from WaitReady, combined into one delegate. They run only after a successful
		/// load.
		/// </summary>
		private Action readyAction = null;
		private Action<bool> endAction = null;
	
		/// <summary>
		/// ダウンロードの開始通知。
		/// </summary>
		public event Action onLoadStart;
	
		/// <summary>
		/// ダウンロードの完了通知。trueならば成功。
		/// </summary>
		public event Action<bool> onLoadEnd;
	
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public AssetBundleTable(AssetBundleContainerFactory factory)
		{
			this.containerFactory = factory;
			this.wwwLoader = new WWWLoader();
			this.fileDataMap = new Dictionary<string, FileData>();
			this.readyAction = null;
			// Clear reads wwwLoader, so wwwLoader must be created before this call.
			this.Clear();
		}
	
		/// <summary>
		/// テーブルをロードする。
		/// 完了したらendを呼ぶ。
		/// </summary>
		public void Load(Action<bool> end)
		{
			// Callbacks already queued through WaitReady survive the Clear, so they still run once
			// this new load succeeds.
			var waiting = this.readyAction;
			this.Clear();
			this.readyAction = waiting;
		
			this.endAction = end;
		
			// Adds a random number from 0 to 100000 as a query string, so each request asks for a
			// distinct URL.
			var url = string.Format("{0}?{1}", this.assetBundleTableURL, (int)(UnityEngine.Random.value * 100000));
		
			if (this.onLoadStart != null)
			{
				this.onLoadStart();
			}
			// The lambda captures the URL, including the query, so error messages can show it.
			this.wwwLoader.Load(url, (_www) => { this.OnWWWLoaderEnd(_www, url); });
		}
	
		/// <summary>
		/// クリア。
		/// </summary>
		public void Clear()
		{
			// Reads the loading state before wwwLoader.Clear, so an interrupted download can still
			// be reported as onLoadEnd(false).
			bool nowloading = this.wwwLoader.nowLoading;
			this.wwwLoader.Clear();
		
			this.fileDataMap.Clear();
			this.dataTable = null;		
			this.errorMessage = null;
			this.totalFileSize = 0;
		
			this.readyAction = null;
			this.endAction = null;
		
			if (nowloading && this.onLoadEnd != null)
			{
				this.onLoadEnd(false);
			}
		}
	
		/// <summary>
		/// テーブルのURL。
		/// </summary>
		public string assetBundleTableURL
		{
			get { return AssetPathUtil.Combine(this.containerFactory.assetBundleDirectoryURL, "AssetBundleTable.txt"); }
		}

		/// <summary>
		/// テーブルバイナリを作成した日時。
		/// </summary>
		public string buildDate
		{
			get
			{
				if (this.dataTable == null || String.IsNullOrEmpty(this.dataTable.buildDate))
				{
					return String.Empty;
				}
			
				return this.dataTable.buildDate;
			}
		}

		/// <summary>
		/// 利用可能な最大のディスク容量。MByteで指定する。
		/// </summary>
		public long maximumAvailableDiskSpace
		{
			get
			{
				// Any negative value in the table, and a missing table, both read as -1.
				if (this.dataTable == null || this.dataTable.maximumAvailableDiskSpace < 0)
				{
					return -1;
				}
			
				return this.dataTable.maximumAvailableDiskSpace;
			}
		}

		/// <summary>
		/// ファイルデータのアセットパスのベースディレクトリ。
		/// order_dir/hoge.binは※order_dir/assetbundle/order_dir/hoge.binとしてアクセスされる。
		/// </summary>
		public string assetNameBasePath
		{
			get
			{
				if (this.dataTable == null || String.IsNullOrEmpty(this.dataTable.assetNameBasePath))
				{
					return string.Empty;
				}
			
				return this.dataTable.assetNameBasePath;
			}
		}
	
		/// <summary>
		/// 簡易エラーメッセージ。
		/// </summary>
		public string errorMessage { get; private set; }
	
		/// <summary>
		/// タイムアウト時間。ミリ秒。
		/// </summary>
		public int timeoutMilliseconds
		{
			get { return this.wwwLoader.timeoutMilliseconds; }
			set { this.wwwLoader.timeoutMilliseconds = value; }
		}
	
		/// <summary>
		/// テーブルの準備完了したらtrue。
		/// </summary>
		public bool isReady
		{
			get { return this.dataTable != null; }
		}
	
		/// <summary>
		/// テーブルサイズ。
		/// </summary>
		public int tableSize
		{
			get
			{
				if (this.dataTable == null)
				{
					return 0;
				}
			
				return this.dataTable.table.Count;
			}
		}
	
		/// <summary>
		/// テーブル情報を取得する。
		/// </summary>
		public FileData GetFileDataAt(int index)
		{
			if (this.dataTable == null)
			{
				return null;
			}
			// Asserts that the index is below the table size, but does not check for negative
			// indexes.
			Log.Assert((index < this.tableSize));
			return this.dataTable.table[index];
		}
	
		/// <summary>
		/// テーブル情報を取得する。
		/// </summary>
		public FileData GetFileDataFromAssetPath(string assetpath)
		{
			FileData result;
			if (!this.fileDataMap.TryGetValue(assetpath, out result))
			{
				return null;
			}
		
			return result;
		}

		/// <summary>
		/// テーブルにアセットパスは存在するか。O(n)で検索する。
		/// </summary>
		public bool ExistsAssetPath(string assetpath)
		{
			// Gives the same answer as a key lookup in fileDataMap, but walks every entry to get
			// it.
			foreach (var pair in this.fileDataMap)
			{
				if (pair.Key == assetpath)
				{
					return true;
				}
			}
			return false;
		}
	
		/// <summary>
		/// 画像、Modelなどバイナリファイルの合計サイズ。
		/// </summary>
		public long GetTotalFileSize()
		{
			return this.totalFileSize;
		}
	
		/// <summary>
		/// アセットパスに対応するアセットバンドルのURLを取得する。
		/// </summary>
		public string GetAssetBundleURL(string assetpath)
		{
			var filedata = this.GetFileDataFromAssetPath(assetpath);
		
			// The asset path must be in the loaded table, because the entry found here is
			// dereferenced without a null check.
			return AssetPathUtil.Combine(this.containerFactory.assetBundleDirectoryURL, filedata.fileName);		
		}
	
		/// <summary>
		/// 準備完了を待つ。action。
		/// </summary>
		public void WaitReady(Action action)
		{
			// If the table is already loaded, the callback runs at once instead of waiting in the
			// queue.
			if (this.isReady)
			{
				if (action != null)
				{
					action();
				}
				return;
			}
			Log.Info("Wait for Loading AssetBundleTable...");
			// Delegate combination allows several waiters, and adding the same action twice makes
			// it run twice.
			this.readyAction += action;
		}
	
		/// <summary>
		/// 削除。
		/// </summary>
		public void RemoveReadyAction(Action action)
		{
			// Removes one registration added by WaitReady.
			this.readyAction -= action;
		}
	
		/// <summary>
		/// WWWローダー終了処理。
		/// </summary>
		private void OnWWWLoaderEnd(WWW www, string url)
		{
			// Both a null WWW and null text count as a download failure, and the message includes
			// the loader's own error text.
			if (www == null || www.text == null)
			{
				//　WWWに失敗
				string msg = string.Format("WWW error url:{0} error:{1}", url, this.wwwLoader.errorMessage);
				this.LoadEnd(null, msg);
				return;
			}
			
			// The UTF-8 BOM is removed before JSON parsing. Text that fails to parse gives null
			// and takes the failure branch.
			var tabledata = JSONUtil.ToObject<TableData>(Util.RemoveUTF8BOM(www.text), false);
			if (tabledata == null)
			{
				//　アセットバンドルテーブルの読み込みに失敗
				string msg = string.Format("アセットバンドルテーブルが異常。url:{0}", url);
				this.LoadEnd(null, msg);
				return;
			}
		
			this.LoadEnd(tabledata, null);
		}
	
		/// <summary>
		/// 読込終了処理。
		/// tabledata == nullならば失敗。
		/// </summary>
		private void LoadEnd(TableData tabledata, string message)
		{
			// A non-null tabledata means success, so the message is only used on failure.
			bool result = (tabledata != null);
		
			if (result)
			{
				Log.Info("AssetBundleTableLoadEnd");
				this.dataTable = tabledata;
				this.totalFileSize = 0;
			
				this.fileDataMap.Clear();			
				this.errorMessage = null;
				// When two entries share an assetPath, the later one wins in the map, but both
				// sizes still count toward totalFileSize.
				this.dataTable.table.ForEach((data) =>
				{
					this.totalFileSize += data.size;
					this.fileDataMap[data.assetPath] = data;
				});
			}
			else
			{
				Log.Warning("AssetBundleTable LoadFailure message:{0}", message);
				this.fileDataMap.Clear();
				this.dataTable = null;
				this.totalFileSize = 0;
				this.errorMessage = message;
			}
		
			this.wwwLoader.Clear();
			// On failure, readyAction stays queued, and the next Load keeps it. So waiters run
			// after the first load that succeeds.
			if (result && this.readyAction != null)
			{
				var action = this.readyAction;
				this.readyAction = null;
				action();
			}
		
			if (this.onLoadEnd != null)
			{
				this.onLoadEnd(result);
			}
		
			if (this.endAction != null)
			{
				var action = this.endAction;
				this.endAction = null;
				action(result);
			}
		}
	}
}
