/*
 * Counts the distinct queued assets that are not yet cached and totals their estimated sizes,
 * reading the loader's own queue list and cache dictionary. The loader marks it dirty with
 * SetNeedUpdate after each change, and the next Get call recomputes from scratch.
 */
using System.Collections.Generic;

namespace Prirerex.Asset
{
	// 未ロードアセットの容量と個数の計算を遅延実行するクラス
	public class ContainerLoaderLoadRemain
	{
		public ContainerLoaderLoadRemain(List<ContainerLoader.QueueEntry> loadqueue, Dictionary<string, Container> containerset, ContainerFactory factory)
		{
			loadQueue = loadqueue;
			containerSet = containerset;
			containerFactory = factory;
			notLoadedContainerSize = new Dictionary<string,int>();
		}

		// まだロード開始していないアセットの数（キューの重複は除外してある）
		public int GetLoadRemainCount() {
			UpdateNotLoadedContainerSize();
			return notLoadedContainerSize.Count;
		}

		// まだロード開始していないアセットの合計容量
		public int GetLoadRemainSize(Container current, bool errorflg) {
			UpdateNotLoadedContainerSize();
			if ( current != null && errorflg == false ) {
				// The current container is not in containerSet, so its size is in the total; with
				// a total of 300 and current reporting 100, this returns 200.
				return notLoadedContainerSizeTotal - current.GetLoadedSize();
			} else {
				return notLoadedContainerSizeTotal;
			}
		}

		// 変更があったことを伝える
		public void SetNeedUpdate() {
			needUpdateFlg = true;
		}

		// (今)ロードすべきContainerの容量保持テーブルと、サイズ計算を更新フラグが立ったときだけ行う
		private void UpdateNotLoadedContainerSize() {
			// Clean state returns the totals from the last recomputation.
			if ( needUpdateFlg == false ) {
				return;
			}
			needUpdateFlg = false;
			
			notLoadedContainerSize.Clear();
			notLoadedContainerSizeTotal = 0;
			foreach ( ContainerLoader.QueueEntry queue in loadQueue) {
				// Duplicate paths count once and cached paths not at all: queue [A, A, B] with B
				// cached gives count 1 and A's size.
				if ( !notLoadedContainerSize.ContainsKey( queue.assetPath ) &&
				    !containerSet.ContainsKey( queue.assetPath ) ) {
					int size = containerFactory.ContainerSize( queue.assetPath);
					notLoadedContainerSizeTotal += size;
					notLoadedContainerSize[ queue.assetPath ] = size;
				}
			}
		}

		// 変更があったことを伝える
		private bool needUpdateFlg;

		// サイズ　カウント計算を行うクラス
		private ContainerFactory containerFactory;

		// マッピング情報と、ロードされているか
		private Dictionary<string, Container> containerSet;

		// 登録順を管理する
		private List<ContainerLoader.QueueEntry> loadQueue;
		
		// 未ロードファイルの個数
		private Dictionary<string, int> notLoadedContainerSize;
		
		// 未ロードファイルの合計容量
		private int notLoadedContainerSizeTotal;
	}
}
