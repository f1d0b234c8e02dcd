/*
 * Creates asset bundle containers that share one AssetBundleTable and holds the settings they
 * read: base URL, caching and unload mode. Initialize copies the settings from AssetResource.
 * Ready loads the table and applies its disk space limit to Unity's cache. ContainerSize and
 * GetDependencyAssetPaths answer from the table only once it is ready.
 */
using System;
using Prirerex.Asset;

namespace Prirerex.Asset
{
public class AssetBundleContainerFactory : IAnyContainerFactory
{
    //! コンストラクタ
    /*!
        \param f 作成するコンテナの種類
    */
    public AssetBundleContainerFactory(ContainerFactory f) {
        // The constructor argument is not used; Clear then sets the defaults, with caching on and
        // bundles unloaded without their loaded objects.
        assetBundleTable = new AssetBundleTable(this);
        Clear();
    }

    public void Initialize() {
        assetBundleDirectoryURL = AssetResource.setting.assetBundleDirectoryURL;
        useCaching = AssetResource.setting.assetBundleUseCaching;
    }

    public void Clear() {
        assetBundleTable.Clear();
        assetBundleDirectoryURL = string.Empty;
        useCaching = true;
        unloadAllLoadedObjects = false;
    }

    //! アセットバンドルのURL
    public string assetBundleDirectoryURL {
        get; private set;
    }

    //! キャッシュを使うか
    public bool useCaching {
        get; private set;
    }

    //! アセットバス解放時に関連アセットをすべて解放するか
    public bool unloadAllLoadedObjects {
        get; private set;
    }

    //! アセットバンドルテーブル
    public AssetBundleTable assetBundleTable {
        get; private set;
    }

    //! 利用できる状態にする
    /*!
        テーブルの読み込みが終わったら呼ばれるAction
    */
    public void Ready(Action<bool> action) {
        assetBundleTable.Load(
                (bool _flg) => {
                    if (_flg) {
                        //テーブルの読み込みに成功したら利用可能容量の設定
                        if (assetBundleTable.maximumAvailableDiskSpace >= 0) {
                            // A negative value in the table leaves Unity's current limit
                            // unchanged. The log divides bytes by 1024*1024, so 104857600 shows as
                            // 100MB.
                            UnityEngine.Caching.maximumAvailableDiskSpace = assetBundleTable.maximumAvailableDiskSpace;
                            Log.Info("Update Caching.maximumAvailableDiskSpace:{0}MB", UnityEngine.Caching.maximumAvailableDiskSpace/(1024*1024));
                        } else {
                            Log.Info("NotUpdate Caching.maximumAvailableDiskSpace:{0}MB", UnityEngine.Caching.maximumAvailableDiskSpace / (1024 * 1024));
                        }
                    }

                    // The caller's action runs on failure as well, receiving false.
                    if (action != null) {
                        action(_flg);
                    }
                });
    }

    //! コンテナを作る
    /*!
    \param path コンテナにするアクセスパス
    */
    public Container MakeContainer(string path) {
        // The path is not used; the returned container has no path until LoadStart is called on
        // it.
        return new AssetBundleContainer(this);
    }

    //! アセットバンドルのサイズ(byte)を返す
    public int ContainerSize(string path) {
        if (assetBundleTable.isReady) {
            AssetBundleTable.FileData fileData = assetBundleTable.GetFileDataFromAssetPath(path);
            if (fileData != null) {
                return (int)fileData.size;
            }
        }
        // Returns 0 when the table is not ready or the path is unknown.
        return  0;
    }

    //! 指定したアセットが依存しているアセットのasset pathの配列を返す
    /*!
    \param path アセットバンドルのアセットパス
    \return 依存しているアセットのasset pathの配列
    */
    public string[] GetDependencyAssetPaths(string path) {
        if (assetBundleTable.isReady) {
            AssetBundleTable.FileData fileData = assetBundleTable.GetFileDataFromAssetPath(path);
            if (fileData != null) {
                return fileData.dependencies.ToArray();
            }
        }
        // Null, not an empty array, means the table is not ready or the path is unknown.
        return null;
    }
}
}
