/*
 * Loads one asset bundle, named by an asset path, and serves assets, text and scenes from it.
 * LoadStart records the path and end callback and waits for the shared asset bundle table. Once
 * the table is ready, the path is checked, its size is taken from the factory, and the bundle is
 * fetched through the cache or directly. On success the bundle's asset names are indexed and the
 * end callback fires once with the result. LoadObject, GetString and GetBytes then resolve a short
 * name to those full names; Destruct unloads the bundle using the factory's unload flag.
 */
using System;
using System.Collections.Generic;
using Prirerex.Asset;
using UnityEngine.SceneManagement;

namespace Prirerex.Asset
{
public class AssetBundleContainer : Container
{
    //! 初期化
    /*!
        \param factory コンテナ作成元
    */
    public AssetBundleContainer(AssetBundleContainerFactory factory) {
        containerFactory = factory;
        // The table comes from the factory, so every container it makes waits on and reads the
        // same table.
        assetBundleTable = factory.assetBundleTable;
        assetBundleLoader = new AssetBundleLoader();
        fileFullNames = new Dictionary<string, List<string>>();

        assetBundle = null;
        assetPath = string.Empty;
        containerSize = 0;
    }

    //! 破棄
    public override void Destruct() {
        assetPath = string.Empty;
        fileFullNames.Clear();
        if (assetBundle != null) {
            assetBundle.Unload(containerFactory.unloadAllLoadedObjects);
            assetBundle = null;
        }
    }

    //! アセットバンドル名からコンテナをロードする
    /*!
        \param assetpath アセットバンドルのアセットバス
        \param endaction ロード終了時に呼ばれるアクション
    */
    public override void LoadStart(string assetpath, Action<bool, string> endaction) {
        // A container holds one bundle at a time: it must be destructed before loading again, and
        // no load may be in progress.
        Log.Assert(assetBundle == null);
        Log.Assert(!assetBundleLoader.nowLoading, "ロード中");
        assetPath = assetpath;
        endAction = endaction;
        assetBundleTable.WaitReady(OnAssetBundleTableReady);
    }

    //! ロード中だったらキャンセルする
    public override void LoadCancel() {
        assetPath = string.Empty;
        fileFullNames.Clear();
        endAction = null;
        assetBundleLoader.LoadCancel();
        // Removing the ready action stops OnAssetBundleTableReady from starting a download after
        // the cancel.
        assetBundleTable.RemoveReadyAction(OnAssetBundleTableReady);
        containerSize = 0;
    }

    //! ロードした数を返す
    public override int GetLoadedSize() {
        if (assetBundleLoader.nowLoading) {
            // Example: progress 0.5 with a containerSize of 1000 bytes gives 500; the clamp keeps
            // the result between 0 and containerSize.
            int temp = (int)(assetBundleLoader.progress*containerSize);
            return Util.Clamp(temp, 0, containerSize);
        }
        // After a failed load assetPath is emptied, so this returns 0 even though containerSize
        // keeps its value; after success it returns the full size.
        if (string.IsNullOrEmpty(assetPath)) {
            return 0;
        }
        return containerSize;
    }

    //! OnReady
    private void OnAssetBundleTableReady() {
        if (!assetBundleTable.ExistsAssetPath(assetPath)) {
            //存在しない
            InvokeEndCallback(false, string.Format("\"{0}\"はロードできません。存在しないアセットバンドルを指定している", assetPath));
            return;
        }

        // The size is taken before loading so GetLoadedSize can scale the loader's progress.
        containerSize = containerFactory.ContainerSize(assetPath);

        //指定したアセットバンドルURLをロード
        string url = assetBundleTable.GetAssetBundleURL(assetPath);
        if (containerFactory.useCaching) {
            //キャッシュを指定したらcrcを確認しキャッシュがない場合DLしつつキャッシュする。キャッシュがあったらそれを使う
            var fileData = assetBundleTable.GetFileDataFromAssetPath(assetPath);
            assetBundleLoader.LoadFromCacheOrDownload(url, fileData.GetVersionHash128(), fileData.crc, OnAssetBundleLoadEnd);
        }
        else {
            assetBundleLoader.LoadFromDownload(url, OnAssetBundleLoadEnd);
        }
    }

