/*
 * Decides which character colors may appear in a game and queues them in charaList for the field
 * to add. SelectSortieCharactor fills sortieList from char_tbl according to player level and picks
 * CheerChara from it, and GetStartAddCharaList reads sortieList by index, so it must run after.
 * During play, AddAppearanceCount builds a counter up to a cap, Lottery spends it to queue a
 * sortie color that is on neither the field nor the queue, and EnemyLottery and SubEnemyLottery
 * queue colors 14 and 17 by chance. charaList is shared: GetNextAddCharaList and the lotteries
 * append to it, and only ClearAddCharaList and its callers empty it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharactorControl : MonoBehaviour
{
	public MainControl main_control;

	public int CheerChara = 0;//応援キャラ

	/// <summary>
	/// Sortie colors in unlock order; each higher level tier adds the next entry, up to six fixed
	/// entries, and levels 60 and above draw six at random instead.
	/// </summary>
	private static int[] char_tbl = new int[] { 6, 7, 8, 11, 9, 12, 10, 13 };

	/// <summary>
	/// Points gained through AddAppearanceCount and spent by Lottery and GetNextAddCharaList, which
	/// subtract a per-character cost read from DataBase.
	/// </summary>
	private int appearanceCount = 0;
	
	/// <summary>
	/// Colors waiting to be added. getExistReserveCount counts these as already present, so a
	/// queued color blocks another draw of the same color.
	/// </summary>
	private List<int> charaList = new List<int>();
	private List<int> sortieList = new List<int>();

	/// <summary>
	/// Multiplier on the score threshold in EnemyLottery; it rises only when an enemy is actually
	/// queued.
	/// </summary>
	private int checkCount = 0;

	//=============================================
	// インスタンス
	//=============================================
	protected static CharactorControl instance = null;

	//=============================================
	// 開始
	//=============================================
	void Awake()
	{
	}
	void Start()
	{
		Reset();
	}

	public void Reset()
	{
		appearanceCount = 0;
		// Starting at 1 makes the first enemy check happen at GameSetting.ENEMY_LOTTERY_SCORE.
		checkCount = 1;
		ClearAddCharaList();
	}

	//出撃キャラの抽選
	public void SelectSortieCharactor()
	{
		ClearAddCharaList();

		sortieList.Clear();

		// Level picks how many char_tbl entries enter the pool; for example, level 12 gives 6, 7,
		// 8, 11.
		int player_level = DataBase.Instance.GetPlayerLevel();
		
		if (player_level == 1){
			sortieList.Add(char_tbl[0]);
		}else if (2 <= player_level && player_level <= 4) {
			sortieList.Add(char_tbl[0]);
			sortieList.Add(char_tbl[1]);
		}else if (5 <= player_level && player_level <= 9) {
			sortieList.Add(char_tbl[0]);
			sortieList.Add(char_tbl[1]);
			sortieList.Add(char_tbl[2]);
		}else if (10 <= player_level && player_level <= 19) {
			sortieList.Add(char_tbl[0]);
			sortieList.Add(char_tbl[1]);
			sortieList.Add(char_tbl[2]);
			sortieList.Add(char_tbl[3]);
		}else if (20 <= player_level && player_level <= 39) {
			sortieList.Add(char_tbl[0]);
			sortieList.Add(char_tbl[1]);
			sortieList.Add(char_tbl[2]);
			sortieList.Add(char_tbl[3]);
			sortieList.Add(char_tbl[4]);
		}else if (40 <= player_level && player_level <= 59) {
			sortieList.Add(char_tbl[0]);
			sortieList.Add(char_tbl[1]);
			sortieList.Add(char_tbl[2]);
			sortieList.Add(char_tbl[3]);
			sortieList.Add(char_tbl[4]);
			sortieList.Add(char_tbl[5]);
		}else if (60 <= player_level && player_level <= 79) {
			// The six picks come by index from the first entries of Util.RandomShuffule(7), and
			// from RandomShuffule(8) at level 80 and up, so the shuffle size sets how many
			// char_tbl entries can be drawn.
			int[] ary = Util.RandomShuffule(7);
			sortieList.Add(char_tbl[ary[0]]);
			sortieList.Add(char_tbl[ary[1]]);
			sortieList.Add(char_tbl[ary[2]]);
			sortieList.Add(char_tbl[ary[3]]);
			sortieList.Add(char_tbl[ary[4]]);
			sortieList.Add(char_tbl[ary[5]]);
		}else if (80 <= player_level) {
			int[] ary = Util.RandomShuffule(8);
			sortieList.Add(char_tbl[ary[0]]);
			sortieList.Add(char_tbl[ary[1]]);
			sortieList.Add(char_tbl[ary[2]]);
			sortieList.Add(char_tbl[ary[3]]);
			sortieList.Add(char_tbl[ary[4]]);
			sortieList.Add(char_tbl[ary[5]]);
		}

		// CheerChara is one random member of sortieList, indexed through the first shuffled index.
		int[] cheer_ary = Util.RandomShuffule(sortieList.Count);

		CheerChara = sortieList[cheer_ary[0]];
	}

	/// <summary>
	/// Maps colors 5 through 13 to 0 through 8 (color minus 5); for example, CheerChara 11 gives 6.
	/// Any other value falls through to 0, the same as color 5.
	/// </summary>
	public int GetCheerCharaIndex() {
		int index = 0;

		if (CheerChara == 5) {
			index = 0;
		} else if (CheerChara == 6) {
			index = 1;
		} else if (CheerChara == 7) {
			index = 2;
		} else if (CheerChara == 8) {
			index = 3;
		} else if (CheerChara == 9) {
			index = 4;
		} else if (CheerChara == 10) {
			index = 5;
		} else if (CheerChara == 11) {
			index = 6;
		} else if (CheerChara == 12) {
			index = 7;
		} else if (CheerChara == 13) {
			index = 8;
		}

		return index;
	}
	
		
	public void ClearAddCharaList()
	{
		charaList.Clear();
	}

	//キャラ出現抽選（ゲーム開始時）：引数は初期配置カラーのみのためリストは初期化必須
	public List<int> GetStartAddCharaList()
	{
		//リストの初期化
		ClearAddCharaList();

		// Color 5 always goes in first, then one sortie color below level 10 and two from level 10
		// up, each picked by index from a shuffle the size of the level's sortieList.
		int player_level = DataBase.Instance.GetPlayerLevel();

		charaList.Add(5);

		if (player_level == 1){
			// Level 1 has a single sortie entry, so the result is always [5, sortieList[0]].
			charaList.Add(sortieList[0]);
		}else if (2 <= player_level && player_level <= 4) {
			int[] ary = Util.RandomShuffule(2);
			charaList.Add(sortieList[ary[0]]);
		}else if (5 <= player_level && player_level <= 9) {
			int[] ary = Util.RandomShuffule(3);
			charaList.Add(sortieList[ary[0]]);
		}else if (10 <= player_level && player_level <= 19) {
			int[] ary = Util.RandomShuffule(4);
			charaList.Add(sortieList[ary[0]]);
			charaList.Add(sortieList[ary[1]]);
		}else if (20 <= player_level && player_level <= 39) {
			int[] ary = Util.RandomShuffule(5);
			charaList.Add(sortieList[ary[0]]);
			charaList.Add(sortieList[ary[1]]);
		}else if (40 <= player_level && player_level <= 59) {
			int[] ary = Util.RandomShuffule(6);
			charaList.Add(sortieList[ary[0]]);
			charaList.Add(sortieList[ary[1]]);
		}else if (60 <= player_level && player_level <= 79) {
			int[] ary = Util.RandomShuffule(6);
			charaList.Add(sortieList[ary[0]]);
			charaList.Add(sortieList[ary[1]]);
		}else if (80 <= player_level) {
			int[] ary = Util.RandomShuffule(6);
			charaList.Add(sortieList[ary[0]]);
			charaList.Add(sortieList[ary[1]]);
		}

		return charaList;
	}
	
	//キャラ出現抽選（ゲーム開始後）：引数は除去カラーのみのためリストの初期化は不要
	public List<int> GetNextAddCharaList()
	{
		//リストの初期化はしない

		if(getExistFieldAndReserveCount(5) == 0) {
			// Color 5 is put back whenever none is on the field or queued, and its CHAR_101 cost
			// is taken from appearanceCount without checking that enough has built up.
			charaList.Add(5);
			appearanceCount -= DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_101");
		}
		// Runs on every call, so a color 17 may be queued beside the color 5 refill.
		SubEnemyLottery();

		return charaList;
	}

	//キャラ出現抽選開始パターン確認
	public int GetNeedAppearanceCount()
	{
		int player_level = DataBase.Instance._PlayerInfo.player_level;
		// The level's threshold, which appearanceCount must reach before Lottery draws.
		int ret = DataBase.Instance.GetCharaAddStartTable(player_level);
		return ret;
	}
	public int GetAppearanceCount()
	{
		return appearanceCount;
	}
	

	//キャラ出現抽選回数追加
	public void AddAppearanceCount()
	{
		appearanceCount++;

		// Caps the counter at 1.5 times the threshold. With a threshold of 7, the cap is 10.5, so
		// a count of 11 is cut back to (int)10.5 = 10.
		if ( appearanceCount >= GetNeedAppearanceCount() * 1.5f ) {
			appearanceCount = (int)(GetNeedAppearanceCount() * 1.5f);
		}
	}

	//合計キャラ数の確認
	public int getExistFieldAndReserveCount(int color_type)
	{
		// A color counts as present if it is on the field or still waiting in charaList.
		int fieldCnt = getExistFieldCount(color_type);
		int reserveCnt = getExistReserveCount(color_type);

		return fieldCnt + reserveCnt;
	}

	//存在所属数確認
	private int getExistFieldCount(int color_type)
	{
		// color_type is used directly as the index into main_control.existColorType.
		int ret = main_control.existColorType[color_type];

		return ret;
	}

	private int getExistReserveCount(int color_type)
	{
		int ret = 0;

		foreach (int key in charaList) {
			if(key == color_type) {
				ret ++;
			}
		}

		return ret;
	}

	//キャラ抽選を受けたカラーの情報
	private class relayWork
	{
		public int color_type = 0;
		public int appearanceCount = 0;
	}
	
	//キャラ抽選
	public void Lottery()
	{
		int need_appearanceCount = GetNeedAppearanceCount();
		int appearance_nowCount = appearanceCount;

		// Does nothing until appearanceCount reaches the level's threshold.
		if (appearance_nowCount < need_appearanceCount) {
			return;
		}

		List<relayWork> relay_list = new List<relayWork>();

		// Each sortie color becomes a candidate only if none is on the field or queued, and it
		// carries its own DataBase key (6 maps to CHAR_102, 11 to CHAR_121, and so on).
		foreach (int key in sortieList) {
			if(key == 5) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(5) == 0) {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_101");
					relayWork wk = new relayWork();
					wk.color_type = 5;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 6) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(6) == 0) {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_102");
					relayWork wk = new relayWork();
					wk.color_type = 6;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 7) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(7) == 0) {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_103");
					relayWork wk = new relayWork();
					wk.color_type = 7;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 8) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(8) == 0) {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_104");
					relayWork wk = new relayWork();
					wk.color_type = 8;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 9) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(9) == 0)  {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_105");
					relayWork wk = new relayWork();
					wk.color_type = 9;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 10) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(10) == 0)  {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_106");
					relayWork wk = new relayWork();
					wk.color_type = 10;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 11) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(11) == 0)  {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_121");
					relayWork wk = new relayWork();
					wk.color_type = 11;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 12) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(12) == 0)  {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_122");
					relayWork wk = new relayWork();
					wk.color_type = 12;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}

			if(key == 13) {
				//かぶりが存在しない場合のみ入っているかを確かめる
				if (getExistFieldAndReserveCount(13) == 0)  {
					int check_color_appearanceCount = DataBase.Instance.GetCharaIndividualAppearanceCount("CHAR_123");
					relayWork wk = new relayWork();
					wk.color_type = 13;
					wk.appearanceCount = check_color_appearanceCount;
					relay_list.Add(wk);
				}
			}
		}

		//カラーの抽選来ていされているものがない
		if (relay_list.Count == 0) {
			// When every sortie color is already present, nothing is queued and appearanceCount
			// keeps its value.
			return;
		}

		//ランダムでオブジェクトの中から選ぶ
		int rnd = UnityEngine.Random.Range(0, relay_list.Count);

		//選ばれたカラーを追加する（appearanceCountを出現必要回数分だけ減らす）
		charaList.Add(relay_list[rnd].color_type);
		// The drawn color's cost is subtracted; for example, a count of 12 with a cost of 8 leaves
		// 4. Random.Range with int arguments excludes the upper bound, so rnd is a valid index.
		appearanceCount -= relay_list[rnd].appearanceCount;
	}

	//化物（トッキー）の抽選
	public void EnemyLottery(int current_score)
	{
		// The threshold grows with checkCount. A failed roll leaves checkCount unchanged, so every
		// later call at or above the same score rolls again. For example, with a setting of 1000
		// and checkCount 2, any score of 2000 or more rolls.
		if (current_score >= GameSetting.ENEMY_LOTTERY_SCORE * checkCount) {
			int player_level = DataBase.Instance._PlayerInfo.player_level;
			float probability = DataBase.Instance.GetEnemyAppearanceProbability(player_level);
			if (ProbabilityCalclator.DetectFromPercent(probability)) {
				// At most one color 14 at a time, counting both the field and the queue.
				if(getExistFieldAndReserveCount(14) == 0){
					//化物の抽選
					charaList.Add(14);
					checkCount ++;
				}
			}
		}
	}

	/// <summary>
	/// Only runs while a color 14 is on the field, not just queued. Each successful roll appends
	/// another 17, so several can pile up.
	/// </summary>
	public void SubEnemyLottery()
	{
		//化物の抽選
		if (getExistFieldCount (14) > 0) {
			if (ProbabilityCalclator.DetectFromPercent (GameSetting.SUB_ENEMY_LOTTERY_PROB)) {
				//これをaddしたライフ減らす
				charaList.Add (17);
			}
		}
	}

	/// <summary>
	/// インスタンス取得
	/// </summary>
	public static CharactorControl get()
	{
		// 実体がない場合はシーン中から（スクリプトアタッチオブジェクトを）探す
		if(instance == null) {
			// Looks up the object named "mainObject" and caches its component. If the object is
			// missing, it returns null and logs, and the next call searches again.
			GameObject obj = GameObject.Find("mainObject");

			if(obj != null)
				instance = obj.GetComponent<CharactorControl>();
			else
				Debug.LogError("Can't find game object \"CharactorControll\".");
		}
		return instance;
	}
}
