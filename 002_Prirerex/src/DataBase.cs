/*
 * Holds the game's saved player and character data and its read-only balance tables in one shared
 * instance. Construction runs Init, which parses every CSV table before loading the player record
 * and the character list from PlayerPrefs. That order is needed because loading characters applies
 * debug levels, which read the debug table and the experience table. Player and character state
 * are stored as JSON under separate keys. A missing key is filled with defaults and written back
 * at once. Experience added to the player is also added to character CHAR_101.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataBase
{
	/// <summary>
	/// Saved whole as JSON by SavePlayerInfo. The first-run branch of LoadPlayerInfo sets each of
	/// these fields explicitly before saving.
	/// </summary>
	[Serializable]
	public class PlayerInfo
	{
		public int player_level;
		public int heart_num;
		public int high_score;
		public int weekly_high_score;
		public int play_count;
		public int level_cap = 100;
		public int exp;
		public int max_rensa_count;
		public float bgm_volume;
		public float voice_volume;
		public float se_volume;
		public int nocontinue_play_count;
		/// <summary>
		/// Holds DateTime.ToBinary output as decimal text, or an empty string when no time has been
		/// recorded.
		/// </summary>
		public string heart_datetime;
		public int tutorial_step;

		//FAS送信済みのスコア
		public int FasSendScore;

		//FAS送信済みのハイスコア
		public int FasSendHiScore;
	}

	/// <summary>
	/// One entry per character color, saved as a list under the CharData key. voice_get_list holds
	/// 1 for each voice already obtained and 0 otherwise. It needs at least voice_max entries for
	/// GetVoiceNum.
	/// </summary>
	[Serializable]
	public class CharInfo
	{
		public int char_type; // BlockDataのCOLOR_TYPE
		public int char_level;
		public int exp;

		public int[] voice_get_list;
		public int voice_max = 15;

		/// <summary>
		/// Marks the slot as obtained and returns true only if it was 0 before, so the caller can
		/// tell a first unlock from a repeat. An index outside the array throws.
		/// </summary>
		public bool SetVoiceGetFlag(int index)
		{
			bool first_get = false;

			if (voice_get_list[index] == 0) 
			{
				first_get = true;
			}

			voice_get_list[index] = 1;

			return first_get;
		}

		/// <summary>
		/// Counts only slots equal to exactly 1 among the first voice_max entries; e.g. flags 1,0,1
		/// followed by zeros give 2.
		/// </summary>
		public int GetVoiceNum()
		{
			int val = 0;
			for (int i = 0; i < (int)voice_max; i++) 
			{
				if (voice_get_list[i] == 1) 
				{
					val++;
				}
			}
			return val;
		}
		
	}

	/// <summary>
	/// LoadPlayerInfo assigns a new object here, so a reference taken before a load no longer
	/// points at the live record.
	/// </summary>
	public PlayerInfo _PlayerInfo = new PlayerInfo();

	/// <summary>
	/// Searched linearly by char_type; the first matching entry wins.
	/// </summary>
	public List<CharInfo> _CharInfo = new List<CharInfo>();

	//***************************************
	// キャラクター追加出現確率テーブル
	//***************************************
	public class Row_CharaAddStartTable
	{
		public int 		PLAYER_LEVEL;		// プレイヤーレベル
		public int 		appearanceCount;	// キャラクター追加出現確率
	}

	public List<Row_CharaAddStartTable> _CharaAddStartTable = new List<Row_CharaAddStartTable>();

	//***************************************
	// 個別キャラクター出現頻度テーブル
	//***************************************
	public class Row_CharaIndividualAppearanceCountTable
	{
		public string 	CHAR_ID;			// キャラクターID
		public int 		appearanceCount;	// 個別キャラクター出現頻度
	}

	public List<Row_CharaIndividualAppearanceCountTable> _CharaIndividualAppearanceCountTable = new List<Row_CharaIndividualAppearanceCountTable>();

	//******************************************
	// 敵の出現確率
	//******************************************
	class Row_EnemyAppearanceProbabilityTable
	{
		public int PLAYER_LEVEL;			// プレイヤーレベル
		public float probability;			// 確率
	}

	List<Row_EnemyAppearanceProbabilityTable> _EnemyAppearanceProbabilityTable = new List<Row_EnemyAppearanceProbabilityTable>();

	//******************************************
	// 基本スコアテーブル
	//******************************************
	class Row_BaseScoreTable
	{
		public int 		DELETE_NUM;			// 消去時の積層数
		public int 		SCORE;				// 加算スコア量
	}

	List<Row_BaseScoreTable> _BaseScoreTable = new List<Row_BaseScoreTable>();

	//******************************************
	// プレイヤーレベルボーナステーブル
	//******************************************
	class Row_PlayerLvevelBonusTable
	{
		public int 		PLAYER_LEVEL;		// プレイヤーレベル
		public float	PLB;				// プレイヤーレベルボーナス
	}

	List<Row_PlayerLvevelBonusTable> _PlayerLvevelBonusTable = new List<Row_PlayerLvevelBonusTable>();

	//******************************************
	// プレイヤーレベル経験値テーブル
	//******************************************
	class Row_PlayerExpTable
	{
		public int 		PLAYER_LEVEL;		// プレイヤーレベル
		public int 		NEED_EXP;			// 次のレベルまでに必要な経験値
		public int 		TOTAL_EXP;			// 累積の必要経験値
	}

	List<Row_PlayerExpTable> _PlayerExpTable = new List<Row_PlayerExpTable>();

	//******************************************
	// 会話確率テーブル
	//******************************************
	class Row_VoiceProbabilityTable
	{
		public int		CHARA_LEVEL;		// キャラクターレベル
		public float	V_01;				// 通常会話１の確率
		public float	V_02;				// 通常会話２の確率
		public float	V_03;				// 通常会話３の確率
		public float	V_04;				// 通常会話４の確率
		public float	V_05;				// 通常会話５の確率
		public float	V_06;				// 連鎖版１の確率
		public float	V_07;				// 連鎖版２の確率
		public float	V_08;				// 連鎖版３の確率
		public float	V_09;				// 連鎖版４の確率
		public float	V_10;				// 連鎖版５の確率
		public float	V_11;				// 無双・プレイヤー撃沈時会話１の確率
		public float	V_12;				// 無双・プレイヤー撃沈時会話２の確率
		public float	V_13;				// 無双・プレイヤー撃沈時会話３の確率
		public float	V_14;				// 無双・チャレンジプレイ終了時会話の確率
		public float	V_15;				// 無双・チャレンジプレイ失敗時会話１の確率
	}
	
	List<Row_VoiceProbabilityTable> _VoiceProbabilityTable = new List<Row_VoiceProbabilityTable>();

	/// <summary>
	/// Loads everything, so the CSV files and PlayerPrefs are read when Instance is created.
	/// </summary>
	public DataBase()
	{
		Init();
	}
	
	public static readonly DataBase Instance = new DataBase ();
	
	public int GetPlayerLevel()
	{
		return _PlayerInfo.player_level;
	}

	/// <summary>
	/// Sets the level directly and sets exp to that level's cumulative TOTAL_EXP, keeping the two
	/// consistent for later AddPlayerExp calls. CHAR_101 is set to the same level.
	/// </summary>
	public void SetPlayerLevel_Debug(int lv) 
	{
		_PlayerInfo.player_level = lv;
		_PlayerInfo.exp = GetPlayerExpTable(lv);
		SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_101, lv);
	}

	/// <summary>
	/// The level is derived again from the running total rather than stepped, so one large gain can
	/// skip several levels. CHAR_101 receives the same amount and uses the same table.
	/// </summary>
	public void AddPlayerExp(int add_exp)
	{
		_PlayerInfo.exp += add_exp;
		_PlayerInfo.player_level = GetPlayerLevelfromTotalExp(_PlayerInfo.exp);
		AddCharaExp((int)Block.COLOR_TYPE.CHAR_101, add_exp); 
	}

	public DateTime GetHeartRecordTime()
	{
		// No stored time gives the default DateTime, which is DateTime.MinValue.
		if (_PlayerInfo.heart_datetime == string.Empty) 
		{
			return new DateTime(); 
		}

		// A non-numeric string makes Convert.ToInt64 throw FormatException.
		return DateTime.FromBinary(Convert.ToInt64(_PlayerInfo.heart_datetime));
	}

	public void SetHeartRecordTime(DateTime _date)
	{
		// Stored in DateTime.ToBinary form so that GetHeartRecordTime can round-trip it.
		_PlayerInfo.heart_datetime = _date.ToBinary().ToString();
	}

	public void SavePlayerInfo()
	{
		string val = Prirerex.JSONUtil.ToJson(_PlayerInfo, true, true);

		PlayerPrefs.SetString("PlayerData", val);
	}

	public void LoadPlayerInfo()
	{
		// Starts from a fresh object, so the first-run branch builds on the field initializers.
		_PlayerInfo = new PlayerInfo();

		// First run: fill in defaults (level 1, five hearts, full volumes) and save at once, so
		// the key exists on the next launch.
		if(PlayerPrefs.HasKey("PlayerData") == false)
		{
			_PlayerInfo.player_level = 1;
			_PlayerInfo.heart_num = 5;
			_PlayerInfo.high_score = 0;
			_PlayerInfo.weekly_high_score = 0;
			_PlayerInfo.play_count = 0;
			_PlayerInfo.level_cap = 100;
			_PlayerInfo.exp = 0;
			_PlayerInfo.max_rensa_count = 0;
			_PlayerInfo.bgm_volume = 1.0f;
			_PlayerInfo.voice_volume = 1.0f;
			_PlayerInfo.se_volume = 1.0f;
			_PlayerInfo.nocontinue_play_count = 0;
			_PlayerInfo.heart_datetime = string.Empty;
			_PlayerInfo.tutorial_step = 0;
			_PlayerInfo.FasSendScore = 0;
			_PlayerInfo.FasSendHiScore = 0;
			SavePlayerInfo();
		}
		else
		{
			string val = PlayerPrefs.GetString("PlayerData");
			PlayerInfo data = Prirerex.JSONUtil.ToObject<PlayerInfo>(val, true);

			_PlayerInfo = data;

			Debug.Log(string.Format("ロードしたプレイヤー情報 LV:{0} HIGHSCORE:{1}", _PlayerInfo.player_level, _PlayerInfo.high_score));
		}
	}


	/// <summary>
	/// Returns 0 when no entry has this char_type.
	/// </summary>
	public int GetCharaLevel(int char_type)
	{
		foreach (CharInfo info in _CharInfo)
		{
			if (info.char_type == char_type) 
			{
				return info.char_level;
			}
		}

		return 0;
	}

	/// <summary>
	/// Characters share the player experience table. Level L reads index L-1, and levels past the
	/// last row clamp to it; e.g. with 99 rows, level 120 returns row 98's TOTAL_EXP. Levels below
	/// 1 index out of range and throw.
	/// </summary>
	public int GetCharaExpTable(int _chara_level)
	{
		int _target_lv = _chara_level - 1;
		if( _chara_level > _PlayerExpTable.Count )
		{
			return _PlayerExpTable[_PlayerExpTable.Count - 1].TOTAL_EXP;
		}
		
		return _PlayerExpTable[_target_lv].TOTAL_EXP;
	}

	/// <summary>
	/// Edits the live entry from GetCharInfo in place, then stores it back through SetCharInfo. An
	/// unknown char_type gives null, and the next line throws.
	/// </summary>
	public void SetCharaLevel_Debug(int char_type, int lv)
	{
		CharInfo info = GetCharInfo(char_type);
		info.char_level = lv;
		info.exp = GetCharaExpTable(lv);
		SetCharInfo(info);
	}

	/// <summary>
	/// Uses the same derivation as AddPlayerExp, but on the character's own total. An unknown
	/// char_type is ignored.
	/// </summary>
	public void AddCharaExp(int char_type, int add_exp)
	{
		foreach (CharInfo info in _CharInfo)
		{
			if (info.char_type == char_type) 
			{
				info.exp += add_exp;
				info.char_level = GetPlayerLevelfromTotalExp( info.exp );
				return;
			}
		}
	}

	/// <summary>
	/// Returns the list entry itself, a reference rather than a copy, so edits to it are saved by
	/// the next SaveCharInfo. When nothing matches, it asserts and returns null.
	/// </summary>
	public CharInfo GetCharInfo(int char_type)
	{
		foreach (CharInfo info in _CharInfo)
		{
			if (info.char_type == char_type) 
			{
				return info;
			}
		}

		Prirerex.Log.Assert(false, "GetCharInfo エラー : キャラクターデータが見つからない");

		return null;
	}

	/// <summary>
	/// Replaces the entry with the same char_type at its current position and returns true. It
	/// never adds a character: when there is no match, it asserts and returns false.
	/// </summary>
	public bool SetCharInfo(CharInfo _ci)
	{
		for (int i=0; i<_CharInfo.Count; ++i)
		{
			if (_CharInfo[i].char_type == _ci.char_type) {

				Debug.Log(string.Format("変更する前のキャラクター情報 type:{0} LV:{1} EXP:{2}", (Block.COLOR_TYPE)_CharInfo[i].char_type, _CharInfo[i].char_level, _CharInfo[i].exp));
				Debug.Log(string.Format("変更するキャラクター情報 type:{0} LV:{1} EXP:{2}", (Block.COLOR_TYPE)_ci.char_type, _ci.char_level, _ci.exp));
				_CharInfo[i] = _ci;
				Debug.Log(string.Format("変更後のキャラクター情報 type:{0} LV:{1} EXP:{2}", (Block.COLOR_TYPE)_CharInfo[i].char_type, _CharInfo[i].char_level, _CharInfo[i].exp));

				return true;
			}
		}

		Prirerex.Log.Assert(false, "SetCharInfo エラー : キャラクターデータが見つからない");

		return false;
	}

	public void SaveCharInfo()
	{
		string val = Prirerex.JSONUtil.ToJson(_CharInfo, true, true);

		PlayerPrefs.SetString("CharData", val);
	}

	public void LoadCharInfo()
	{
		// Emptied first, though the stored-data branch swaps in a newly parsed list anyway.
		_CharInfo.Clear();

		if(PlayerPrefs.HasKey("CharData") == false)
		{
			// Creates one level-1 entry per color, from CHARA_COLOR_FIRST up to but not including
			// CHARA_COLOR_LAST.
			for(int i = (int)Block.CHARA_COLOR_FIRST; i < (int)Block.CHARA_COLOR_LAST; ++i) {
				CharInfo info = new CharInfo();
				info.char_type = i;
				info.char_level = 1;
				info.exp = 0;
				// Sized to voice_max so GetVoiceNum can read every slot.
				info.voice_get_list = new int[info.voice_max];

				for (int j = 0; j < info.voice_max; ++j) {
					info.voice_get_list[j] = 0;
				}
				_CharInfo.Add(info);
			}

			// Saved immediately so the next launch takes the stored-data branch.
			SaveCharInfo();
		}
		else
		{
			string val = PlayerPrefs.GetString("CharData");

			List<CharInfo> data = Prirerex.JSONUtil.ToObject<List<CharInfo>>(val, true);
			
			_CharInfo = data;
		}

		//デバッグレベル設定
		foreach(Row_CharaDebugLevelTable _char in _Row_CharaDebugLevelTable)
		{
			// Runs on every load, after stored data, so a debug row above level 1 overrides that
			// character's saved level and exp. Rows at 1 or below are ignored, as are IDs not
			// listed here, CHAR_101 among them.
			if(_char.CHAR_ID == "CHAR_102" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_102, _char.level);
			}
			if(_char.CHAR_ID == "CHAR_103" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_103, _char.level);				
			}
			if(_char.CHAR_ID == "CHAR_104" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_104, _char.level);				
			}
			if(_char.CHAR_ID == "CHAR_105" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_105, _char.level);				
			}
			if(_char.CHAR_ID == "CHAR_106" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_106, _char.level);				
			}
			if(_char.CHAR_ID == "CHAR_121" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_121, _char.level);				
			}
			if(_char.CHAR_ID == "CHAR_122" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_122, _char.level);				
			}
			if(_char.CHAR_ID == "CHAR_123" && _char.level > 1)
			{
				SetCharaLevel_Debug((int)Block.COLOR_TYPE.CHAR_123, _char.level);				
			}

		}
	}

	/// <summary>
	/// Each Load_ method follows this pattern: clear the list, parse the named CSV and append its
	/// rows in file order. The level-indexed getters read by row position, not by the PLAYER_LEVEL
	/// column, so row i must hold level i+1.
	/// </summary>
	public void Load_CharaAddStartTable()
	{
		_CharaAddStartTable.Clear();

		string csv = Util.LoadCSV("CharaAddStartTable.csv");
		List<Row_CharaAddStartTable> data = Prirerex.CSVUtil.ToObject<Row_CharaAddStartTable>(csv);
		foreach (Row_CharaAddStartTable v in data) 
		{
			_CharaAddStartTable.Add(v);
		}
	}

	/// <summary>
	/// Clamps like GetCharaExpTable. An empty table makes any level throw.
	/// </summary>
	public int GetCharaAddStartTable(int _player_level)
	{
		int _target_lv = _player_level - 1;
		if( _player_level > _CharaAddStartTable.Count )
		{
			return _CharaAddStartTable[ _CharaAddStartTable.Count - 1 ].appearanceCount;
		}
		
		return _CharaAddStartTable[_target_lv].appearanceCount;
	}
	
	public void Load_CharaIndividualAppearanceCountTable()
	{	
		_CharaIndividualAppearanceCountTable.Clear();

		string csv = Util.LoadCSV("CharaIndividualACTable.csv");
		List<Row_CharaIndividualAppearanceCountTable> data = Prirerex.CSVUtil.ToObject<Row_CharaIndividualAppearanceCountTable>(csv);
		foreach (Row_CharaIndividualAppearanceCountTable v in data) 
		{
			_CharaIndividualAppearanceCountTable.Add(v);
		}
	}
	
	/// <summary>
	/// Compares the ID string exactly; an unlisted ID gives 0.
	/// </summary>
	public int GetCharaIndividualAppearanceCount(string strCharID)
	{
		foreach (Row_CharaIndividualAppearanceCountTable v in _CharaIndividualAppearanceCountTable) 
		{
			if( v.CHAR_ID == strCharID )
			{
				return v.appearanceCount;				
			}
		}
		return 0;
	}

	public void Load_EnemyAppearanceProbabilityTable()
	{	
		_EnemyAppearanceProbabilityTable.Clear();

		string csv = Util.LoadCSV("EnemyAPTable.csv");
		List<Row_EnemyAppearanceProbabilityTable> data = Prirerex.CSVUtil.ToObject<Row_EnemyAppearanceProbabilityTable>(csv);
		foreach (Row_EnemyAppearanceProbabilityTable v in data) 
		{
			_EnemyAppearanceProbabilityTable.Add(v);
		}
	}

	/// <summary>
	/// Level 1 reads row 0, and levels past the end reuse the last row.
	/// </summary>
	public float GetEnemyAppearanceProbability(int _player_level)
	{
		int _target_lv = _player_level - 1;
		if( _player_level > _EnemyAppearanceProbabilityTable.Count )
		{
			return _EnemyAppearanceProbabilityTable[_EnemyAppearanceProbabilityTable.Count - 1].probability;
		}
		
		return _EnemyAppearanceProbabilityTable[_target_lv].probability;
	}

	public void Load_BaseScoreTable()
	{	
		_BaseScoreTable.Clear();

		string csv = Util.LoadCSV("BaseScoreTable.csv");
		List<Row_BaseScoreTable> data = Prirerex.CSVUtil.ToObject<Row_BaseScoreTable>(csv);
		foreach (Row_BaseScoreTable v in data) 
		{
			_BaseScoreTable.Add(v);
		}
	}

	/// <summary>
	/// A count of 0 is treated as 1 and scores like a single layer. Counts beyond the table use the
	/// last row; e.g. with 10 rows, a count of 14 returns row 9's SCORE.
	/// </summary>
	public int GetBaseScoreTable(int _delete_num)
	{
		if( _delete_num == 0 ) {
			_delete_num = 1;
		}
		int _target_lv = _delete_num - 1;
		if( _delete_num > _BaseScoreTable.Count )
		{
			return _BaseScoreTable[_BaseScoreTable.Count - 1].SCORE;
		}
		
		return _BaseScoreTable[_target_lv].SCORE;
	}

	public void Load_PlayerLvevelBonusTable()
	{	
		_PlayerLvevelBonusTable.Clear();

		string csv = Util.LoadCSV("PlayerLvevelBonusTable.csv");
		List<Row_PlayerLvevelBonusTable> data = Prirerex.CSVUtil.ToObject<Row_PlayerLvevelBonusTable>(csv);
		foreach (Row_PlayerLvevelBonusTable v in data) 
		{
			_PlayerLvevelBonusTable.Add(v);
		}
	}

	public float GetPlayerLvevelBonusTable(int _player_level)
	{
		int _target_lv = _player_level - 1;
		if( _player_level > _PlayerLvevelBonusTable.Count )
		{
			return _PlayerLvevelBonusTable[_PlayerLvevelBonusTable.Count - 1].PLB;
		}
		
		return _PlayerLvevelBonusTable[_target_lv].PLB;
	}

	public void Load_PlayerExpTable()
	{	
		_PlayerExpTable.Clear();

		string csv = Util.LoadCSV("PlayerExpTable.csv");
		List<Row_PlayerExpTable> data = Prirerex.CSVUtil.ToObject<Row_PlayerExpTable>(csv);
		foreach (Row_PlayerExpTable v in data) 
		{
			_PlayerExpTable.Add(v);
		}
	}

	/// <summary>
	/// Returns the cumulative experience for reaching the level, not the step to the next one.
	/// </summary>
	public int GetPlayerExpTable(int _player_level)
	{
		int _target_lv = _player_level - 1;
		if( _player_level > _PlayerExpTable.Count )
		{
			return _PlayerExpTable[_PlayerExpTable.Count - 1].TOTAL_EXP;
		}
		
		return _PlayerExpTable[_target_lv].TOTAL_EXP;
	}
	
	/// <summary>
	/// Keeps the level of the last row whose TOTAL_EXP is at most the total, so rows must be in
	/// ascending order. E.g. totals 0, 100 and 250 for levels 1 to 3 with 180 experience give level
	/// 2. Zero experience, or an empty table, gives 1.
	/// </summary>
	public int GetPlayerLevelfromTotalExp(int _total_exp)
	{
		int _level = 1;
		
		foreach (Row_PlayerExpTable v in _PlayerExpTable) 
		{
			if( _total_exp == 0 )		{
				return 1;
			}
			
			if(v.TOTAL_EXP <= _total_exp) 
			{
				_level = v.PLAYER_LEVEL;
			}
		}
		
		return _level;
	}

	
	public void Load_VoiceProbabilityTable()
	{	
		_VoiceProbabilityTable.Clear();

		string csv = Util.LoadCSV("VoiceProbTable.csv");
		List<Row_VoiceProbabilityTable> data = Prirerex.CSVUtil.ToObject<Row_VoiceProbabilityTable>(csv);
		foreach (Row_VoiceProbabilityTable v in data) 
		{
			_VoiceProbabilityTable.Add(v);
		}
	}

	/// <summary>
	/// voice_index is 1-based, from 1 to 15, matching V_01 to V_15. The level chooses the row with
	/// the same clamping as the other tables.
	/// </summary>
	public float GetVoiceProbability(int _chara_level, int voice_index)
	{
		int _target_lv = _chara_level - 1;
		if( _chara_level > _VoiceProbabilityTable.Count )
		{
			return GetVoiceProb(_VoiceProbabilityTable.Count - 1, voice_index);
		}

		return GetVoiceProb(_target_lv, voice_index);
	}

	private float GetVoiceProb(int index, int voice_index)
	{
		float val = 0f;
		// Any voice_index outside 1 to 15 falls through every branch and yields 0.
		if (voice_index == 1) 
		{
			val = _VoiceProbabilityTable[index].V_01;
		}
		else if (voice_index == 2) 
		{
			val = _VoiceProbabilityTable[index].V_02;
		}
		else if (voice_index == 3) 
		{
			val = _VoiceProbabilityTable[index].V_03;
		}
		else if (voice_index == 4) 
		{
			val = _VoiceProbabilityTable[index].V_04;

		}
		else if (voice_index == 5) 
		{
			val = _VoiceProbabilityTable[index].V_05;
		}
		else if (voice_index == 6) 
		{
			val = _VoiceProbabilityTable[index].V_06;
		}
		else if (voice_index == 7) 
		{
			val = _VoiceProbabilityTable[index].V_07;
		}
		else if (voice_index == 8) 
		{
			val = _VoiceProbabilityTable[index].V_08;
		}
		else if (voice_index == 9) 
		{
			val = _VoiceProbabilityTable[index].V_09;
		}
		else if (voice_index == 10) 
		{
			val = _VoiceProbabilityTable[index].V_10;
		}
		else if (voice_index == 11) 
		{
			val = _VoiceProbabilityTable[index].V_11;
		}
		else if (voice_index == 12) 
		{
			val = _VoiceProbabilityTable[index].V_12;
		}
		else if (voice_index == 13) 
		{
			val = _VoiceProbabilityTable[index].V_13;
		}
		else if (voice_index == 14) 
		{
			val = _VoiceProbabilityTable[index].V_14;
		}
		else if (voice_index == 15) 
		{
			val = _VoiceProbabilityTable[index].V_15;
		}
		return val;
	}

	//***************************************
	// キャラクターデバッグレベルテーブル
	//***************************************
	public class Row_CharaDebugLevelTable
	{
		public string 	CHAR_ID;			// キャラクターID
		public int 		level;				// キャラクターレベル
	}
	
	public List<Row_CharaDebugLevelTable> _Row_CharaDebugLevelTable = new List<Row_CharaDebugLevelTable>();

	//キャラクターデバッグレベルロード
	public void Load_Row_CharaDebugLevelTable()
	{	
		_Row_CharaDebugLevelTable.Clear();
		
		string csv = Util.LoadCSV("CharaDebugLevelTable.csv");
		List<Row_CharaDebugLevelTable> data = Prirerex.CSVUtil.ToObject<Row_CharaDebugLevelTable>(csv);
		foreach (Row_CharaDebugLevelTable v in data) 
		{
			_Row_CharaDebugLevelTable.Add(v);
		}
	}

	//キャラクターデバッグレベルを返す
	public int GetCharaDebugLevel(string strCharID)
	{
		// An unlisted ID gives 1, the ordinary starting level.
		foreach (Row_CharaDebugLevelTable v in _Row_CharaDebugLevelTable) 
		{
			if( v.CHAR_ID == strCharID )
			{
				return v.level;
			}
		}
		
		return 1;
	}
	
	public void Init()
	{
		LoadCSV();

		LoadPlayerInfo();
		LoadCharInfo();
	}

	/// <summary>
	/// Calling this again reloads every table in place and leaves player and character data
	/// untouched.
	/// </summary>
	public void LoadCSV()
	{
		Load_CharaAddStartTable();
		Load_CharaIndividualAppearanceCountTable();
		Load_EnemyAppearanceProbabilityTable();
		Load_BaseScoreTable();
		Load_PlayerLvevelBonusTable();
		Load_PlayerExpTable();
		Load_VoiceProbabilityTable();
		Load_Row_CharaDebugLevelTable();
	}

}
