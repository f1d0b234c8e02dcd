/*
 * Holds game-wide tuning values as static fields with built-in defaults, and LoadSetting
 * overwrites some of them from the rows of Setting.csv. Each row pairs an ID with VALUE text, and
 * an ID that matches one of the names LoadSetting tests replaces that field. Fields whose IDs are
 * missing, or never tested, keep their defaults. Code that reads these fields before LoadSetting
 * runs sees the defaults.
 */
using UnityEngine;
using Prirerex;
using System.Globalization;

/// <summary>
/// The class itself is not static, but every member is, so one set of values is shared by the whole
/// program.
/// </summary>
public class GameSetting
{
	//デバック
	public static bool GAMEOVER_CHECK;
	public static bool START_COUNTDOWN_CHECK = true;
	public static bool USE_DEBUG = true;
	public static bool FORCE_RESTART;
	public static bool AUTO_MASU_TAP;
	public static bool USE_CUTIN = true;
	//ローカルCSV利用
	public static bool READ_LOCAL_CSV;
	//ステージ初期化数
	public static int FIRST_STOWAGE_NUM;
	//配置エリア
	public static int CEILING = 8;
	public static int BLOCK_NUM_X = 7;
	/// <summary>
	/// 7 columns by 8 rows gives 56, the same as FIELD_BLOCK_MAX_NUM below, which is written
	/// separately and not computed from these sizes; LoadSetting changes none of the three.
	/// </summary>
	public static int BLOCK_NUM_Y = 8;
	//ブロック最大数
	public static int FIELD_BLOCK_MAX_NUM = 56;
	//追加配置ブロック上界値
	public static int ADD_BLOCK_BORDER_NUM = 28;
	//連鎖判定数
	public static int RENSA_NUM_RULE = 3;
	//FallController
	public static float FALL_VELOCITY = 0.05f;
	public static float FALL_TWEAK = 1.0f;
	//VanishController
	public static float VANISH_TIME = 0.2f;
	public static float RENSA_VANISH_TIME = 0.5f;
	public static float SKILL_CROSS_VANISH_TIME = 0.1f;
	//ShuffleController
	public static float SHUFFLE_TIME = 0.5f;
	public static float SHUFFLE_X = 10f;
	public static float SHUFFLE_Y = 10f;
	//残り時間
	public static float TIME_LIMIT = 30f;
	public static float FIVER_TIME_LIMIT = 60f;
	public static float TAP_SUB_TIME = 5f;
	public static float ADD_BONUS_TIME = 0.3f;
	public static float ADD_FIVER_TIME = 5f;
	//続行に必要な判定
	public static int CONTINUE_JUDGE_N1 = 100000;
	public static int CONTINUE_JUDGE_N2 = 10000;
	public static int CONTINUE_JUDGE_N3 = 10000;
	//1回の続行で追加される時間
	public static float CONTINUE_ADD_TIME = 10f;
	//ギフトスコア
	public static int MAX_SCORE = 10000000;
	public static int MAX_ADD_SCORE = 1000000;
	public static int ENEMY_LOTTERY_SCORE = 100000;
	public static float SUB_ENEMY_LOTTERY_PROB = 50;
	public static int AORI_VOICE_1 = 30000;
	public static int AORI_VOICE_2 = 50000;
	public static int AORI_VOICE_3 = 100000;

