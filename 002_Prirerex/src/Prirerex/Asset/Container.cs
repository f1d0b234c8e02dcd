/*
 * Abstract base for one loaded asset unit: subclasses implement loading, cancelling and content
 * access, and the base keeps a reference count tied to the ContainerLoader that registered it.
 * When Release brings the count to zero, the container destructs itself, asks its loader to drop
 * it from the cache and clears containerLoader.
 */
namespace Prirerex.Asset
{
	public abstract class Container {
		public Container() 	{
			refCount = 0;
		}

		public ContainerLoader containerLoader {get;set;}

		/// <summary>
		/// オブジェクトを破棄します。
		/// </summary>
		abstract public void Destruct();
			
		//終了通知呼
		abstract public void LoadStart(string assetpath, System.Action<bool,string>end);

		// ロードをキャンセル
		abstract public void LoadCancel();

		// どれくらいの容量を消費しているか
		abstract public int GetLoadedSize();
		
		/// <summary>
		/// アセットのオブジェクトを得ます。
		/// </summary>
		/// <returns>The load object.</returns>
		abstract public UnityEngine.Object LoadObject(string name, System.Type type);
		
		// 文字列を得る
		abstract public string GetString(string name);

		// バイナリデータを得る
		abstract public byte[] GetBytes(string name);

		// シーンを読む
		abstract public UnityEngine.AsyncOperation LoadSceneAsync(string name, bool additive);

		// 参照カウンタ
		public int refCount {get;private set;}

		// 参照カウンタを増やす
		public void AddRef() {
			// The loader sets containerLoader before LoadStart, so AddRef is valid from the first
			// load callback onward.
			Prirerex.Log.Assert (containerLoader != null, "ContainerLoaderが関連づけられていない");
			refCount++;
		}

		// 参照カウンタを減らす
		public void Release() {
			Prirerex.Log.Assert(containerLoader != null);
			
			// The guard stops the count from going below zero.
			if (refCount > 0 ) refCount--;
			if ( refCount == 0 ) {
				Destruct();
				
				// 管理からはずす
				containerLoader.Remove(this);
				// ContainerLoader.Remove asserts that containerLoader still points at it, so the
				// field may be cleared only after that call.
				containerLoader = null;
			}
		}
	}

}
