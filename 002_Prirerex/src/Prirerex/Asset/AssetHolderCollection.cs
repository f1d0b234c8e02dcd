/*
 * Keeps weak references to AssetHolder instances, so the owner can list the holders that are still
 * alive without keeping them alive itself. Dead references are removed whenever a holder is added
 * and whenever the live holders are listed.
 */
namespace Prirerex.Asset
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// ウィークリファレンスのコレクション。
	/// 再現管理もする。
	/// </summary>
	public class AssetHolderCollection
	{
		/// <summary>
		/// Each element wraps one AssetHolder. Its Target becomes null once that holder has been
		/// collected.
		/// </summary>
		private List<WeakReference>	collection;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public AssetHolderCollection()
		{
			this.collection = new List<WeakReference>();
		}
	
		/// <summary>
		/// クリア。
		/// </summary>
		public void Clear()
		{
			this.collection.Clear();
		}
	
		/// <summary>
		/// 追加する。
		/// </summary>
		public void Add(AssetHolder holder)
		{
			if (holder == null)
			{
				return;
			}
		
			// The same holder is never stored twice, and null holders are ignored.
			if (this.Exists(holder))
			{
				return;
			}
		
			// Dead entries are removed before each add, which keeps the list from growing with
			// collected holders.
			this.Clean();
			this.collection.Add(new WeakReference(holder));
		}
	
		/// <summary>
		/// 渡された参照はあるか。
		/// </summary>
		public bool Exists(AssetHolder holder)
		{
			if (holder == null)
			{
				return false;
			}
		
			return this.collection.Exists(_w => _w.Target == holder);
		}

		/// <summary>
		/// ターゲットがnullでないものを得る。
		/// </summary>
		public IEnumerable<AssetHolder> ActiveAssetHolders()
		{
			this.Clean();
			// Still filters for null after Clean, because a holder can be collected between the
			// two steps.
			return this.collection.Select(_w => _w.Target as AssetHolder).Where(_h => _h != null).AsEnumerable();
		}
	
		/// <summary>
		/// 死んでいる参照の削除。
		/// </summary>
		private void Clean()
		{
			this.collection.RemoveAll(_w => _w.Target == null);
		}
	
	}
}
