/*
 * Acts as the static entry point of the asset system. It owns one ContainerFactory, one shared
 * ContainerLoader and a weak list of every AssetHolder it has created. Initialize loads the
 * settings, falling back to a resource file when none are given, and waits for the factory to
 * report that it is ready. Holders made through MakeAssetHolder are tracked, so ClearAllAsset can
 * clear every holder that is still alive before it destroys all containers. MakeAssetBundleCaching
 * requires that initialization has finished.
 */
namespace Prirerex.Asset
{
	using System;

	using UnityEngine;

	using Prirerex;

	/// <summary>
	/// アセットリソース。
	/// ファイルサーバーやストレージから対象アセットをダウンロード、展開できるようにする。
	/// ダウンロードした対象アセットをメモリにロードできる。
	/// オブジェクト用のコンテナクラスを提供する。
	/// ゲームでの利用を前提とした作り。
	/// 
	/// ストレージ⇒(ロード)⇒メモリ⇒(展開)⇒アーカイブ・アセットバンドル⇒(保持)⇒コンテナ⇒(ロード)⇒オブジェクト
	/// </summary>
	public static class AssetResource
	{
		private static ContainerFactory	containerFactory = null;
		/// <summary>
		/// The single loader that every holder made here shares. It is exposed only through the
		/// IContainerLoader interface.
		/// </summary>
		private static ContainerLoader	containerLoaderPriv = null;		//	プライベートでもつ。
		private static AssetHolderCollection	assetHolderCollection = null;
	
		static AssetResource()
		{
			assetHolderCollection = new AssetHolderCollection();
		
			containerFactory = new ContainerFactory();
			containerLoaderPriv = new ContainerLoader(containerFactory);
		}
	
		/// <summary>
		/// アセットリソースの設定を読み込む。
		/// </summary>
		public static AssetResourceSetting setting { get; private set; }
	
		/// <summary>
		/// 初期化。
		/// </summary>
		public static void Initialize(AssetResourceSetting s = null, Action<bool> action = null)
		{
			// A second call only reports true, and any new settings argument is ignored.
			if (isInitialized)
			{
				if (action != null)
				{
					action(true);
				}
				return;
			}
		
			Clear();
		
			setting = s;
			if (setting == null)
			{
				// Without settings from the caller, they are read from the "AssetResourceSetting"
				// resource.
				setting = AssetResourceSetting.MakeFromResourceFile("AssetResourceSetting");
			}
		
			//	アセットバンドル化をデフォルトとしたコードです。
			containerFactory.Initialize();
			// Completion is asynchronous: isInitialized becomes true only on success, and a
			// failure clears everything again, including the settings.
			containerFactory.Ready((_ret) =>
			{
				if (_ret)
				{
					isInitialized = true;
				}
				else
				{
					Clear();
				}
			
				if (action != null)
				{
					action(_ret); 
				}
			});
		}

		/// <summary>
		/// 初期化が完了していたらtrue。
		/// </summary>
		public static bool isInitialized { get; private set; }
	
		/// <summary>
		/// クリア。
		/// </summary>
		public static void Clear()
		{
			// Holders and containers are cleared before the factory.
			ClearAllAsset();
		
			//アセットファクトリーのクリア
			containerFactory.Clear();
		
			isInitialized = false;
			setting = null;
		}
	
		/// <summary>
		/// アセットホルダーを作成する。
		/// アセットホルダー破棄時にすべてのコンテナを破棄するので、
		/// 保持するはずのコンテナが残っていない場合がある。
		/// </summary>
		public static AssetHolder MakeAssetHolder()
		{	
			var holder = new AssetHolder(containerLoaderPriv, containerFactory);
			// The holder is registered weakly, so it can still be collected, but ClearAllAsset
			// reaches it while it is alive.
			assetHolderCollection.Add(holder);
			return holder;
		}
	
		/// <summary>
		/// すべてのアセットをクリアする。
		/// </summary>
		public static void ClearAllAsset()
		{
			// Each live holder is cleared before the loader destroys all containers.
			foreach (var holder in assetHolderCollection.ActiveAssetHolders())
			{
				holder.Clear();
			}
		
			containerLoaderPriv.DestroyAllAssetContainer();
		}

		/// <summary>
		/// 生き残っているアセットホルダーを得る。
		/// </summary>
		public static System.Collections.Generic.IEnumerable<AssetHolder> ActiveAssetHolders()
		{
			return assetHolderCollection.ActiveAssetHolders();
		}
	
		/// <summary>
		/// アセットバンドルをローカルストレージにキャッシングするためのクラス、
		/// このクラスが稼働したら、
		/// １．メモリ上のキャッシュのチェック
		/// ２．ローカルストレージのチェック
		/// ３．ダウンロード
		/// 　　※　２の状態でもエラーにしていないのは、キャッシュの期限切れの際の考慮。
		/// とチェックが行われる。
		/// キャッシング対象は、アセットバンドル、テーブルバイナリ。
		/// </summary>
		public static AssetBundleCaching MakeAssetBundleCaching()
		{
			Log.Assert(isInitialized, "初期化完了していない");
			// Caching is checked only for AssetBundle mapping when the bundle factory uses
			// caching.
			bool cachingcheck = (setting.mappingType == MappingType.AssetBundle) && containerFactory.assetBundleContainerFactory.useCaching;
			return new AssetBundleCaching(containerFactory.assetBundleContainerFactory.assetBundleTable, containerLoaderPriv, cachingcheck);
		}
	
		/// <summary>
		/// コンテナローダー。
		/// アセットホルダーと同時に破棄していいことが保証されたときのみ使用すること。
		/// 不確実なら、MakeAssetHolder()でアセットホルダーを作成した後getくアセットローダーを使用すること。
		/// </summary>
		public static IContainerLoader containerLoader
		{
			get { return containerLoaderPriv; }
		}

	}
}
