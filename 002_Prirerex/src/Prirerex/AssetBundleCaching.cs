/*
 * Brings every asset bundle in the table into Unity's cache ahead of use, in two phases.
 * CollectDownloadList spreads a scan of the table over frames. It skips bundles ContainerLoader
 * already holds and splits the rest into those still to download and those already cached.
 * StartDownload then fetches the first list one bundle at a time, retrying each failure and
 * unloading each bundle once it is cached. At set points it confirms that everything counted as
 * cached is still in the cache. Each phase reports through its own end callback, and progress is
 * measured in bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prirerex.Asset;


namespace Prirerex {

public class AssetBundleCaching {

    /// <summary>
    /// Pairs a table row with the URL used both to download it and to look it up in the cache.
    /// </summary>
    private class Entry {
        public AssetBundleTable.FileData fileData;
        public string url;
    }

    private readonly AssetBundleTable assetBundleTable;

    private readonly ContainerLoader containerLoader;

    private readonly List<Entry> downloadList;

    private readonly List<Entry> alreadyDownloadedList;

    private readonly FrameCoroutine collectFrameCoroutine;

    private Action<DownloadStatus> downloadEndAction;

    private bool collectDownloadListFlg;

    private bool downloadFlg;

    private int downloadIndex;

    private int retryCount;

    private AssetBundleLoader assetBundleLoader;

    private bool enableCaching;

    public enum DownloadStatus {
        Success,        // ダウンロード成功
        LoadFailure,    // ロード失敗
        CachingFailure, // キャッシュ失敗
    }

    //! アセットバンドルキャッシュを管理するクラスの初期化
    /*!
        \param table アセットバンドルテーブル
        \param loader コンテナローダー
    */
    public AssetBundleCaching(AssetBundleTable table, ContainerLoader loader,bool enablecaching) {
        enableCaching = enablecaching;
        collectFrameCoroutine = new FrameCoroutine();
        downloadList = new List<Entry>();
        alreadyDownloadedList = new List<Entry>();
        containerLoader = loader;
        assetBundleTable = table;
        assetBundleLoader = new AssetBundleLoader();
        assetBundleLoader.cachingCheckOnLoadFromCacheOrDownload = true;
        errorMessage = null;
        // With the value 2, each bundle gets up to three attempts before LoadFailure.
        downloadRetryMax = 2;
        retryCount = 0;
    }

    //! 初期化する
    public void Clear() {
        errorMessage = null;
        collectFrameCoroutine.Clear();
        // Cancels any download in progress and empties both lists, so a later collection starts
        // from scratch.
        assetBundleLoader.LoadCancel();
        downloadIndex = 0;
        collectDownloadListFlg = false;
        downloadFlg = false;
        downloadList.Clear();
        alreadyDownloadedList.Clear();
        downloadEndAction = null;
        errorMessage = null;
        retryCount = 0;
    }

    //! エラーメッセージ
    public string errorMessage { get; private set; }

    //! 最大リトライ回数(りトライ回数 = 失敗回数 - 1)
    //! ロードに失敗した時に再ロードを開始する
    public int downloadRetryMax { get; private set; }

    //! ダウンロードするリストの作成（非同期）
    /*!
        \param end 終了時に呼ばれるアクション
    */
    public void CollectDownloadList(Action end) {
        // Clear also drops any download in progress together with its end callback.
        Clear();
        if (!enableCaching) {
            //ダウンロード不要
            if (end != null) {
                // With caching disabled the callback runs at once and both lists stay empty, so
                // nothing is downloaded.
                end();
            }
        } else {
            collectDownloadListFlg = true;
            collectFrameCoroutine.Start(CollectNeedCachingAssetBundle(end));
        }
    }

    //! ダウンロード開始（非同期）
    /*!
        \param end 終了時に呼ばれるアクション
    */
    public void StartDownload(Action<DownloadStatus> end) {
        // CollectDownloadList must have finished first, and only one download may run at a time.
        Log.Assert(!collectDownloadListFlg, "CollectDownloadList実行中");
        Log.Assert(!downloadFlg, "ダウンロード実行中");
        downloadFlg = true;
        downloadIndex = 0;
        retryCount = 0;
        downloadEndAction = end;
        errorMessage = null;
        NextDownload();
    }

    //! ダウンロードリストの数を返す
    public int downloadListCount {
        get { return downloadList.Count; }
    }

    //! ダウンロードリストの合計サイズ
    public long downloadListTotalSize {
        get {
            long size = 0;
            foreach (Entry ent in downloadList) {
                size += ent.fileData.size;
            }
            return size;
        }
    }

    //! 進捗状態をfloatで返す
    /*!
        進捗状態         戻り値
        完了した         1.0fを返す
        進行中           0～1
    */
    public float progress {
        get {
            long loadedSize = 0;

            // Example: sizes 100 and 300, downloadIndex 1 and the loader at 0.5 give 100 + 150 =
            // 250 of 400, so 0.625.
            for (int i = 0; i < downloadIndex && i < downloadList.Count; i++) {
                loadedSize += downloadList[i].fileData.size;
            }

            if (assetBundleLoader.nowLoading && downloadIndex < downloadList.Count) {
                loadedSize += (long)(assetBundleLoader.progress*downloadList[downloadIndex].fileData.size);
            }

            float prog = 0;
            // With an empty list the total is 0 and the value stays 0.
            if (downloadListTotalSize > 0) {
                prog = (float)loadedSize/downloadListTotalSize;
                prog = Math.Min(1, prog);
            }
            return prog;
        }
    }

    //! ダウンロードリストをキャッシング状態から作成するコルーチン
    /*!
        \param end 終了時に呼ばれるアクション
    */
    private IEnumerator CollectNeedCachingAssetBundle(Action end) {
        // 初期化
        downloadList.Clear();
        alreadyDownloadedList.Clear();

        // キャッシュできる環境になるまで待つ
        while (!UnityEngine.Caching.ready) {
            // Each wait yields one frame; the scan starts only when Unity's cache and the table
            // are both ready.
            yield return 0;
        }

        // テーブルがロードできるまで待つ
        while (!assetBundleTable.isReady) {
            yield return 0;
        }

        for (int i = 0; i < assetBundleTable.tableSize; ++i) {
            Entry ent = new Entry {
            fileData = assetBundleTable.GetFileDataAt(i),
            url = assetBundleTable.GetAssetBundleURL(assetBundleTable.GetFileDataAt(i).assetPath),
            };

            // Bundles already held by the container loader go into neither list.
            if (containerLoader.IsLoaded(ent.fileData.assetPath)) {
                //Loadしているので除外
                Log.Info("Already Loaded assetPath:{0}", ent.fileData.assetPath);
            } else {
                // MarkAsUsed returns whether a bundle with this URL and version hash is in the
                // cache, so it serves as the cached test.
                if (!UnityEngine.Caching.MarkAsUsed(ent.url, ent.fileData.GetVersionHash128())) {
                    //CachingされていないのでダウンロードリストへAdd
                    downloadList.Add(ent);
                } else {
                    //CachingされているのでAdd
                    alreadyDownloadedList.Add(ent);
                }

                //10回に1回は１フレーム使う
                if (i%10 == 0) {
                    // Indices 0, 10, 20 and so on yield a frame, but only for entries not skipped
                    // above.
                    yield return 0;
                }
            }
        }

        //動的処理すべて終了
        collectDownloadListFlg = false;

        //コールバック
        if (end != null) {
            end();
        }
    }

    //! 次のアセットバンドルをダウンロードする
    private void NextDownload() {

        //「端末の空き容量」もしくは「ローカルに保存された数」の上限に達した時にMarkAsUsed状態をすべてfalseにする
        if (downloadIndex >= downloadList.Count
            || ((downloadIndex+1) % 20) == 0
            || retryCount > 0) {
            //すでにキャッシュされているアセットバンドルが存在しているかをチェック
            if (!CheckAlreadyCachingAssetBundles()) {
                // The check runs once all downloads are done, before downloading index 19, 39 and
                // so on, and before every retry; a missing earlier bundle ends the download with
                // CachingFailure.
                InvokeEndDownloadEnd(DownloadStatus.CachingFailure);
                return;
            }
        }

        if (downloadIndex >= downloadList.Count) {
            //全て終了
            InvokeEndDownloadEnd(DownloadStatus.Success);
        } else {
            Entry ent = downloadList[downloadIndex];
            assetBundleLoader.LoadFromCacheOrDownload(ent.url, ent.fileData.GetVersionHash128(), ent.fileData.crc,
                (UnityEngine.AssetBundle _assetbundle) => {
                    bool y = true;
                    if (_assetbundle == null)
                    {//失敗
                        // A failure retries the same index; retryCount is reset only after a
                        // success, so the limit counts consecutive failures of one bundle.
                        if (retryCount < downloadRetryMax)
                        {
                            ++retryCount;
                            Log.Info("retryCount:{0} url:{1}" ,retryCount, ent.url);
                            NextDownload();
                        }
                        else
                        {
                            // The loader's error message is kept for the caller to read after
                            // LoadFailure.
                            errorMessage = assetBundleLoader.errorMessage;
                            InvokeEndDownloadEnd(DownloadStatus.LoadFailure);
                        }
                    } else {
                        //キャッシュされていなかったら、おかしいのでエラー
                        Log.Assert(UnityEngine.Caching.MarkAsUsed(ent.url, ent.fileData.GetVersionHash128()) == y,
                            "url:{0} がキャッシュされていない", ent.url);

                        // The bundle joins the cached list, so later checks confirm it stays in
                        // the cache.
                        alreadyDownloadedList.Add(ent);
                        ++downloadIndex;
                        retryCount = 0;
                        // Only the cached copy is needed, so the loaded bundle and all its objects
                        // are unloaded at once.
                        _assetbundle.Unload(true);
                        NextDownload();
                    }
                });
        }
    }

    //! ダウンロード終了を返す
    private void InvokeEndDownloadEnd(DownloadStatus status) {
        downloadFlg = false;
        // The flag and callback are cleared before the call, so the callback can start a new
        // download.
        Action<DownloadStatus> end = downloadEndAction;
        downloadEndAction = null;
        if (end != null) {
            end(status);
        }
    }

    //! AssetBundleキャッシュが完了したか確認する
    private bool CheckAlreadyCachingAssetBundles() {
        foreach (Entry ent in alreadyDownloadedList) {
            // The first bundle no longer cached stops the check, and its path and size become
            // errorMessage.
            if (!UnityEngine.Caching.MarkAsUsed(ent.url, ent.fileData.GetVersionHash128())) {
                Log.Warning("キャッシュされていない assetPath:{0} size:{1}", ent.fileData.assetPath, ent.fileData.size);
                errorMessage = string.Format("キャッシュされていない assetPath:{0} size:{1}", ent.fileData.assetPath, ent.fileData.size);
                return false;
            }
        }
        return true;
    }
}
}
