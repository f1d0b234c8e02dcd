/*
 * Loads one asset plus every path its factory reports as a dependency through the shared
 * ContainerLoader, holding one reference on each resulting container keyed by asset path. Load
 * queues the dependencies, then the asset itself, keeps each queue serial, and fires endAction
 * once the last serial has been answered. Clear undoes both halves, removing pending queue entries
 * and releasing held containers, and Load begins by calling it, so reloading drops earlier
 * references. GetContainer is valid only after loading has finished.
 */
using System.Collections.Generic;

namespace Prirerex.Asset
{
	public class ContainerDependency {

		/// <summary>
		/// Serials still waiting for a callback; OnLoadEndContainer removes each one, and an empty
		/// list means everything is loaded.
		/// </summary>
		private List<int> addQueueSerial;
		private System.Action endAction;
		private Dictionary<string,Container> containerMap;
		private ContainerLoader containerLoader;
		private ContainerFactory containerFactory;

		public ContainerDependency(ContainerLoader loader, ContainerFactory factory)
		{
			containerLoader = loader;
			containerFactory = factory;
			addQueueSerial = new List<int>();
			containerMap = new Dictionary<string, Container>();
			nowLoading = false;
			assetPath = string.Empty;
		}

		/// <summary>
		/// 紐付け済みの情報を解放します。ロード中のものはキャンセルされます
		/// </summary>
	    public void Clear() {
			// すべて削除要求
			foreach(int serial in addQueueSerial) {
				// The loader removes an entry before invoking its callback and OnLoadEndContainer
				// drops the serial, so only still-pending serials reach RemoveQueue, which asserts
				// that the serial exists.
				containerLoader.RemoveQueue(serial);
			}
			addQueueSerial.Clear();
			
			// 持っている全ファイルを解放
			foreach ( Container c in containerMap.Values) {
				// If this was the last reference, Release destructs the container and unregisters
				// it from the loader.
				c.Release();
			}
			containerMap.Clear();
			assetPath = string.Empty;
			endAction = null;
			nowLoading = false;
		}

		/// <summary>
		/// assetpathにあるファイルを読み込み紐付けます。依存関係も解消します。
		/// </summary>
	    public void Load(string assetpath, int priority, System.Action endaction) {
			Clear();
			Prirerex.Log.Assert(AssetPathUtil.IsAbsoluteDirectory(assetpath), "assetpath:{0}", assetpath);
			nowLoading = true;
			assetPath = assetpath;
			endAction = endaction;
			
			// 依存関係があるファイルを全部先にロードキューに入れる
			int serial;
			// Null means no dependencies, as the Resources and HttpFile factories return; the
			// asset itself is still queued below.
			if ( containerFactory.GetDependencyAssetPaths(assetpath) != null ) {
				foreach (string path in containerFactory.GetDependencyAssetPaths(assetpath)) {
					serial = containerLoader.AddQueue(path, priority, OnLoadEndContainer);
					addQueueSerial.Add(serial);
				}
			}
			// 自分も
			serial = containerLoader.AddQueue(assetpath, priority, OnLoadEndContainer);
			addQueueSerial.Add(serial);
		}

		/// <summary>
		/// 他のContainerDependencyから紐付けを行います。
		/// </summary>
		public void LoadFromContainerDependency(ContainerDependency src) {
			// Copying from itself would Clear its own map first and leave nothing to copy.
			if ( src == this ) return;	//自分自身からは紐付けできないよ
			Clear();
			// State is copied without loading: Clear has already left nowLoading false and
			// endAction null.
			assetPath = src.assetPath;
			foreach ( var pair in src.containerMap) {
				// Each shared container gets its own reference, so source and copy can release
				// independently.
				pair.Value.AddRef();
				containerMap[pair.Key] = pair.Value;
			}
		}

		/// <summary>
		/// ロード中かどうかを返します
		/// </summary>
		public bool nowLoading {get;private set;}

		/// <summary>
		/// ロードに使ったパス名を返します
		/// </summary>
		public string assetPath {get;private set;}

		/// <summary>
		/// ロード済みのContainerのうち、要求ファイルのものを返す。
		/// ロード中にGetContainerすると致命的なエラーを起こします。
		/// </summary>
		public Container GetContainer(string assetpath) {
			Prirerex.Log.Assert(!nowLoading, "ロード中です");

			Container ret = null;
			containerMap.TryGetValue(assetpath, out ret);
			return ret;
		}

		/// <summary>
		/// 所持しているか調べる。
		/// </summary>
		public bool Contains(string assetpath) {
			return GetContainer(assetpath) != null;
		}

		//-------------------------------------
		//-- local functions
		//-------------------------------------

		// コンテナがロード完了した
		private void OnLoadEndContainer(int serial, string assetpath, Container container) {
			// Removes the serial by value, not by index.
			addQueueSerial.Remove(serial);
			
			// 所持しているコンテナを更新する
			container.AddRef();
			containerMap[assetpath] = container;
			
			// すべて読み込み完了したら
			if (addQueueSerial.Count == 0) {
				nowLoading = false;
				if ( endAction != null ) {
					// endAction is cleared before the call, so it fires once, and a callback that
					// calls Load again keeps the new endAction it sets.
					var tmpaction = endAction;
					endAction = null;
					tmpaction();
				}
			}
		}
	}
}
