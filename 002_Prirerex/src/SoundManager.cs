/*
 * Registers every BGM, sound effect and voice under a string key in one dictionary, each pointing
 * at a path under Sound/ in Resources, and plays them through Prirerex.SoundUtil. Each Play method
 * looks the key up, loads the AudioClip the first time and keeps it on the entry, so later plays
 * reuse that clip. The character-voice helpers turn a Block.COLOR_TYPE into a numeric index and
 * format it into the same key pattern the constructor used to register the voices. The volume
 * accessors forward to SoundUtil's static volume fields. Load and Save copy those volumes from and
 * to the player info held by DataBase.
 */
using UnityEngine;
using System.Collections.Generic;
using Prirerex;

/// <summary>
/// Maps short keys to Resources paths and plays them through Prirerex.SoundUtil. Every key a Play
/// method builds must be registered in the constructor, because the dictionary indexer throws
/// KeyNotFoundException for an unknown key.
/// </summary>
public class SoundManager{

	/// <summary>
	/// Returns whatever Singleton&lt;SoundManager&gt;.instance holds. The constructor is public, so
	/// other instances can still be created, each with its own dictionary and clip cache.
	/// </summary>
	public static SoundManager instance { get { return Singleton<SoundManager>.instance; } }

	/// <summary>
	/// One registry entry. resourceName is the path passed to Resources.Load, description is used
	/// only in the play log lines, and clip starts null and is filled on the first play.
	/// </summary>
	class AudioClipInfo{
		public string resourceName;
		public string description;
		public AudioClip clip;
		public AudioClipInfo(string resourceName, string description){
			this.resourceName = resourceName;
			this.description = description;
		}
	}

	/// <summary>
	/// Keyed by the short names and voice paths built in the constructor. Add throws
	/// ArgumentException on a repeated key, so each new entry needs a key not already used.
	/// </summary>
	Dictionary<string,AudioClipInfo> audioClips = new Dictionary<string, AudioClipInfo> ();