    //! OnLoadEnd
    private void OnAssetBundleLoadEnd(UnityEngine.AssetBundle assetbundle) {
        if (assetbundle != null) {
            assetBundle = assetbundle;

            //このアセットバンドルが持っているアセットのフルパスを取得しておく
            CollectAssetFullNames();

            InvokeEndCallback(true, null);
        } else {
            //ロード失敗
            assetPath = string.Empty;
            InvokeEndCallback(false, assetBundleLoader.errorMessage);
        }
    }

    //! エンドコールバック
    private void InvokeEndCallback(bool success, string message) {
        if (endAction != null) {
            // The callback is cleared before it is invoked, so it runs at most once per load even
            // if this method is reached again.
            Action<bool, string> end = endAction;
            endAction = null;
            end(success, message);
        }
    }

    //! 同期ロード
    /*!
    \param name アセット名
    \param type タイプ
    \return Object
    */
    public override UnityEngine.Object LoadObject(string name, Type type) {
        if (assetBundle == null || string.IsNullOrEmpty(name)) {
            return null;
        }

        //manifest.csvに'assets/resources'のフォルダパスは含まれていないのでフルパスで検索をし存在しないとダメ
        //なので、フルパス名で検索をするが、古いコードとの互換性を保つために存在しなかったらnameの方でロードに行く

        List<string> fullNames = GetAssetFullNames(name);
        // Several assets can share one key; each is tried in order, and the first that loads as
        // the requested type is returned.
        foreach (string fullname in fullNames) {
            UnityEngine.Object ret = assetBundle.LoadAsset(fullname, type);
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }

    //! テキストアセットを文字列で返す
    public override string GetString(string name) {
        UnityEngine.TextAsset textAsset = LoadObject(name, typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset;
        if (textAsset == null) {
            return null;
        }
        return textAsset.ToString();
    }

    //! テキストアセットをバイト配列で返す
    public override byte[] GetBytes(string name) {
        UnityEngine.TextAsset textAsset = LoadObject(name, typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset;
        if (textAsset == null) {
            return null;
        }
        return textAsset.bytes;
    }

    //! シーンを非同期にロードする
    /*!
        \param name ロードするシーン名
        \param additive 加算ロードするか
    */
    public override UnityEngine.AsyncOperation LoadSceneAsync(string name, bool additive) {
        // The scene is loaded by its file name through SceneManager, not through this container's
        // bundle object.
        string sceneName = AssetPathUtil.GetFileName(name);

        UnityEngine.AsyncOperation op;
        if (additive) {
            op = SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        } else {
            op = SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        return op;
    }

    //!指定したアセット名のフルパスを返す
    /*!
        \param name アセット名
    */
    private List<string> GetAssetFullNames(string name) {
        // The key joins the table's base path, the bundle path without its root directory and the
        // requested name, and is then lowercased.
        string searchKey = AssetPathUtil.Combine(assetBundleTable.assetNameBasePath,
                AssetPathUtil.RemoveRootDirectory(assetPath),
                name).ToLower();
        List<string> fullName;

        if (!fileFullNames.TryGetValue(searchKey, out fullName)) {
            // With no match, the name as given is returned, so LoadObject still tries it directly.
            return new List<string>(new string[] { name });
        }
        return fullName;
    }

    //! このアセットバンドルが持っているアセット名を取得する
    private void CollectAssetFullNames() {
        fileFullNames.Clear();
        foreach (string assetFullName in assetBundle.GetAllAssetNames()) {
            string removeExtentionName = AssetPathUtil.RemoveExtention(assetFullName);
            // Names that become equal once AssetPathUtil.RemoveExtention is applied share one
            // list, in the order the bundle returns them.
            if (!fileFullNames.ContainsKey(removeExtentionName)) {
                fileFullNames[removeExtentionName] = new List<string>();
            }
            fileFullNames[removeExtentionName].Add(assetFullName);
        }
    }

    private UnityEngine.AssetBundle assetBundle; //!< ロードしたアセットバンドル
    private AssetBundleLoader assetBundleLoader; //!< アセットバンドルローダー

    private AssetBundleContainerFactory containerFactory;   //!< コンテナの作成・破棄をするクラス
    private AssetBundleTable assetBundleTable;
    private string assetPath;   //!< リクエストしたアセットパス
    private Action<bool, string> endAction; //!< ロード終了アクション
    private int containerSize;  //!< コンテナのサイズ
    /// <summary>
    /// Filled by CollectAssetFullNames after each successful load, and cleared on cancel and on
    /// destruct.
    /// </summary>
    private Dictionary<string, List<string>> fileFullNames; //!< アセット名からロードすると成功するアセット名に変換するリスト
}
}