	public static void LoadSetting ()
	{
		// The loaded text is turned into Row objects, each carrying an ID and a VALUE string.
		string csvData = Util.LoadCSV ("Setting.csv");
		var rows = CSVUtil.ToObject<Row> (csvData);
		// Rows are applied in file order, so a repeated ID keeps the last row's value. The checks
		// are separate ifs, not else-ifs, so every row is compared against every name, and an ID
		// that matches none is ignored.
		foreach (Row r in rows) {
			string id = r.ID;
			string value = r.VALUE;
			if (id == "RENSA_NUM_RULE") {
				// int.Parse uses the current culture and throws FormatException on text such as
				// "3.5" or an empty value, which leaves the loop at that row: earlier rows keep
				// their new values and later rows are not applied.
				RENSA_NUM_RULE = int.Parse (value);
			}
			if (id == "FALL_VELOCITY") {
				// Floats are parsed with the invariant culture, so decimals like "0.05" use a
				// dot separator on every device.
				FALL_VELOCITY = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "FALL_TWEAK") {
				FALL_TWEAK = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "VANISH_TIME") {
				VANISH_TIME = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "RENSA_VANISH_TIME") {
				RENSA_VANISH_TIME = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if(id == "SKILL_CROSS_VANISH_TIME") {
				SKILL_CROSS_VANISH_TIME = float.Parse(value, CultureInfo.InvariantCulture);
			}
			if (id == "SHUFFLE_TIME") {
				SHUFFLE_TIME = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "SHUFFLE_X") {
				SHUFFLE_X = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "SHUFFLE_Y") {
				SHUFFLE_Y = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "TIME_LIMIT") {
				TIME_LIMIT = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "FIVER_TIME_LIMIT") {
				FIVER_TIME_LIMIT = float.Parse(value, CultureInfo.InvariantCulture);
			}
			if(id == "TAP_SUB_TIME") {
				TAP_SUB_TIME = float.Parse(value, CultureInfo.InvariantCulture);
			}
			if(id == "ADD_BONUS_TIME") {
				ADD_BONUS_TIME = float.Parse(value, CultureInfo.InvariantCulture);
			}
			if (id == "ADD_FIVER_TIME") {
				ADD_FIVER_TIME = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "CONTINUE_JUDGE_N1") {
				CONTINUE_JUDGE_N1 = int.Parse (value);
			}
			if (id == "CONTINUE_JUDGE_N2") {
				CONTINUE_JUDGE_N2 = int.Parse (value);
			}
			if (id == "CONTINUE_JUDGE_N3") {
				CONTINUE_JUDGE_N3 = int.Parse (value);
			}
			if (id == "CONTINUE_ADD_TIME") {
				CONTINUE_ADD_TIME = float.Parse (value, CultureInfo.InvariantCulture);
			}
			if (id == "MAX_SCORE") {
				MAX_SCORE = int.Parse (value);
			}
			if (id == "MAX_ADD_SCORE") {
				MAX_ADD_SCORE = int.Parse (value);
			}
			if(id == "ENEMY_LOTTERY_SCORE") {
				ENEMY_LOTTERY_SCORE = int.Parse(value);
			}
			if(id == "SUB_ENEMY_LOTTERY_PROB") {
				SUB_ENEMY_LOTTERY_PROB = float.Parse(value, CultureInfo.InvariantCulture);
			}
			if (id == "AORI_VOICE_1") {
				AORI_VOICE_1 = int.Parse (value);
			}
			if (id == "AORI_VOICE_2") {
				AORI_VOICE_2 = int.Parse (value);
			}
			if (id == "AORI_VOICE_3") {
				AORI_VOICE_3 = int.Parse (value);
			}
			if (id == "GAMEOVER_CHECK") {
				// Only exactly 1 turns a flag on; "0", "2" and "-1" all give false, and
				// non-numeric text throws.
				GAMEOVER_CHECK = int.Parse (value) == 1 ? true : false;
			}
			if (id == "START_COUNTDOWN_CHECK") {
				START_COUNTDOWN_CHECK = int.Parse (value) == 1 ? true : false;
			}
			if (id == "USE_DEBUG") {
				USE_DEBUG = int.Parse (value) == 1 ? true : false;
			}
			if (id == "FORCE_RESTART") {
				FORCE_RESTART = int.Parse (value) == 1 ? true : false;
			}
			if (id == "AUTO_MASU_TAP") {
				AUTO_MASU_TAP = int.Parse(value) == 1 ? true : false;
			}
		}
	}

	/// <summary>
	/// One settings row: ID selects the field to set, and VALUE holds its text, parsed as int,
	/// float or 0/1 flag depending on that field.
	/// </summary>
	public class Row
	{
		public string ID;
		public string VALUE;
	}

}
