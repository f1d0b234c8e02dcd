/*
 * Lets one caller request a set of assets and then read objects, text, bytes or scenes from them.
 * Requests are queued as container paths, each with a priority, through AddLoadAsset.
 * StartLoadAsset turns each queued path into a ContainerDependency and calls the completion
 * callback once no dependency is still loading. Each read converts the path through the factory,
 * splits it into a container path and a file name, and looks the container up among the holder's
 * dependencies. Calls that add requests, start a load or copy from another holder assert that no
 * load is in progress.
 */
namespace Prirerex
{
	using Prirerex;

	using System;
	using System.Collections.Generic;

	using UnityEngine;

	using Prirerex.Asset;

	/// <summary>
	/// アセットホルダー。
	/// </summary>
	public class AssetHolder
	{
		/// <summary>
		/// One queued container path, with the highest priority requested for it so far.
		/// </summary>
		private class PathEntry
		{
			public string	assetPath;
			public int		priority;
			public PathEntry(string p, int n)
			{
				this.assetPath = p;
				this.priority  = n;
			}
		}
	
		private ContainerLoader	containerLoader;
		private ContainerFactory	containerFactory;
	
		/// <summary>
		/// One dependency per container path requested by this holder. Clearing the holder clears
		/// each of them.
		/// </summary>
		private List<ContainerDependency>	dependencyList;
		/// <summary>
		/// Container paths that are queued but not yet loaded. StartLoadAsset empties this list.
		/// </summary>
		private List<PathEntry>	loadAssetPathList;
	
		private Action	loadEnd = null;
	
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="loader">コンテナローダー。</param>
		/// <param name="factory">ファクトリー。</param>
		public AssetHolder(ContainerLoader loader, ContainerFactory factory)
		{
			Log.Assert((loader != null), "factory is null");
		
			this.containerLoader = loader;
			this.containerFactory = factory;
		
			this.dependencyList = new List<ContainerDependency>();
			this.loadAssetPathList = new List<PathEntry>();
			this.loadEnd = null;
		}
	
		/// <summary>
		/// クリア。
		/// </summary>
		public void Clear()
		{
			// Each dependency is cleared before the list is dropped.
			this.dependencyList.ForEach(_d => { _d.Clear(); });
			this.dependencyList.Clear();
			this.loadAssetPathList.Clear();
		
			this.loadEnd = null;
		}
	
		/// <summary>
		/// ロードするアセットを追加する。
		/// </summary>
		public void AddLoadAsset(string path)
		{
			AddLoadAsset(path, 0);
		}

		/// <summary>
		/// ロードするアセットを追加する。
		/// </summary>
		public void AddLoadAsset(string path, int priority)
		{
			Log.Assert(!this.nowLoading, "ロード中です");
			Log.Assert(AssetPathUtil.IsAbsolutePath(path), "\"/\"から始まるパスを指定してください path:{0}", path);
		
			// The path is converted before splitting, so queued and loaded paths use the mapped
			// form.
			path = this.containerFactory.PathConvert(path);
		
			string containerpath, filename;
			this.SplitPath(path, out containerpath, out filename);
		
			if (this.dependencyList.Exists(_d => _d.Contains(containerpath)))
			{
				//	ロード済み
				return;
			}
		
			// A duplicate request keeps the higher priority. Requests with 1 and then 5 give 5,
			// and requests with 5 and then 1 also give 5.
			var entry = this.loadAssetPathList.Find(_ent => _ent.assetPath == containerpath);
			if (entry != null)
			{
				if (entry.priority < priority)
				{
					entry.priority = priority;
				}
				return;
			}
		
			this.loadAssetPathList.Add(new PathEntry(containerpath, priority));
		}
	
		/// <summary>
		/// ロードを開始する。
		/// </summary>
		public void StartLoadAsset(Action action)
		{
			Log.Assert(!this.nowLoading, "ロード中です");
			this.loadEnd = action;
		
			//	ロード済みのアセットを除く。
			this.loadAssetPathList.RemoveAll(_ent => this.dependencyList.Exists(_d => _d.Contains(_ent.assetPath)));
			if (this.loadAssetPathList.Count == 0)
			{
				// When nothing is left to load, the callback runs synchronously, inside this call.
				this.InvokeLoadEnd();
				return;
			}
		
			// Copies the queue and empties it before starting, so new requests can be queued while
			// the loads run.
			var ents = this.loadAssetPathList.ToArray();
			this.loadAssetPathList.Clear();
		
			foreach (var entry in ents)
			{
				var dependency = new ContainerDependency(this.containerLoader, this.containerFactory);
				this.dependencyList.Add(dependency);
			
				// Each dependency calls back when it finishes, and only the first callback to find
				// no dependency still loading runs loadEnd.
				dependency.Load(entry.assetPath, entry.priority, () =>
				{
						if (!this.nowLoading) //	他のロード中の有無
						{
							this.InvokeLoadEnd();
						}
				});
			}
		}
	
		/// <summary>
		/// コピーロード。
		/// </summary>
		public void LoadFromAssetHolder(AssetHolder src)
		{
			Log.Assert(src != null, "srcがnull");
			Log.Assert(!this.nowLoading, "ロード中です");
		
			if (src == this)
			{
				//	自身と同じものはこない。
				return;
			}
		
			foreach (var srcd in src.dependencyList)
			{
				// Containers this holder already has are skipped, so dependencies are not
				// duplicated.
				if (this.dependencyList.Exists(_d => _d.Contains(srcd.assetPath))) //	すでにある
				{
					continue;
				}
			
				var dependency = new ContainerDependency(this.containerLoader, this.containerFactory);
				this.dependencyList.Add(dependency);
			
				dependency.LoadFromContainerDependency(srcd);
			}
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
		
			this.loadEnd = null;
			// Only dependencies that are still loading are cleared and removed, and finished ones
			// stay usable.
			this.dependencyList.RemoveAll(_d =>
			{
				if (_d.nowLoading)
				{
					_d.Clear();
					return true;
				}
				return false;
			});
		}
	
