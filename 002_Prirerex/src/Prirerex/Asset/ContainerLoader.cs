/*
 * Runs a one-at-a-time load pipeline: callers enqueue paths with a priority and callback, and a
 * one-frame timer calls LoadNextContainer, which serves cached paths from containerSet or asks
 * ContainerFactory for a new container and starts it. On success the container is cached, every
 * queue entry for that path gets its callback, and the next load is scheduled a frame later. A
 * failure sets isError and holds the pipeline until Retry restarts the same container or
 * RemoveQueue cancels it. Containers leave the cache through Remove when their reference count
 * reaches zero, and ContainerLoaderLoadRemain reads the same queue and cache to report what
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Prirerex.Asset
{
		// ContainerLoaderが通知される
	public interface IContainerLoader {
		/// <summary>
		/// Called from Container.Release when a container's reference count reaches zero.
		/// </summary>
		void Remove(Container container);
	}

	/// <summary>
	/// ロードしたContainerの管理と、ロードキューのロード実行を行う。
	/// ロードキュー（ロードが未着手の物）、ロード済み（registarに登録されてるもの）
	/// ロードが始まったら、ロードキューからロード済みに遷移します
	/// ロードを途中でキャンセルしたら、ロード済み(registerに登録してるもの）ならいったんリリース後、読み込みキューに戻します
	/// ロードしてるのに、ロードキューからの削除した場合、ロードをキャンセルします
	/// </summary>
	public class ContainerLoader : IContainerLoader {

		/// <summary>
		/// キューに積んだ物は、１アセットごとにコールバックを呼ばれる可能性があります。
		/// 同じアセットのキューを登録した場合も同様です。１つは、１アセットにつき１コールバックが呼ばれます。
		/// 外部に積んだキューを削除できるようにキュー番号を割り当ててあります。
		/// 
		/// １，２の両方のキューに、同じアセットロードを登録しています。
		/// ちょうどアセットをロードしてるときに、１を削除すると、1とマージしてある2は生かしておき
		/// 一番最初に割り当てられたロードと１が同じだった場合、ロードをキャンセルする。
		/// 
		/// 同じアセットの登録があった場合のみ、キューを削除可能。ないものを消そうとするとAssertError
		/// 
		///							删除不可能区域
		///-------------------------------------------------------->　
		/// １)			　		 １２３４　　　１２　　　　　　　　　　　　　		コールバックは１アセットごとに１回
		/// ２)					　１２３４３２１１２３４　　　　　　　　　　　　　
		/// 削)					　	削　　削　　削					１,2,3,4の順に削除正常
		/// 削)								削削削　　					3,2,1の順に削除正常
		/// 削)								削削削					1,2,3の順に削除でアセットロードのキャンセル
		/// 
		/// コールバックがあって削除が終わるまでは、ContainerLoaderから開放されない。
		/// コールバックは最低フレーム経過後に、順番に呼ばれる。
		/// 
		/// </summary>

		public ContainerLoader(ContainerFactory factory) {
			containerFactory = factory;
			loadQueue = new List<QueueEntry>();
			nextQueueSerial = 0;
			containerSet = new Dictionary<string, Container>();
			waitTimerFrame = new WaitTimerFrame();
			// Gets the same list and dictionary instances, so each change here is followed by
			// SetNeedUpdate to keep its cached totals current.
			loadRemain = new ContainerLoaderLoadRemain(loadQueue, containerSet, factory);
			currentContainer = null;
			currentAssetPath = string.Empty;
		}

		/// <summary>
		/// ロードが開始時にcallされる
		/// </summary>
		public event Action<string> onLoadStart;
		
		/// <summary>
		/// ロードが終了時（成功でも失敗でも）に呼ばれる
		/// </summary>
		public event Action<LoadEndState, string> onLoadEnd;

		/// <summary>
		/// ロード済み管理から外された際に呼ばれる
		/// </summary>
		public event Action<string> onRemoved;

		/// <summary>
		/// ロード失敗した時に呼ばれる
		/// </summary>
		public event Action<string,string> onLoadError;

		/// <summary>
		/// リトライのトリガが引かれたときに呼ばれる
		/// </summary>
		public event Action<string> onRetry;

		/// <summary>
		/// 現在ロード中のアセットのURLパス表現を返します。
		/// </summary>
		public string currentAssetPath {get;private set;}

		/// <summary>
		/// そのアセットをロードしたかどうかを返します
		/// </summary>
		public bool IsLoaded(string assetpath)
		{
			// True for completed loads alone; the container now loading is not in containerSet
			// until it succeeds.
			return containerSet.ContainsKey(assetpath);
		}

		/// <summary>
		/// ロード中にエラーが起きて、ロードが止った場合にtrueを返します。
		/// </summary>
		public bool isError {get;private set;}


		/// <summary>
		/// キューに積まれた、全アセット数を返します。
		/// （異なるシリアル値でも、同じアセットをロードする場合はカウントされます。）
		/// キュー内の数であって、内部で持っている数とは異なります。
		/// </summary>
		public int loadQueueSize {
			get {
				// Counts duplicates: two entries for the same path count as 2 here, while
				// loadRemainCount counts them as 1.
				return loadQueue.Count;
			}
		}

		/// <summary>
		/// 未ロードのアセットのうち重複を除く数を返します。エラーが起きてる場合は、0
		/// </summary>
		public int loadRemainCount {get{
				return loadRemain.GetLoadRemainCount();
		}}
		
		/// <summary>
		/// 未ロードのアセットサイズを返します。エラーが起きてる場合は、0
		/// </summary>
		public int loadRemainSize {get {
				// Passing currentContainer and isError lets the in-progress container's loaded
				// bytes be subtracted while it is loading without error.
				return loadRemain.GetLoadRemainSize(currentContainer, isError);
		}}

		/// <summary>
		/// 現在のロード中のアセットをロード中に入った状態に戻します。
		/// エラー処理をしてから、ロードを再開したい時に使います。
		/// </summary>
		public void Retry() {
			// Acts after a failure alone; the error branch of OnCurrentContainerLoadEnd keeps
			// currentContainer and currentAssetPath so they can be reused here.
			if ( isError == false ) {
				Prirerex.Log.Warning("リトライ対象のContainerは無い");
				return;
			}
			Prirerex.Log.Assert(!string.IsNullOrEmpty(currentAssetPath), "currentAssetPathが設定されていない");
			Prirerex.Log.Assert(currentContainer != null, "currentContainerがnull");

			Prirerex.Log.Info("currentAssetPath:{0}", currentAssetPath);
			isError = false;

			if (onRetry != null) 
				onRetry(currentAssetPath);
			
			// Restarts the same container instance with the same path and completion handler.
			currentContainer.LoadStart(currentAssetPath, OnCurrentContainerLoadEnd);
		}

		/// <summary>
		/// ロードキャッシュのキーになってるアセット名を配列で返します。
		/// </summary>
		public string[] GetLoadedAssetPaths() {
			return containerSet.Keys.ToArray();
		}
		

		// ロードキューにアセットを積む。
		public int AddQueue(string assetpath, int priority, Action<int,string,Container> action) {
			Prirerex.Log.Assert(AssetPathUtil.IsAbsoluteDirectory(assetpath), "有効なパスではありません。path:{0}", assetpath);

			QueueEntry ent = new QueueEntry();
			ent.assetPath = assetpath;
			ent.loadEndAction = action;
			// Serials count up from 0 and are not reused by this loader, so RemoveQueue can pick
			// one entry out of several for the same path.
			ent.queueSerial = nextQueueSerial++;
			ent.priority = priority;
			loadQueue.Add(ent);
			loadRemain.SetNeedUpdate();

			// １フレーム待ってからロードを開始する
			waitTimerFrame.Clear();
			waitTimerFrame.Start(1, (int _n) => {
				LoadNextContainer();
			});
			
			return ent.queueSerial;
		}
		
		// ロードキューから要素を削除する
		public void RemoveQueue(int serial) {
			QueueEntry removeEntry = loadQueue.Find( delegate(QueueEntry _ent) {
				return _ent.queueSerial == serial;
			});
			Prirerex.Log.Assert(removeEntry != null, "シリアル値に対応するキューが無い serial:{0}", serial);
			
			loadQueue.Remove(removeEntry);
			loadRemain.SetNeedUpdate();

			// まだキューに消したアセットが残ってるなら、以下の処置は行わない
			// ロード中のアセットを削除した場合
			if ( currentContainer != null && currentAssetPath == removeEntry.assetPath ) {
				// 現在のcurrentAssetPathがキューに残ってないかのチェック
				bool exist = loadQueue.Exists(delegate(QueueEntry _ent) {return _ent.assetPath == currentAssetPath;});
				if ( exist == false ) {
					Prirerex.Log.Info("LoadCancel {0}", currentAssetPath);
					// After a failure the container has already stopped, so LoadCancel is skipped,
					// and isError is reset so the pipeline can move on.
					if ( isError == false ) {
						currentContainer.LoadCancel();
					}
					isError = false;

					string assetpath = currentAssetPath;

					// キャンセルされたので、currentAssetPathを白紙に戻す
					currentAssetPath = string.Empty;
					// The cancelled container is dropped; it was never added to containerSet.
					currentContainer = null;
					if ( onLoadEnd != null ) {
						onLoadEnd( LoadEndState.Cancel, assetpath);
					}
					
					// 次のアセットのロードを開始する
					// staruto()内から再度呼ばれないように、遅延させて次の読み込みを開始する。
					waitTimerFrame.Clear();
					// Deferred a frame so the next load does not start inside this call's stack.
					waitTimerFrame.Start(1, (int _n) => {
						LoadNextContainer();
					});
				}
			}

		}
		

		// 管理外を含むコンテナを削除する 参照カウンタを０にしたら、呼ばれる関数。
		public void Remove(Container container) {
			Prirerex.Log.Assert(container.containerLoader == this);
			try {
				// first throws
				KeyValuePair<string, Container> target = containerSet.First( delegate(KeyValuePair<string,Container> _p){ return _p.Value == container;});
				container.containerLoader = null;
				containerSet.Remove(target.Key);
				loadRemain.SetNeedUpdate();
				if ( onRemoved != null ) {
					onRemoved(target.Key);
				}
			} catch(Exception e) {
				Prirerex.Log.Error("管理されていないcontainerを削除しようとしている {0}", e.ToString());
			}
		}

		
		// ロード済みテーブルを全て削除(テスト用)
		public void DestroyAllAssetContainer() {
			foreach ( var pair in containerSet)
			{
				// Destruct is called directly, bypassing reference counts, and the queue and
				// current load are left as they are.
				pair.Value.Destruct();
				if ( onRemoved != null ) {
					onRemoved(pair.Key);
				}
			}
			containerSet.Clear();
			loadRemain.SetNeedUpdate();

			waitTimerFrame.Clear();
		}

		
		//---------------------------------------------
		// local functions
		//---------------------------------------------
		
		
		// ロードキューから１つ、Containerのロードを開始する
		private void LoadNextContainer() {
			// One load at a time, and after a failure nothing starts until Retry or RemoveQueue
			// clears the error.
			if ( currentContainer != null ) return;
			if( isError == true) return;
			
			// おわったのでアクティブなローダーがいない
			currentAssetPath = string.Empty;
			currentContainer = null;

			// ロードキャッシュのあるアセットにはコールバックを返して、ロード劣後にあるアセットが現れるまでキューを消化する
			while(loadQueue.Count > 0) {

				string assetpath = DetectLoadAssetPathFromQueue();

				// ロードキャッシュにあるのでそれを使う
				if ( containerSet.ContainsKey( assetpath ) ) {
					// InvokeEndCallback removes every entry for that path, so each pass shrinks
					// the queue.
					InvokeEndCallback(assetpath, containerSet[assetpath]);
					continue;
				}

				currentAssetPath = assetpath;
				break;
			}
			// １つもkeyが得られなかったら終了
			if ( currentAssetPath == string.Empty ) {
				return;
			}

			// invoke callback
			if ( onLoadStart != null ) {
				onLoadStart(currentAssetPath);
			}
			
			currentContainer = containerFactory.MakeContainer(currentAssetPath);
			// The loader is attached before LoadStart so AddRef and Release assertions hold once
			// callbacks run.
			currentContainer.containerLoader = this;
			currentContainer.LoadStart(currentAssetPath, OnCurrentContainerLoadEnd);
		}

		/// <summary>
		/// current Container load end
		/// </summary>
		private void OnCurrentContainerLoadEnd(bool success, string message) {
			// Captured first because the fields are reset below and callbacks may start queueing
			// again.
			string assetPath = currentAssetPath;
			var containerTemp = currentContainer;

			// エラー処理
			if ( success == false) {
				Prirerex.Log.Warning("LoadFailure currentAssetPath:{0} message:{1}", assetPath, message);
				// currentContainer and currentAssetPath stay set, which blocks LoadNextContainer
				// and gives Retry something to restart.
				isError = true;
				if ( onLoadError != null )
					onLoadError(assetPath, message);
				return;
			}

			// アセットファイルを無事読み終わった
			currentAssetPath = string.Empty;
			currentContainer = null;

			// containerの登録を行う
			containerSet[assetPath] = containerTemp;
			loadRemain.SetNeedUpdate();

			// すべてのキャッシュ対象にコールバック通知
			InvokeEndCallback(assetPath, containerTemp);

			if ( onLoadEnd != null ) {
				onLoadEnd(LoadEndState.Success, assetPath);
			}
			
			// 次のアセットのロードを開始する
			// このコールバックの外側から、Container.completedで呼ばれる。
			// 外側では読み込みが終了してることを期待していて、ロードが開始しているとassertされる。
			// よって、延期して、次のアセットのロードを開始する。
			waitTimerFrame.Clear();
			waitTimerFrame.Start(1, (int _n) => {
				LoadNextContainer();
			});
		}

		// 同じアセットを要求されているキューを抽出して、エンドコールバックを呼ぶ
		private void InvokeEndCallback(string assetpath, Container container) {
			// コールバック終了までは削除しない
			container.AddRef();
			while(true) {
				// Searched afresh each pass because callbacks may add or remove entries.
				QueueEntry queue = loadQueue.Find(delegate(QueueEntry _ent){ return _ent.assetPath == assetpath;});
				if ( queue == null ) break;
				loadQueue.Remove(queue);
				loadRemain.SetNeedUpdate();
				if ( queue.loadEndAction != null ) {
					queue.loadEndAction(queue.queueSerial, assetpath, container);
				}
			}
			container.Release();
		}


		// ロードキューから、次のローダを割り出す
		private string DetectLoadAssetPathFromQueue() {
			
			Prirerex.Log.Assert(loadQueue.Count > 0, "キューに要素が無い");

			// すでにロードキャッシュにあるアセット全てから、ロードキューにあるアセットを１つ探す。
			QueueEntry ent = loadQueue.Find(delegate(QueueEntry e){return containerSet.ContainsKey(e.assetPath);});
			if ( ent != null ) {
				return ent.assetPath;
			}
			
			// いちばん優先度が高いものを返す
			QueueEntry max_priority = null;
			// Strict > keeps the earliest entry on ties: priorities [1, 5, 5] pick the first 5.
			loadQueue.ForEach( delegate(QueueEntry _q) {
				if ( max_priority == null || _q.priority > max_priority.priority) {
					max_priority = _q;
				}
			});
			return max_priority.assetPath;
		}


		public class QueueEntry {
			public Action<int,string,Container> loadEndAction;
			public string assetPath;
			public int queueSerial;
			public int priority;
		}


		// サイズ　カウント計算を行うクラス
		ContainerFactory containerFactory;
		
		// タイマ
		WaitTimerFrame waitTimerFrame;
		
		// マッピング情報と、ロードされているか
		Dictionary<string, Container> containerSet;
		
		// 登録順を管理する
		List<QueueEntry> loadQueue;
		
		// 現在ロード中のアセットのContainer 
		Container currentContainer;

		// 次のキュー番号
		int nextQueueSerial;

		// 未ロードアセットの容量と個数
		ContainerLoaderLoadRemain loadRemain;
	}
	
}