	public SoundManager(){
		//BGM定義
		string PATH_BGM = "Sound/BGM/";//末尾にスラッシュ入れる
		// The prefix is concatenated directly with the file name, so the resource path for bgm01
		// is the BGM folder plus its file name with nothing between them.
		audioClips.Add ("bgm01", new AudioClipInfo (PATH_BGM + "audiostock_2806", "ゲーム外(ロビーなど)"));
		audioClips.Add ("bgm02", new AudioClipInfo (PATH_BGM + "audiostock_67282", "ゲーム中"));
		audioClips.Add ("bgm03", new AudioClipInfo (PATH_BGM + "audiostock_77711", "ゲーム中(フィーバータイム)"));

		//SE定義
		string PATH_SE = "Sound/SE/";//末尾にスラッシュ入れる
		audioClips.Add ("se001", new AudioClipInfo (PATH_SE + "audiostock_63884", "一朗太"));
		audioClips.Add ("se002", new AudioClipInfo (PATH_SE + "audiostock_39695", "麗"));
		audioClips.Add ("se003", new AudioClipInfo (PATH_SE + "audiostock_69378", "有貴姫"));
		audioClips.Add ("se004", new AudioClipInfo (PATH_SE + "audiostock_84980", "りよ"));
        audioClips.Add("se005", new AudioClipInfo(PATH_SE + "audiostock_59454", "茂平"));
		audioClips.Add ("se006", new AudioClipInfo (PATH_SE + "audiostock_22432", "風葉"));
		audioClips.Add ("se007", new AudioClipInfo (PATH_SE + "audiostock_64089", "信繁"));
		audioClips.Add ("se008", new AudioClipInfo (PATH_SE + "audiostock_72924", "沙希"));
		audioClips.Add ("se009", new AudioClipInfo (PATH_SE + "audiostock_58885", "紅"));
		audioClips.Add ("se100", new AudioClipInfo (PATH_SE + "audiostock_89506", "敵出現時"));
		audioClips.Add ("se101", new AudioClipInfo (PATH_SE + "audiostock_5965", "敵消滅時"));
		audioClips.Add ("se102", new AudioClipInfo (PATH_SE + "audiostock_58594", "記録更新ダイアログ表示"));
		audioClips.Add ("se103", new AudioClipInfo (PATH_SE + "audiostock_58596", "ダイアログ表示"));
		audioClips.Add ("se104", new AudioClipInfo (PATH_SE + "audiostock_2833", "追加マス発動時"));
		audioClips.Add ("se105", new AudioClipInfo (PATH_SE + "audiostock_2738", "ゲームオーバー"));
		audioClips.Add ("se106", new AudioClipInfo (PATH_SE + "audiostock_64272", "コンティニュー"));
		audioClips.Add ("se107", new AudioClipInfo (PATH_SE + "audiostock_75280", "決定音1"));
		audioClips.Add ("se108", new AudioClipInfo (PATH_SE + "audiostock_71401", "決定音2"));
		audioClips.Add ("se109", new AudioClipInfo (PATH_SE + "audiostock_60177", "マスタップ音"));
		audioClips.Add ("se110", new AudioClipInfo (PATH_SE + "audiostock_66340", "消滅音"));
		// se111 uses the same resource path as se103. Each entry caches its own clip, so
		// Resources.Load is called separately for each of the two keys.
		audioClips.Add ("se111", new AudioClipInfo (PATH_SE + "audiostock_58596", "ポーズボタン押下"));

		//VOICE定義
		string PATH_VOICE = "Sound/VOICE/";//末尾にスラッシュ入れる
		//スタートボイス
		for(int i = 2; i <= 9; ++i){
			// For voices the key is the sub-path itself, so the key also locates the file under
			// Sound/VOICE/. D2 pads the index to two digits, e.g. i = 2 gives the key
			// v_start/02/01. This loop and the end, fever and continue loops each register 8 keys,
			// for indices 2 to 9.
			string sub_path = string.Format("v_start/{0:D2}/01", i);
			audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "スタートボイス"));
		}
		//終了ボイス
		for(int i = 2; i <= 9; ++i){
			string sub_path = string.Format("v_end/{0:D2}/01", i);
			audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "終了！"));
		}
		//スキルボイス　（最大１５本）
		for(int chara_index = 1; chara_index <= 9; ++chara_index){
			// Registers 15 voices for each of characters 1 to 9, which is 135 keys. Character 5,
			// voice 3 becomes v_skill/05/03.
			for(int i = 1; i <= 15; ++i){
				string sub_path = string.Format("v_skill/{0:D2}/{1:D2}", chara_index, i);
				audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "スキルボイス" + i));
			}
		}
		//フィーバータイムボイス
		for(int i = 2; i <= 9; ++i){
			string sub_path = string.Format("v_fiver/{0:D2}/01", i);
			audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "フィーバータイム"));
		}
		//コンティニューボイス
		for(int i = 2; i <= 9; ++i){
			string sub_path = string.Format("v_continue/{0:D2}/01", i);
			audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "コンティニュー"));
		}
		//敵消滅ボイス
		{
			// A single key with no trailing /01 segment. The format yields v_enemy_death/01, and
			// PlayEnemyDeathVoice rebuilds it the same way.
			string sub_path = string.Format("v_enemy_death/{0:D2}", 1);
			audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "敵消滅時(玄養斎)"));
		}
		//煽りボイス　（最大３本）
		for(int chara_index = 2; chara_index <= 9; ++chara_index){
			// Registers three voices each for characters 2 to 9, which is 24 keys, e.g.
			// v_aori/02/03.
			for(int i = 1; i <= 3; ++i){
				string sub_path = string.Format("v_aori/{0:D2}/{1:D2}", chara_index, i);
				audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "煽りボイス" + i));
			}
		}
		//社名コール
		for(int i = 1; i <= 10; ++i){
			// Indices 1 to 10 here match the range that PlayCompanyVoice and PlayTitleVoice draw
			// from.
			string sub_path = string.Format("v_company/{0:D2}/01", i);
			audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "社名コール"));
		}
		//タイトルコール
		for(int i = 1; i <= 10; ++i){
			string sub_path = string.Format("v_title/{0:D2}/01", i);
			audioClips.Add (sub_path, new AudioClipInfo (PATH_VOICE + sub_path, "タイトルコール"));
		}
	}

	public void PlayBGM(string strName){
		// All four Play methods use the same lookup-then-load steps, and the clip is loaded only
		// while it is still null. If Resources.Load finds nothing, or the asset is not an
		// AudioClip, the as cast leaves null, so the load is tried again on the next play.
		AudioClipInfo info = audioClips[strName];
		if(info.clip == null){
			info.clip = Resources.Load(info.resourceName) as AudioClip;
		}
		Prirerex.SoundUtil.NextBGM (info.clip);
		Debug.Log (string.Format("BGM再生:{0},{1}", strName, info.description));
	}

	public void PlaySE(string strName){
		AudioClipInfo info = audioClips[strName];
		if(info.clip == null){
			info.clip = Resources.Load(info.resourceName) as AudioClip;
		}
		Prirerex.SoundUtil.PlaySE (info.clip);
		Debug.Log (string.Format("SE再生:{0},{1}", strName, info.description));
	}

	/// <summary>
	/// Works like PlaySE but goes to SoundUtil's hit channel. Its log line reuses the SE prefix.
	/// </summary>
	public void PlayHIT(string strName){
		AudioClipInfo info = audioClips[strName];
		if(info.clip == null){
			info.clip = Resources.Load(info.resourceName) as AudioClip;
		}
		Prirerex.SoundUtil.PlayHit (info.clip);
		Debug.Log (string.Format("SE再生:{0},{1}", strName, info.description));
	}

	public void PlayVoice(string strName){
		AudioClipInfo info = audioClips[strName];
		if(info.clip == null){
			info.clip = Resources.Load(info.resourceName) as AudioClip;
		}
		Prirerex.SoundUtil.PlayVoice (info.clip);
		Debug.Log (string.Format("VOICE再生:{0},{1}", strName, info.description));
	}

	public void StopBGM(){
		Prirerex.SoundUtil.StopBGM ();
	}

	/// <summary>
	/// Stops both the SE and hit channels, so sounds started by PlayHIT also stop here.
	/// </summary>
	public void StopSE(){
		Prirerex.SoundUtil.StopSEAll ();
		Prirerex.SoundUtil.StopHitAll ();
	}

	public void StopVoice(){
		Prirerex.SoundUtil.StopVoiceAll ();
	}

	//BGM音量設定 (0～1
	public void SetBGMVolume(float volume){
		Prirerex.SoundUtil.bgmVolume = volume;
	}

	//BGM音量取得 (0～1
	public float GetBGMVolume(){
		return Prirerex.SoundUtil.bgmVolume;
	}

	//SE音量設定 (0～1
	public void SetSEVolume(float volume){
		// One setting drives both SE and hit volume. GetSEVolume reads only seVolume, so a
		// hitVolume changed directly on SoundUtil is not reflected there.
		Prirerex.SoundUtil.seVolume = volume;
		Prirerex.SoundUtil.hitVolume = volume;
	}

	//SE音量取得 (0～1
	public float GetSEVolume(){
		return Prirerex.SoundUtil.seVolume;
	}

	//VOICE音量設定 (0～1
	public void SetVoiceVolume(float volume){
		Prirerex.SoundUtil.voiceVolume = volume;
	}
	
	//VOICE音量取得 (0～1
	public float GetVoiceVolume(){
		return Prirerex.SoundUtil.voiceVolume;
	}

	/// <summary>
	/// クラスメンバにプレイヤー情報から音量を設定。
	/// </summary>
	public void Load(){
		// Pushes the stored player volumes into SoundUtil. Save is the reverse and also persists
		// the values through SavePlayerInfo.
		SetBGMVolume (DataBase.Instance._PlayerInfo.bgm_volume);
		SetSEVolume (DataBase.Instance._PlayerInfo.se_volume);
		SetVoiceVolume (DataBase.Instance._PlayerInfo.voice_volume);
	}
	
	/// <summary>
	/// クラスメンバからプレイヤー情報に音量を設定。
	/// </summary>
	public void Save(){
		// Reads the values back from SoundUtil, so a volume set directly on SoundUtil is saved as
		// well.
		DataBase.Instance._PlayerInfo.bgm_volume = GetBGMVolume ();
		DataBase.Instance._PlayerInfo.se_volume = GetSEVolume ();
		DataBase.Instance._PlayerInfo.voice_volume = GetVoiceVolume ();
		DataBase.Instance.SavePlayerInfo ();
	}

	/// <summary>
	/// Maps block colour types to the character index used in voice keys. The mapping is not
	/// sequential: CHAR_105 gives 6 and CHAR_121 gives 5. Any type not listed falls back to 1.
	/// </summary>
	int ChangeColorTypeToCharaIndex(Block.COLOR_TYPE type){
		int charaIndex = 1;
		if (type == Block.COLOR_TYPE.CHAR_101) {
			charaIndex = 1;
		} else if (type == Block.COLOR_TYPE.CHAR_102) {
			charaIndex = 2;
		} else if (type == Block.COLOR_TYPE.CHAR_103) {
			charaIndex = 3;
		} else if (type == Block.COLOR_TYPE.CHAR_104) {
			charaIndex = 4;
		} else if (type == Block.COLOR_TYPE.CHAR_105) {
			charaIndex = 6;
		} else if (type == Block.COLOR_TYPE.CHAR_106) {
			charaIndex = 8;
		} else if (type == Block.COLOR_TYPE.CHAR_121) {
			charaIndex = 5;
		} else if (type == Block.COLOR_TYPE.CHAR_122) {
			charaIndex = 7;
		} else if (type == Block.COLOR_TYPE.CHAR_123) {
			charaIndex = 9;
		}
		return charaIndex;
	}

	//スタートボイス
	public void PlayStartVoice(Block.COLOR_TYPE type){
		int charaIndex = ChangeColorTypeToCharaIndex (type);
		// Builds the same key format as the constructor loop, e.g. CHAR_102 gives index 2 and the
		// key v_start/02/01.
		string strVoiceKey = string.Format("v_start/{0:D2}/01", charaIndex);
		PlayVoice (strVoiceKey);
	}

	//終了ボイス
	public void PlayEndVoice(Block.COLOR_TYPE type){
		int charaIndex = ChangeColorTypeToCharaIndex (type);
		string strVoiceKey = string.Format("v_end/{0:D2}/01", charaIndex);
		PlayVoice (strVoiceKey);
	}

	//スキルボイス
	//書式: スキルボイス/キャラ番号2桁/ボイス番号2桁
	public void PlaySkillVoice(Block.COLOR_TYPE type, int selectIndex){
		Debug.Log (string.Format("スキルボイス再生:{0} 選択されたボイス:{1}", type, selectIndex));
		int charaIndex = ChangeColorTypeToCharaIndex (type);
		int voiceIndex = selectIndex;
		// selectIndex is used as given, so it must be 1 to 15 to match a registered key. CHAR_121
		// with selectIndex 3 yields v_skill/05/03.
		string strVoiceKey = string.Format("v_skill/{0:D2}/{1:D2}", charaIndex, voiceIndex);
		PlayVoice (strVoiceKey);
	}

	//フィーバータイムボイス
	public void PlayFiverVoice(Block.COLOR_TYPE type){
		int charaIndex = ChangeColorTypeToCharaIndex (type);
		string strVoiceKey = string.Format("v_fiver/{0:D2}/01", charaIndex);
		PlayVoice (strVoiceKey);
	}

	//コンティニューボイス
	public void PlayContinueVoice(Block.COLOR_TYPE type){
		int charaIndex = ChangeColorTypeToCharaIndex (type);
		string strVoiceKey = string.Format("v_continue/{0:D2}/01", charaIndex);
		PlayVoice (strVoiceKey);
	}

	//敵消滅ボイス
	public void PlayEnemyDeathVoice(){
		string strVoiceKey = string.Format("v_enemy_death/{0:D2}", 1);
		PlayVoice (strVoiceKey);
	}

	//煽りボイス
	//書式: 煽りボイス/キャラ番号2桁/ボイス番号2桁
	public void PlayAoriVoice(Block.COLOR_TYPE type, int selectIndex){
		Debug.Log (string.Format("煽りボイス再生:{0} 選択されたボイス:{1}", type, selectIndex));
		int charaIndex = ChangeColorTypeToCharaIndex (type);
		int voiceIndex = selectIndex;
		// selectIndex must be 1 to 3 to match a registered key. CHAR_123 with 2 yields
		// v_aori/09/02.
		string strVoiceKey = string.Format("v_aori/{0:D2}/{1:D2}", charaIndex, voiceIndex);
		PlayVoice (strVoiceKey);
	}

	//社名コール
	public void PlayCompanyVoice(){
		// The int overload of Random.Range excludes its maximum, so this picks 1 to 10, matching
		// the ten registered company-call keys.
		int charaIndex = UnityEngine.Random.Range (1, 11);
		string strVoiceKey = string.Format("v_company/{0:D2}/01", charaIndex);
		PlayVoice (strVoiceKey);
	}

	//タイトルコール
	public void PlayTitleVoice(){
		int charaIndex = UnityEngine.Random.Range (1, 11);
		string strVoiceKey = string.Format("v_title/{0:D2}/01", charaIndex);
		PlayVoice (strVoiceKey);
	}

}