		/// <summary>
		/// ロード中ならtrue。
		/// </summary>
		public bool nowLoading
		{
			get { return this.dependencyList.Exists(_d => _d.nowLoading); }
		}
	
		/// <summary>
		/// ロード完了を実行する。
		/// </summary>
		private void InvokeLoadEnd()
		{
			var action = this.loadEnd;
			if (action != null)
			{
				// Cleared before invoking, so the callback runs at most once per StartLoadAsset.
				this.loadEnd = null;
				action();
			}
		}
	
		/// <summary>
		/// Texture2Dを取得する。
		/// </summary>
		public Texture2D GetTexture2D(string path)
		{
			return this.LoadObject<Texture2D>(path);
		}
	
		/// <summary>
		/// Materialを取得する。
		/// </summary>
		public Material GetMaterial(string path)
		{
			return this.LoadObject<Material>(path);
		}
	
		/// <summary>
		/// AudioClipを取得する。
		/// </summary>
		public AudioClip GetAudioClip(string path)
		{
			return this.LoadObject<AudioClip>(path);
		}
	
		/// <summary>
		/// アセットを読み込む。
		/// 
		/// string path = "asset/hoge";
		/// var obj = this.LoadObject<GameObject>(path);
		/// var obj = this.LoadObject<Texture2D>(path);
		/// </summary>
		public T LoadObject<T>(string path) where T : UnityEngine.Object
		{
			// The "as" cast gives null when the loaded object is not a T.
			return this.LoadObject(path, typeof(T)) as T;
		}
	
		/// <summary>
		/// アセットをインスタンス化する。
		/// 
		/// string path = "asset/hoge";
		/// var obj = this.Instantiate<GameObject>(path);
		/// var obj = this.Instantiate<Texture2D>(path);
		/// </summary>
		public T Instantiate<T>(string path) where T : UnityEngine.Object
		{
			T res = this.LoadObject(path, typeof(T)) as T;
			if (res == null) return null;
		
			// Returns a new copy of the loaded asset, which leaves the asset itself unchanged.
			T result = (T)UnityEngine.Object.Instantiate(res);
			if (result == null)
			{
				return null;
			}
		
			return result;
		}
	
		/// <summary>
		/// アセットを読み込む。
		/// 
		/// string path = "asset/hoge";
		/// var obj = this.LoadObject(path, typeof(GameObject));
		/// </summary>
		public UnityEngine.Object LoadObject(string path, Type type)
		{
			// Returns null when no dependency of this holder contains the container, for example
			// when the container was never requested or has been cleared.
			path = this.containerFactory.PathConvert(path);
		
			string containerpath, filename;
			this.SplitPath(path, out containerpath, out filename);
		
			var container = this.GetContainer(containerpath);
			if (container == null)
			{
				return null;
			}
		
			var obj = container.LoadObject(filename, type);
		
			return obj;
		}
	
		/// <summary>
		/// テキストアセットを取得する。改行やBOM表記は除いて返却される。
		/// </summary>
		public string GetString(string path)
		{
			path = this.containerFactory.PathConvert(path);
		
			string containerpath, filename;
			this.SplitPath(path, out containerpath, out filename);
		
			var container = this.GetContainer(containerpath);
			if (container == null)
			{
				return null;
			}
		
			string text = container.GetString(filename);
		
			return text;
		}
	
		/// <summary>
		/// バイナリアセットを取得する。
		/// </summary>
		public byte[] GetBytes(string path)
		{
			path = this.containerFactory.PathConvert(path);
		
			string containerpath, filename;
			this.SplitPath(path, out containerpath, out filename);
		
			var container = this.GetContainer(containerpath);
			if (container == null)
			{
				return null;
			}
		
			byte[] bytes = container.GetBytes(filename);
		
			return bytes;
		}

		/// <summary>
		/// SceneをLoadする。
		/// </summary>
		public AsyncOperation LoadSceneAsync(string path, bool additive)
		{
			path = this.containerFactory.PathConvert(path);
		
			string containerpath, filename;
			this.SplitPath(path, out containerpath, out filename);
		
			var container = this.GetContainer(containerpath);
			if (container == null)
			{
				return null;
			}
		
			var res = container.LoadSceneAsync(filename, additive);
		
			return res;
		}
	
		private Container GetContainer(string containerpath)
		{
			// Finds the first dependency that contains the container path.
			var dep = this.dependencyList.Find(_d => _d.Contains(containerpath));
			if (dep == null)
			{
				return null;
			}
		
			var container = dep.GetContainer(containerpath);
			return container;
		}
	
		private void SplitPath(string path, out string container, out string filename)
		{
			// "/@" marks the point where the container ends. "/a/b/@pack/x" splits at index 4,
			// which becomes 5, and gives the container "/a/b/" and the file name "@pack/x".
			var index = path.IndexOf("/@");
			if (index < 0)
			{
				// Without the marker, a directory path is itself the container with an empty file
				// name, and "/a/b/c.png" gives "/a/b/" and "c.png".
				if (AssetPathUtil.IsDirectory(path))
				{
					container = path;
					filename = string.Empty;
				}
				else
				{
					container = AssetPathUtil.GetDirectory(path);
					filename = AssetPathUtil.GetFileName(path);
				}
			}
			else
			{
				index++;
				container = path.Substring(0, index);
				filename = path.Substring(index); //	"@" ...
			}
		}
	}	
}
