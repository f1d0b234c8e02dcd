/*
 * Runs one round of a falling-block puzzle as a per-frame state machine: Update calls TapCheck,
 * UpdateState, UpdateLogic and DrawUpdate in that order. The current state is held in step, and a
 * requested change is held in next_step until the end of UpdateState applies it and zeroes
 * step_timer. Tapping a normal block marks it to vanish, after which the grid falls, is rescanned
 * for chains deleted one color at a time, refilled when few blocks remain, and returns to IDLE.
 * Tapping a character block hands off to the Skill component, which reports back through the recv_
 * methods. Score is staged in add_score and committed by AddScoreApply, and time goes through
 * TimerControl. After time runs out, control passes through continue, last bonus, game over and a
 * chain of result dialogs whose callbacks advance step.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;  // UI用
using System.Collections.Generic;

public class MainControl : MonoBehaviour
{
	public BlockControl block_control;						// ブロック管理コントロール
	public GameObject	objWork;							// ブロック削除アニメ用のワークビルボード
	public CutinControl cutin_control;						// カットイン管理コントロール
	public GameObject	objDebugGUI;						// デバッグ用GUI
	/// <summary>
	/// Fetched with GetComponent in Init, which also gives it this object as its control, so it
	/// must not be used before Init runs.
	/// </summary>
	private TimerControl timer_control;						// タイマー増減コントロール

	private bool  bCountDown; // カウントダウン
	/// <summary>
	/// Set by recv_TimeOver and cleared by Clear and AdMovieEnd; the state machine itself detects
	/// the end of time by reading timer_control.GetCurrentTime in the IDLE case.
	/// </summary>
	private bool  bTimeOver;

	/// <summary>
	/// Bonus seconds gathered inside AddChain; it is passed to AddTimeApply and reset to 0 in the
	/// same call, so it never carries over between chain steps.
	/// </summary>
	private float add_time;
	public  ScoreControl score_control;						// スコア管理コントロール
	/// <summary>
	/// Score staged by AddScore, AddCharaScore and AddEnemyScore. AddScoreApply commits it and
	/// zeroes it, and CheckAllBlockInfo calls AddScoreApply every frame, so anything staged is
	/// committed within one frame.
	/// </summary>
	private int  add_score;
	/// <summary>
	/// Score gathered from one tap until play returns to IDLE; AoriVoice uses it to pick a cheer
	/// voice tier, and it is reset on each entry to IDLE.
	/// </summary>
	private int  aori_score;

	/// <summary>
	/// Added as a component in Init and wired to the block, cutin and main controls there;
	/// skill_execute forwards character-block taps to it.
	/// </summary>
	private Skill skill;

	/// <summary>
	/// While true, a finished FALL goes to RENSA_CHECK_SKILL_SLANT instead of RENSA_CHECK, so the
	/// diagonal connect check is used.
	/// </summary>
	private bool bRensaCheckRule_Slant;
	/// <summary>
	/// While true, a RENSA_CHECK that finds nothing to delete tries the diagonal check again, up to
	/// the limit kept by notDeleteCount.
	/// </summary>
	private bool bSkillSlantEnable;
	/// <summary>
	/// Counts diagonal passes that found nothing; once it reaches 3, RENSA_CHECK turns slant mode
	/// off. recv_Skill_Slant starts it at 0.
	/// </summary>
	private int  notDeleteCount;

	public GameMessageControl gamemsg_control;				// ゲームメッセージ表示

	public CutinEffectControl cutin_fx_control;				// カットイン処理用

	public GameObject objGameMsgParent;						// ゲームメッセージのParentオブジェクト

	public GameObject objEffect_GameStart;					// ゲームメッセージのParentオブジェクト
	public GameObject objEffect_GameEnd;					// ゲームメッセージのParentオブジェクト
	public GameObject objEffect_TimeAdd;					// ゲームメッセージのParentオブジェクト
	public GameObject objEffect_ChainIngame;				// ゲームメッセージのParentオブジェクト

	/// <summary>
	/// Per-color block count for the visible rows, indexed by (int)Block.COLOR_TYPE. Clear sizes it
	/// for normal plus character colors, and CheckAllBlockInfo rebuilds it every frame. It is
	/// passed on to the Skill component.
	/// </summary>
	public int[] existColorType;							// 存在カラータイプ

	[SerializeField] private Button pauseButton;			// ゲーム一時停止用ボタン

	private bool toggle_checked = false;					// トグルボタンの状態用

	[SerializeField] private Text totalBlockNumText;		// ステージ上のマストータル
	/// <summary>
	/// Blocks in rows 0 to BLOCK_NUM_Y-1, recounted each frame; BLOCK_ADD_CHECK compares it with
	/// ADD_BLOCK_BORDER_NUM to decide on a refill.
	/// </summary>
	private int  total_block_num;							// ステージ上のマストータル

	[SerializeField] private Text deleteNumText;			// 削除数
	/// <summary>
	/// Blocks removed in the current chain step. AddChain turns it into bonus time and score and
	/// then resets it to 0.
	/// </summary>
	private int  delete_num;								// 削除数

	/// <summary>
	/// Keeps the last delete count after AddChain zeroes delete_num, so the display and
	/// max_delete_num still see it.
	/// </summary>
	private int  debug_delete_num;							// 削除数

	[SerializeField] private Text maxDeleteNumText;			// 最大同時削除数
	private int  max_delete_num;							// 最大同時削除数

	[SerializeField] private Text chainNumText;				// 連鎖数
	/// <summary>
	/// Chain depth of the current sequence; AddChain(false) raises it, and it multiplies the base
	/// score in AddChain.
	/// </summary>
	private int  chain_num;									// 連鎖数

	[SerializeField] private Text maxChainNumText;			// 最大連鎖数
	private int  max_chain_num;								// 最大連鎖数

	[SerializeField] private Text stateText;				// 状態表示

	[SerializeField] private Button restartButton;			// リスタートボタン
	[SerializeField] private Button shuffleButton;			// シャッフルボタン

	[SerializeField] private Button skillButton;			// スキルボタン
	/// <summary>
	/// Debug selector cycling 0 to 9. When USE_DEBUG is on and it is not 0, TapCheck_Inner turns
	/// the tapped block into the matching character and fires its skill.
	/// </summary>
	int skillButtonCnt;										// スキルボタン用カウント

	[SerializeField] private GameObject	objMainCamera;		// ブロック削除のカメラ揺らし用

	[SerializeField] private Button startButton;			// カウントダウン開始ボタン

	[SerializeField] private Button stopButton;				// カウントダウン一時停止ボタン

	[SerializeField] private Button addTimeButton;			// 3秒加算ボタン

	[SerializeField] private Button subTimeButton;			// 3秒減算ボタン

	[SerializeField] private Button initButtonDebug;		// ローカルデータ(PlayerPrefes)クリアボタン

	[SerializeField] private Button endButton;				// 終了、ロビーへ戻るボタン

	[SerializeField] private Button cutinButton;			// ゲーム中にカットインを出せるボタン

	[SerializeField] private Button addPLButton;			// PlayerLevelを+1するボタン
	[SerializeField] private Button subPLButton;			// PlayerLevelを-1するボタン

	/// <summary>
	/// The numeric values matter as well as the names: OnApplicationPause uses the ordering to tell
	/// play in progress (IDLE up to just before TIME_OVER) from the opening and ending states.
	/// </summary>
	public enum STEP {
		NONE 				= -1,
		INIT 				= 0,
		START_COUNTDOWN 	= 1,	// ゲーム開始前のカウントダウン中
		START				= 2,	// ゲーム開始直後(タップ出来るまでの1~2秒の猶予)
		FIRST_TAP   		= 3,	// ゲーム開始、スタートカウントダウンと同時に入る最初の1回のタップ待ち状態
		IDLE 				= 4,	// ゲーム中 タップ待ち
		VANISHING 			= 5,	// タップした後のマスの削除待ち演出中
		RENSA_VANISHING		= 6,	// 連鎖マスの削除待ち演出中
		FALL 				= 7,	// ゲーム中 重力によるプロック落し中
		RENSA_CHECK_ONE		= 8,	// タップ1回の削除が終わり、連鎖するかチェック中
		RENSA_CHECK			= 9,	// ゲーム中 連鎖するかチェック中
		RENSA_DELETE_CHECK	= 10,	// 次のカラーチェック
		RENSA_DELETE_EXEC	= 11,	// 再走査後の連鎖削除実行 1つずつ色ごと 時間差で消える
		BLOCK_ADD_CHECK		= 12,	// ブロック追加投入チェック
		BLOCK_ADD			= 13,	// プロック追加投入
		BONUS_CHECK			= 14,	// タイム、スコア加算チェック
		SKILL_SUFFLE		= 15,	// スキル実行：シャッフル(トランプの切り混ぜ演出開始)
		SKILL_SUFFLE_WAIT	= 16,	// スキル実行：シャッフル(トランプの切り混ぜ演出中)
		SKILL_SUFFLE_END	= 17,	// スキル実行：シャッフル(トランプの切り混ぜ演出終了、シャッフル実施)
		SKILL_CROSS			= 18,	// スキル実行：十字＆横ライン、全消し
		SKILL_CROSS_WAIT	= 19,	// スキル実行：十字＆横ライン、全消し(演出中)
		SKILL_CROSS_END		= 20,	// スキル実行：十字＆横ライン、全消し(演出終了)
		SKILL_PLUS			= 21,	// スキル実行：十字タップ
		SKILL_RANDOM_COLOR_DELETE	= 22,	// スキル実行：ランダム色一掃
		SKILL_RANDOM_COLOR_CHANGE	= 23,	// スキル実行：ランダム色切り替え
		SKILL_BOM			= 24,	// スキル実行：爆発
		SKILL_TIME_BOOST	= 25,	// スキル実行：タイムブースト
		RENSA_CHECK_SKILL_SLANT	= 26,	// スキル実行：斜めラインチェック
		LOGIC_WAIT			= 27,	// スキル実行：データロジック中(一定時間毎にデータ処理を行っている間は入力不可としたい。この状態で止める)
		SHAKING				= 28,	// ゲーム中 揺れて消滅待ち
		VACANT				= 29,	// 未使用
		TIME_OVER			= 30,	// タイムオーバー
		CONTINUE_CHECK		= 31,	// コンティニューチェック
		LASTBONUS_CHECK		= 32,	// ラストボーナスチェック
		GAMEOVER			= 33,	// ゲームオーバー
		CONTINUE_START_COUNTDOWN = 34,	// コンティニュー後開始前のカウントダウン中
		FIVER_TIME_CUTIN	= 35,	// フィーバータイム突入カットイン
		LAST_BONUS_CUTIN	= 36,   // ラストボーナスモードに突入のカットイン
		HIGHSCORE_UPDATE_CHECK = 37,	// ハイスコア更新チェック
		MAX_RENSA_UPDATE_CHECK = 38,	// 最大連鎖数更新チェック
		PLAYER_LEVEL_UPDATE_CHECK = 39,	// プレイヤーレベルアップチェック
		CHARA_UNLOCK_CHECK = 40,		// なかまゲットチェック
		CHARA_LEVEL_UPDATE_CHECK = 41,	// キャラレベルアップチェック
		VOICE_UNLOCK_CHECK = 42,		// 新規ボイス獲得チェック
		RESULT = 43,			// リザルト
		NUM
	}

	/// <summary>
	/// Unity calls this with true when the app goes to the background and with false when it
	/// returns. On return, the pause dialog is opened only while a round is being played, so the
	/// countdown and the end-of-game screens are left alone.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus){
		if(pauseStatus){
			Debug.Log("onPause");
		}else{
			Debug.Log("onResume");

			if(step < STEP.IDLE) return;
			if(step >= STEP.TIME_OVER) return;
			
			ButtonPause();

		}
	}

	/// <summary>
	/// A timeScale of 0 stops deltaTime and every WaitForSeconds in the scene. The camera's iTween
	/// component is disabled as well, so that a running shake stops too.
	/// </summary>
	private void Pause(){
		Time.timeScale = 0;

		Pauser.Pause();

		iTween itween = objMainCamera.GetComponent<iTween>();
		if(itween != null){
			itween.enabled = false;
		}
	}

	/// <summary>
	/// Reverses Pause: restores timeScale, resumes Pauser and re-enables any iTween left on the
	/// camera.
	/// </summary>
	private void Resume(){
		Time.timeScale = 1;
		
		Pauser.Resume();

		iTween itween = objMainCamera.GetComponent<iTween>();
		itween = objMainCamera.GetComponent<iTween>();
		if(itween != null){
			itween.enabled = true;
		}
	}

	private void PauseTimer(){
		timer_control.Pause();
	}
	
	private void ResumeTimer(){
		timer_control.Play();
	}

	private void PlayFiverTime(){
		timer_control.PlayFiverTime();
	}
	
	/// <summary>
	/// Calls TimerControl.PauseFiverTime; the IDLE case uses it when the time reaches zero.
	/// </summary>
	private void ResumeFiverTime(){
		timer_control.PauseFiverTime();
	}

	/// <summary>
	/// Opens the pause dialog and freezes the game. onCancel is replaced each time the dialog
	/// opens, so only this handler closes it and resumes play.
	/// </summary>
	private void ButtonPause(){
	    Debug.Log("一時停止 (ダイアログ)");

		UIManager.DialogTransition(UIGameManager.Dialog.PAUSE, true);

		Pause();

		DialogPause pause = UIManager.objPause.GetComponentInChildren<DialogPause>();
		pause.Init();
		pause.onCancel = () => {
			Debug.Log("DialogPause CANCEL");

			UIManager.DialogTransition(UIGameManager.Dialog.PAUSE, false);

			Resume();
		};

	}

	/**
	 * リスタートボタン押下時処理
	 */
	private void ButtonRestart() { 
	    // Resets the GUI, characters and blocks, and sets the cutin button label from the current
	    // USE_CUTIN value, which names the action the next press will take. Reset then reloads
	    // settings and starts a new round.
	    Debug.Log ("リスタートボタン押下");

		GUIControl.get().Reset();
		CharactorControl.get().Reset();
		block_control.Reset();

		if(GameSetting.USE_CUTIN == false){
            cutinButton.GetComponentInChildren<Text>().text = "Cutin有効";
		}else{
            cutinButton.GetComponentInChildren<Text>().text = "Cutin無効";
		}

		Reset();
	}

	private void ButtonSuffle() { 
	    // Only requests the shuffle state; the request takes effect at the end of the next
	    // UpdateState.
	    Debug.Log ("シャッフルボタン押下");
		next_step = STEP.SKILL_SUFFLE;
	}

	private void ButtonSkill() { 
		// Wraps 9 back to 0; the label shows which character's skill a debug tap will force.
		skillButtonCnt++;
		if(skillButtonCnt > 9) skillButtonCnt = 0;
	    Debug.Log ("スキル切り替え:" + skillButtonCnt);

		if(skillButtonCnt == 0) skillButton.GetComponentInChildren<Text>().text = string.Format("技無し");
		else if(skillButtonCnt == 1) skillButton.GetComponentInChildren<Text>().text = string.Format("一郎太");
		else if(skillButtonCnt == 2) skillButton.GetComponentInChildren<Text>().text = string.Format("麗");
		else if(skillButtonCnt == 3) skillButton.GetComponentInChildren<Text>().text = string.Format("有貴姫");
		else if(skillButtonCnt == 4) skillButton.GetComponentInChildren<Text>().text = string.Format("りよ");
		else if(skillButtonCnt == 5) skillButton.GetComponentInChildren<Text>().text = string.Format("風葉");
		else if(skillButtonCnt == 6) skillButton.GetComponentInChildren<Text>().text = string.Format("沙希");
		else if(skillButtonCnt == 7) skillButton.GetComponentInChildren<Text>().text = string.Format("茂平");
		else if(skillButtonCnt == 8) skillButton.GetComponentInChildren<Text>().text = string.Format("信繁");
		else if(skillButtonCnt == 9) skillButton.GetComponentInChildren<Text>().text = string.Format("紅");
	}

	private void ButtonStart() { 
	    Debug.Log ("カウントダウン開始");

		ResumeTimer();
	}

	private void ButtonStop() { 
	    Debug.Log ("カウントダウン一時停止");

		PauseTimer();
	}

	private void ButtonInitDebug() { 
	    // All PlayerPrefs are deleted first, and player and character info are reloaded from the
	    // now empty storage, so that DataBase does not keep stale values before the restart.
	    Debug.Log ("ローカルデータ(PlayerPrefes)クリア");

		PlayerPrefs.DeleteAll ();
		DataBase.Instance.LoadPlayerInfo();
		DataBase.Instance.LoadCharInfo();
		ButtonRestart();
	}

	private void ButtonEnd() { 
	    Debug.Log ("終了、ロビーへ戻る");

		// Player and character data are saved before the scene changes, so nothing from this round
		// is lost on the way to the lobby.
		DataBase.Instance.SavePlayerInfo();
		DataBase.Instance.SaveCharInfo();

		UIManager.GoToLobby();
	}

	private void ButtonCutin() { 
	    Debug.Log ("カットイン有効/無効");
		// Flips the global cutin setting; the label then names the opposite action.
		if(GameSetting.USE_CUTIN == false){
			GameSetting.USE_CUTIN = true;
            cutinButton.GetComponentInChildren<Text>().text = "Cutin無効";
		}else{
			GameSetting.USE_CUTIN = false;
            cutinButton.GetComponentInChildren<Text>().text = "Cutin有効";
		}
	}

	private void ButtonAddTime() { 
	    Debug.Log ("3秒追加");

		// Forced, so the 3 seconds are added even outside fever time, though not in last bonus
		// mode.
		AddTimeApply(3, true);
	}

	private void ButtonSubTime() { 
	    Debug.Log ("3秒減算");

		SubTimeApply(3);
	}

	/// <summary>
	/// Debug level change, written through SetPlayerLevel_Debug and PlayerControl, followed by a
	/// restart so the new level applies to scoring and lotteries.
	/// </summary>
	private void ButtonAddPL(){
	    Debug.Log ("PlyaerLevel +1");

		int player_level = DataBase.Instance.GetPlayerLevel();
		player_level++;
		DataBase.Instance.SetPlayerLevel_Debug(player_level);
		this.GetComponent<PlayerControl>().SetPlayerLevel(player_level);
		ButtonRestart();
	}
	
	private void ButtonSubPL(){
	    Debug.Log ("PlyaerLevel -1");

		int player_level = DataBase.Instance.GetPlayerLevel();
		player_level--;
		// Keeps the level at least 1: at level 1 the decrement gives 0, which is raised back to 1.
		if(player_level <= 1) player_level = 1;
		DataBase.Instance.SetPlayerLevel_Debug(player_level);
		this.GetComponent<PlayerControl>().SetPlayerLevel(player_level);
		ButtonRestart();
	}

	/// <summary>
	/// Adds time to the timer, showing a popup with the whole seconds. In last bonus mode nothing
	/// is added. Outside fever time only forced calls add anything. 0.1 is added first: a 3-second
	/// request becomes 3.1 and the popup shows (int)3.1 = 3.
	/// </summary>
	private void AddTimeApply(float _add_time, bool bForceAdd = false){

		_add_time += 0.1f;


		if(bLastBonusMode == true){
			//ラストボーナスモード中は一切追加しない
			return;
		}

		if(timer_control.isFiverTime() == false && bForceAdd == false){
			//フィーバータイム中以外はスポットでの追加は行わない
			return;
		}

		// The popup needs a whole second to show: a 0.5 s bonus becomes 0.6, gives (int)0, and is
		// added silently.
		if ((int)_add_time > 0 && objEffect_TimeAdd != null) {
			GameObject obj = Instantiate(objEffect_TimeAdd);
			obj.GetComponent<DigitControl>().SetValue((int)_add_time);
			obj.GetComponentInChildren<AnimEventEnd>().objParent = obj;
			obj.GetComponentInChildren<AnimEventEnd>().bDestroy = true;
			if (objGameMsgParent != null) {
				// Setting transform.parent keeps the world scale, so the local scale is then set
				// back to 1 under the message parent.
				obj.transform.parent = objGameMsgParent.transform;
			}
			obj.transform.localScale = new Vector3(1, 1, 1);
		}

		timer_control.AddTime (_add_time);
	}

	private void SubTimeApply(float _sub_time){

		timer_control.SubTime (_sub_time);
	}

	/// <summary>
	/// Yields three one-second waits, three seconds in total, which stop while timeScale is 0.
	/// </summary>
	IEnumerator CountDown(float sec){
		yield return new WaitForSeconds(1.0f);
		yield return new WaitForSeconds(1.0f);
		yield return new WaitForSeconds(1.0f);
	}

	/*
	 * 熱い声
	 */
	private void AoriVoice(){

		if(aori_score > 0) Debug.Log("1タップ～連鎖終了までの区間獲得スコアの集計:" + aori_score);

		// Thresholds are tested from the highest down, so at most one tier plays; a score below
		// AORI_VOICE_1 plays nothing.
		Block.COLOR_TYPE chara = (Block.COLOR_TYPE)CharactorControl.get().CheerChara;
		if(aori_score >= GameSetting.AORI_VOICE_3){
			Singleton<SoundManager>.instance.PlayAoriVoice (chara, 3);
		}else if(aori_score >= GameSetting.AORI_VOICE_2){
			Singleton<SoundManager>.instance.PlayAoriVoice (chara, 2);
		}else if(aori_score >= GameSetting.AORI_VOICE_1){
			Singleton<SoundManager>.instance.PlayAoriVoice (chara, 1);
		}

	}

	/**
	 * スコア獲得処理(前段階)
	 **/
	private void AddScore(int _add_score){
		// Only stages the points; they reach score_control at the next AddScoreApply.
		add_score += _add_score;
	}

	/**
	 * スコア獲得処理(確定)
	 **/
	private void AddScoreApply(){

		// Fever time doubles whatever is staged: 500 staged becomes 1000 committed.
		if(bFiverTimeStart == true){
			add_score *= 2;
		}


		score_control.AddScore (add_score);
		// The committed amount also feeds aori_score, and add_score is zeroed, so a repeat call
		// with nothing staged commits 0.
		aori_score += add_score;
		add_score = 0;
	}

	/// <summary>
	/// Score for firing a character block. CHAR_101 uses the player level and every other character
	/// its own level. The base is (level-1)*20+1000, multiplied by a newly drawn voice multiplier:
	/// level 6 gives 1100, and a multiplier of 3 makes it 3300.
	/// </summary>
	private void AddCharaScore(int char_type){
		int level = DataBase.Instance.GetPlayerLevel();
		if(char_type != (int)Block.COLOR_TYPE.CHAR_101){
			level = DataBase.Instance.GetCharaLevel(char_type);
		}
		int calc_score = (level - 1) * 20 + 1000;
		float voice_bonus = VoiceLottery(char_type);

		// Overwrites add_score instead of adding to it; any points staged before are replaced, not
		// committed.
		add_score = (int)(calc_score * voice_bonus);

		Debug.Log(string.Format("キャラマススコア level:{0}, calc_score:{1} voice_bonus:{2} result_add_score:{3}",
		                        level,
		                        calc_score,
		                        voice_bonus,
		                        add_score));
        

		AddScoreApply();
	}
	
	/**
	 * 連鎖処理
	 * @arg bTap bool true:スキル、1タップ時の処理
	 **/
	void AddChain(bool bTap){

		// Only chain steps (bTap false) raise the count. Tap callers set chain_num first:
		// TapCheck_Inner sets 0, which skips the time and score block below, and the skill
		// callbacks set 1, which scores once at multiplier 1.
		if(bTap == false){
			chain_num++;
		}

		// The chain popup appears only from the second chain upward.
		if(chain_num >= 2 && objEffect_ChainIngame != null){
			GameObject obj = Instantiate(objEffect_ChainIngame);
			obj.GetComponent<DigitControl>().SetValue(chain_num);
			obj.GetComponentInChildren<AnimEventEnd>().objParent = obj;
			obj.GetComponentInChildren<AnimEventEnd>().bDestroy = true;
			if (objGameMsgParent != null) {
				obj.transform.parent = objGameMsgParent.transform;
			}
			obj.transform.localScale = new Vector3(1, 1, 1);
		}


		if(chain_num > 0){
			// Bonus time is delete_num * ADD_BONUS_TIME. AddTimeApply is called without force, so
			// it only lands during fever time.
			add_time += delete_num * GameSetting.ADD_BONUS_TIME;
			AddTimeApply (add_time);
			Debug.Log(string.Format( "タイム加算:{0} 連鎖数:{1} 削除数:{2} x {3}", add_time, chain_num, delete_num, GameSetting.ADD_BONUS_TIME));
			add_time = 0;
			
			// Score is the base table value for the delete count times the chain depth: 4 blocks
			// at chain 3 gives GetBaseScoreTable(4) * 3.
			AddScore (DataBase.Instance.GetBaseScoreTable(delete_num) * chain_num);
			AddScoreApply();
			Debug.Log(string.Format( "スコア加算:{0} 削除数:{1} 削除数に応じた基本得点:{2} x 連鎖数:{3}", DataBase.Instance.GetBaseScoreTable(delete_num) * chain_num, delete_num, DataBase.Instance.GetBaseScoreTable(delete_num), chain_num));
		}

		// The count is copied before it is zeroed, so the display and max_delete_num still see the
		// last step.
		debug_delete_num = delete_num;
		delete_num = 0;
	}

	/// <summary>
	/// Enemy defeat score: type 0 gives (level-1)*500+1000 and any other type gives
	/// (level-1)*100+1000, so level 3 yields 2000 or 1200. It replaces the staged score and is
	/// committed at once.
	/// </summary>
	public void AddEnemyScore(int enemyType = 0){
		if(enemyType == 0){
			add_score = (DataBase.Instance.GetPlayerLevel() - 1) * 500 + 1000;
		}else{
			add_score = (DataBase.Instance.GetPlayerLevel() - 1) * 100 + 1000;
		}

		Debug.Log(string.Format("AddEnemyScore enemyType:{0} add_score:{1} player_level:{2}",
		                        enemyType,
		                        add_score,
		                        DataBase.Instance.GetPlayerLevel()));

		AddScoreApply();
	}
	
	/// <summary>
	/// Voice state for one character in this round: the voice number drawn (1 to 15), its score
	/// multiplier, and whether a voice was played (bUsed), which CheckGameClearBonus reads to
	/// unlock voices.
	/// </summary>
	public class CharaVoiceData{
		public int chara_id;
		public int select_index;
		public float selectMag;
		public bool bUsed = false;
		public int voice_resource;
		public CharaVoiceData(){	}
	};
	private List<CharaVoiceData> _listCharaVoiceData = new List<CharaVoiceData>();
	/// <summary>
	/// Builds one entry for each of the nine character ids with an initial draw and bUsed false.
	/// GameStart calls it every round, so flags from the last round do not carry over.
	/// </summary>
	private void InitCharaVoiceData(){
		Debug.Log("InitCharaVoiceData");
		if(_listCharaVoiceData == null) _listCharaVoiceData = new List<CharaVoiceData>();
		else _listCharaVoiceData.Clear();
		
		int[] charIds = {
			(int)Block.COLOR_TYPE.CHAR_101,
			(int)Block.COLOR_TYPE.CHAR_102,
			(int)Block.COLOR_TYPE.CHAR_103,
			(int)Block.COLOR_TYPE.CHAR_104,
			(int)Block.COLOR_TYPE.CHAR_105,
			(int)Block.COLOR_TYPE.CHAR_106,
			(int)Block.COLOR_TYPE.CHAR_121,
			(int)Block.COLOR_TYPE.CHAR_122,
			(int)Block.COLOR_TYPE.CHAR_123
		};
		
		for(int i = 0; i < charIds.Length; i++){
			CharaVoiceData cvd = new CharaVoiceData();
			cvd.chara_id = charIds[i];
			cvd.select_index = GetSelectVoiceIndex(cvd.chara_id);
			cvd.selectMag = GetVoiceSelectMag(cvd.chara_id, cvd.select_index);
			cvd.bUsed = false;
			cvd.voice_resource = 0;
			
			_listCharaVoiceData.Add(cvd);
		}
	}
	
	/// <summary>
	/// Returns a voice number from 1 to 15, picked by ProbabilityCalclator.DetermineFromDict from
	/// weights that DataBase.GetVoiceProbability gives for the character's level.
	/// </summary>
	private int GetSelectVoiceIndex(int char_type){
		int charaLv = DataBase.Instance.GetCharaLevel(char_type);
		Dictionary<int, float> dict = new Dictionary<int, float>();
		// Builds weights for the 15 voices, 1 to 15, from the character's level, and draws one
		// of them.
		for(int i = 1; i <= 15; i++){
			float percent = DataBase.Instance.GetVoiceProbability(charaLv, i);
			dict.Add(i, percent);
		}
		
		int index = ProbabilityCalclator.DetermineFromDict<int>(dict);
		
		return index;
	}
	
	/// <summary>
	/// Maps voice number to score multiplier: 1 to 10 map to themselves, then 11 gives 12, 13 gives
	/// 16 and 15 gives 20. select_index must be 1 to 15, because the table is read at
	/// select_index-1.
	/// </summary>
	private float GetVoiceSelectMag(int char_type, int select_index){
		float ret = 1;
		int[] voice_mag = {1,2,3,4,5,6,7,8,9,10,12,14,16,18,20};
		ret = voice_mag[select_index - 1];
		
		return ret;
	}

	/// <summary>
	/// Draws a new voice for the character, records it, plays it and returns its multiplier. It
	/// returns 1 when char_type is not one of the nine ids. A later draw overwrites the earlier
	/// one, so only the last voice per character is checked for unlocks at the end.
	/// </summary>
	private float VoiceLottery(int char_type){
		float ret = 1;

		foreach(CharaVoiceData cvd in _listCharaVoiceData){
			if(cvd.chara_id == char_type){
				cvd.bUsed = true;

				int select_index = GetSelectVoiceIndex(char_type);
				ret = GetVoiceSelectMag(char_type, select_index);
				cvd.select_index = select_index;
				cvd.selectMag = ret;

				Debug.Log(string.Format("キャラ:{0} 選択されたボイス:{1} 倍率:{2}",
				                        (Block.COLOR_TYPE)cvd.chara_id,
				                        select_index,
				                        cvd.selectMag));

				//ボイス再生
				Singleton<SoundManager>.instance.PlaySkillVoice((Block.COLOR_TYPE)cvd.chara_id, select_index);

				break;
			}
		}

		return ret;
	}

	/*
	 * コンティニュー可能なのかチェックする
	 * 
	 */
	private bool isContinue(){

		// Decides whether a continue is offered. At most one continue is allowed per round,
		// because bContinued is set whenever this returns true, and none is offered while ads are
		// offline. Otherwise either rule below is enough.
		Debug.Log(string.Format("今回のスコア:{0} ハイスコア:{1} プレイヤーレベル:{2}",
		                        score_control.GetTotalScore(),
		                        DataBase.Instance._PlayerInfo.high_score,
		                        DataBase.Instance.GetPlayerLevel()));
		
		int param1 = GameSetting.CONTINUE_JUDGE_N1;
		int param2 = GameSetting.CONTINUE_JUDGE_N2;
		int param3 = GameSetting.CONTINUE_JUDGE_N3;
		
		Debug.Log(string.Format("ノーコンプレイ数:{0} PARAM1:{1} PARAM2:{2} PARAM3:{3}",
		                        DataBase.Instance._PlayerInfo.nocontinue_play_count, param1, param2, param3));		

		
		//コンティニュー可能回数をオーバーキャパしていたらそこで否定を返す
		if(bContinued == true) return false;
	
		if(AdOperator.CheckUAdsSoldOut() == AdOperator.UAdsStatus.OFFLINE) return false;

		//前回のハイスコアの半分以上なら無条件にコンティニュー可能
		if(score_control.GetTotalScore() > 0 && score_control.GetTotalScore() >= DataBase.Instance._PlayerInfo.high_score / 2){
			Debug.Log("コンティニュー可能チェック：ハイスコアの半分以上を達成");
			bContinued = true;
			return true;
		}

		int npc = DataBase.Instance._PlayerInfo.nocontinue_play_count;
		if(npc >= 10) npc = 10;
		Debug.Log(string.Format("コンティニュー可能チェック：プレイヤーレベルによる条件 GetTotalScore:{0} AAA:{1}",
		                        score_control.GetTotalScore(),
		                        (param1 - DataBase.Instance._PlayerInfo.nocontinue_play_count * param2 + DataBase.Instance.GetPlayerLevel() * param3)));
		
		//ノーコンティニューゲームカウントが多くなるとハードルが下がり、プレイヤーレベルが高くなるとハードルが上がる
		if(score_control.GetTotalScore() >= 
			(param1 - DataBase.Instance._PlayerInfo.nocontinue_play_count * param3 + DataBase.Instance.GetPlayerLevel() * param2)){
			Debug.Log("コンティニュー可能チェック：プレイヤーレベルによる条件を達成");
			bContinued = true;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Taking a continue zeroes the no-continue count and saves it. The ad-end callback is set
	/// before the ad is shown, and it resumes the game whatever end state is reported.
	/// </summary>
	private void Continue(){
		DataBase.Instance._PlayerInfo.nocontinue_play_count = 0;
		DataBase.Instance.SavePlayerInfo();
		Debug.Log("ノーコンティニューゲームカウント更新:" + DataBase.Instance._PlayerInfo.nocontinue_play_count);
		
		AdOperator.onUAdsEnd = state => {
			Debug.Log("UnityAds 動画広告終了 state:" + state);
			
			AdMovieEnd();
		};
		AdOperator.ShowUnityAds();
	}
	
	/// <summary>
	/// Restores play after the ad. Time-over and slant state are cleared, the timer is paused, and
	/// CONTINUE_ADD_TIME + 0.8 is force-added (another 0.1 inside AddTimeApply). The countdown
	/// state's effect callback restarts the timer.
	/// </summary>
	private void AdMovieEnd(){
		bTimeOver = false;
		bRensaCheckRule_Slant = false;
		bSkillSlantEnable = false;	// 好きにロイヤルロードを作って良い
		notDeleteCount = 0;

		PauseTimer();
		AddTimeApply(GameSetting.CONTINUE_ADD_TIME + 0.8f, true);		

		next_step = STEP.CONTINUE_START_COUNTDOWN;
	}
	
	/// <summary>
	/// With no hearts left, watching an ad grants one heart and returns to the lobby, not to a new
	/// round.
	/// </summary>
	private void NoLife(){
		AdOperator.onUAdsEnd = state => {
			Debug.Log("UnityAds 動画広告終了 state:" + state);
			
			AdMovieEndfromNoLife();
		};
		AdOperator.ShowUnityAds();
	}
	
	private void AdMovieEndfromNoLife(){
		HartAddTimer.AddHart(1);

		UIManager.GoToLobby();

	}



	/// <summary>
	/// One-time setup: settings and CSV data are loaded before anything reads them. Button
	/// listeners are attached here only, so a restart through Reset does not duplicate them. The
	/// controllers get this object before GameStart starts the first round.
	/// </summary>
	void Init(){
		//ステップ設定
        step = STEP.INIT;
		next_step = step;
		
		GameSetting.LoadSetting();
		DataBase.Instance.LoadCSV ();

		if (GameSetting.USE_DEBUG == true) {
			objDebugGUI.SetActive(true);
		} else {
			objDebugGUI.SetActive(false);
		}

		Singleton<SoundManager>.instance.Load ();

		if(GameSetting.USE_DEBUG == true){
			this.gameObject.AddComponent<Prirerex.DebugGUIFPS2>();
		}

		// ポーズボタンをアタッチ
		pauseButton.onClick.AddListener(() => { ButtonPause(); });
		// リスタートボタン
		restartButton.onClick.AddListener(() => { ButtonRestart(); });
		// シャッフルボタン
		shuffleButton.onClick.AddListener(() => { ButtonSuffle(); });
		// スキルボタン
		skillButton.onClick.AddListener(() => { ButtonSkill(); });
		// カウントダウン開始ボタン
		startButton.onClick.AddListener(() => { ButtonStart(); });
		// カウントダウン一時停止ボタン
		stopButton.onClick.AddListener(() => { ButtonStop(); });
		// 3秒加算ボタン
		addTimeButton.onClick.AddListener(() => { ButtonAddTime(); });
		// 3秒減算ボタン
		subTimeButton.onClick.AddListener(() => { ButtonSubTime(); });
		// ローカルデータ(PlayerPrefes)クリアボタン
		initButtonDebug.onClick.AddListener(() => { ButtonInitDebug(); });
		// 終了、ロビーへ戻るボタン
		endButton.onClick.AddListener(() => { ButtonEnd(); });
		// ゲーム中にカットインを出すボタン処理
		cutinButton.onClick.AddListener(() => { ButtonCutin(); });
		// PlayerLevelを+1するボタン
		addPLButton.onClick.AddListener(() => { ButtonAddPL(); });
		// PlayerLevelを-1するボタン
		subPLButton.onClick.AddListener(() => { ButtonSubPL(); });
		
		//タイマー
		this.timer_control = GetComponent<TimerControl>();
		// Gives the timer a link back to this control; TimerControl uses the field, and it must be
		// set before the first ManualUpdate.
		this.timer_control.control = this;

		block_control.Init (this);						// ゲームステージ管理コントロール初期化

		cutin_control.Init (this);						// カットイン管理コントロール初期化

		gamemsg_control.Init(this);						// ゲームメッセージ表示

		// Skill is added at runtime and wired to the same block, control and cutin objects this
		// class uses.
		skill = this.gameObject.AddComponent<Skill>();
		skill.block_control = block_control;
		skill.control = this;
		skill.cutin_control = cutin_control;
		
		GameStart();

	}

	/// <summary>
	/// Resets per-round counters and flags, fever and last bonus state, the result lists and
	/// character state. existColorType is allocated here, so CheckAllBlockInfo must not run before
	/// the first Clear.
	/// </summary>
	void Clear(){

		this.total_block_num = 0;
		this.delete_num = 0;
		this.debug_delete_num = 0;
		this.max_delete_num = 0;
		this.chain_num = 0;
		this.max_chain_num = 0;
		this.add_time = 0;
		this.add_score = 0;
		this.aori_score = 0;
		this.bTimeOver = false;
		bRensaCheckRule_Slant = false;
		bSkillSlantEnable = false;	// 好きにロイヤルロードを作って良い
		notDeleteCount = 0;

		this.existColorType = new int[Block.NORMAL_COLOR_NUM + Block.CHARA_COLOR_NUM];
		
		this.GetComponent<PlayerControl>().SetPlayerLevel(DataBase.Instance.GetPlayerLevel());


		bLastBonusCheck = false;
		bLastBonusMode = false;
		bLastBonusCutinPlayed = false;
		bContinued = false;
		bFiverTime = false;
		bFiverTimeStart = false;
		bFiverTimeCountDown = false;

		Clear_CheckGameClearBonus();
		CharactorControl.get().Reset();

	}

	/**
	 * ゲーム開始時処理
	 */
	void GameStart() { 

        // Order matters: voice data is drawn, then Clear resets CharactorControl, and only then
        // are the sortie characters chosen. Blocks, score and timer are reset after that.
        Singleton<SoundManager>.instance.PlayBGM("bgm02");

		this.InitCharaVoiceData();

		Clear();

        CharactorControl.get().SelectSortieCharactor();	// メインフィールドへ出撃するキャラを選抜する

		block_control.ReadyGame ();
		score_control.Reset();
		timer_control.Reset ();


		// step and next_step are set to the same state, so on the next frame UpdateState runs the
		// entry case for it; START_COUNTDOWN plays its opening effect that way.
		if (GameSetting.START_COUNTDOWN_CHECK == true) {
			step = STEP.START_COUNTDOWN;
		} else {
			step = STEP.FIRST_TAP;
		}
		next_step = step;

		//プレイ回数更新
		DataBase.Instance._PlayerInfo.play_count++;
		// The play count is raised and saved on every start, restarts included.
		DataBase.Instance.SavePlayerInfo();
	}

	/**
	 * ゲームリセット処理
	 * ゲーム途中からのリスタート用
	 */
	void Reset() { 
		//ゲームステージ再構築
		GameSetting.LoadSetting();
		// Reloads settings, data and sounds but does not re-run Init, so listeners and the Skill
		// component stay as they were.
		DataBase.Instance.LoadCSV ();

		if (GameSetting.USE_DEBUG == true) {
			objDebugGUI.SetActive(true);
		} else {
			objDebugGUI.SetActive(false);
		}

		Singleton<SoundManager>.instance.Load ();

		GameStart ();
	}

	// Use this for initialization
	void Start () {
		// Unity calls Start once before the first Update, and Update does nothing while step is
		// INIT, so no frame logic runs before Init.
		Init ();
	}

    
	public STEP step;
    /// <summary>
    /// Seconds since the last applied transition; it is zeroed at the end of UpdateState and is
    /// also the fall time used by CalcFallVelocity.
    /// </summary>
    public float step_timer;

	/// <summary>
	/// Set in LASTBONUS_CHECK. The next IDLE frame then turns on bLastBonusMode, which makes
	/// UpdateLogic fire skills automatically and AddTimeApply refuse time.
	/// </summary>
	private bool bLastBonusCheck;
	public bool bLastBonusMode;
	private bool bLastBonusCutinPlayed;

	private bool	bContinued;	// コンティニューしたかどうか

	/// <summary>
	/// Raised by recv_FiverTime and consumed by Update on the first IDLE frame, so fever entered
	/// during a chain waits until play is idle.
	/// </summary>
	private bool	bFiverTime;	// フィーバータイム突入
	/// <summary>
	/// Once set, AddScoreApply doubles every commit for the rest of the round.
	/// </summary>
	private bool 	bFiverTimeStart;	// フィーバータイム開始
	/// <summary>
	/// Makes recv_FiverTimeCountDown play its effect only once per round.
	/// </summary>
	private bool 	bFiverTimeCountDown;	// フィーバータイムのカウントダウン演出の実行

	/// <summary>
	/// NONE means no transition is pending; any other value is applied at the end of UpdateState.
	/// </summary>
	public STEP next_step = STEP.NONE;	// ステート遷移用

	[SerializeField] private UIGameManager UIManager;		// 画面遷移の管理を行っている
	[SerializeField] private Button dialogGoBackButton;		// 戻る
	[SerializeField] private Button dialogEndButton;		// 終了ダイアログ表示

	

	// Update is called once per frame
	void Update () {

		// Skipped until Init has moved step off INIT.
		if(step == STEP.INIT) return;

		// The timer is ticked by this class instead of its own Update, so it advances in step with
		// the state machine.
		timer_control.ManualUpdate ();

		//ゲーム進行中にフィーバータイムに突入していたら
		//１フレーム目で検知したい
		if(bFiverTime == true && step == STEP.IDLE){
			bFiverTime = false;
			bFiverTimeStart = true;
			// Both fields are set so that UpdateState runs the FIVER_TIME_CUTIN entry case in this
			// same frame.
			step = STEP.FIVER_TIME_CUTIN;

			next_step = STEP.FIVER_TIME_CUTIN;

			Debug.Log("bbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb");
		}

		// Input is read first, so a tap's next_step is applied by UpdateState in the same frame,
		// and UpdateLogic then works on the new state.
		TapCheck ();
		UpdateState ();
		UpdateLogic ();
		DrawUpdate ();

	}
	
	private void TapCheck(){
		// Taps count only while waiting for input and only while time remains.
		if(step != STEP.IDLE && step != STEP.FIRST_TAP) return;
		if(timer_control.GetCurrentTime() <= 0) return;	// タイムアップしていたら実施しない
		
		// マストリプルのテスト用オートタップ
		if (GameSetting.AUTO_MASU_TAP == true) {
			int check = 0;
			
			int x;
			int y;
			while(true){
				
				if(check ++ > 200){
					return;
				}
				
				x = Random.Range (0, GameSetting.BLOCK_NUM_X);
				y = Random.Range (0, GameSetting.BLOCK_NUM_Y);
				
				
				if (block_control.blocks [x, y] != null) {
					TapCheck_Inner (block_control.blocks [x, y]);
					return;
				}
			}
		}
		// マウスオンクリックイベント処理(とりあえず軽く書いてみた)
		if (Input.GetMouseButtonDown (0) && step == STEP.IDLE) {
			//クリック位置検出方法2
			Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint (Input.mousePosition); //画面の座標をUnity内の座標に変換
			Collider2D c2d = Physics2D.OverlapPoint (pos); //pos座標にCollider2Dがあったらそれを取り出す
			
			if (c2d != null) { //nullじゃなかったら
				GameObject obj = c2d.transform.gameObject; //Gameobjectを取り出す
				
				Block block = obj.GetComponent<Block>();
				
				TapCheck_Inner(block);
			}
			
		}
	}

	/// <summary>
	/// Handles a tapped block. next_step becomes LOGIC_WAIT at once, and TapCheck ignores input
	/// outside IDLE and FIRST_TAP, so further taps are ignored until the move resolves. Character
	/// blocks go to skills, enemy blocks return to IDLE, and normal blocks start a delete.
	/// </summary>
	private void TapCheck_Inner(Block block){

		string log = string.Format("HIT(x,y)=({0},{1}) STEP:{2}", block.place.x, block.place.y, block.step);
		Debug.Log(log);

		Singleton<SoundManager>.instance.PlaySE ("se109");
        
		next_step = STEP.LOGIC_WAIT;

		if (GameSetting.USE_DEBUG == true) {
			// 強制的にスキルを発動させる
			delete_num = 0;
			debug_delete_num = 0;
			chain_num = 0;
			if(skillButtonCnt != 0){
				// Debug override: the tapped block becomes the character selected by
				// skillButtonCnt, and that skill fires in place of the normal tap.
				if(skillButtonCnt == 1){
					block.SetColorType(Block.COLOR_TYPE.CHAR_101);
				}else if(skillButtonCnt == 2){
					block.SetColorType(Block.COLOR_TYPE.CHAR_102);
				}else if(skillButtonCnt == 3){
					block.SetColorType(Block.COLOR_TYPE.CHAR_103);
				}else if(skillButtonCnt == 4){
					block.SetColorType(Block.COLOR_TYPE.CHAR_104);
				}else if(skillButtonCnt == 5){
					block.SetColorType(Block.COLOR_TYPE.CHAR_105);
				}else if(skillButtonCnt == 6){
					block.SetColorType(Block.COLOR_TYPE.CHAR_106);
				}else if(skillButtonCnt == 7){
					block.SetColorType(Block.COLOR_TYPE.CHAR_121);
				}else if(skillButtonCnt == 8){
					block.SetColorType(Block.COLOR_TYPE.CHAR_122);
				}else if(skillButtonCnt == 9){
					block.SetColorType(Block.COLOR_TYPE.CHAR_123);
				}
				skill_execute (block, existColorType);
				return;
			}
		}

		if(block.isPlayerCharacterBlock() == true){
			//キャラブロック発動時はスキルを実行する
			delete_num = 0;
			debug_delete_num = 0;
			chain_num = 0;
			skill_execute (block, existColorType);
			return;

		} else if(block.isEnemyCharacterBlock() == true){
			//敵キャラブロック発動時は何もしない
			next_step = STEP.IDLE;
			return;
		}

		// The timer pauses while the tap resolves; BONUS_CHECK resumes it. Staged score is
		// committed before the counters are reset.
		PauseTimer();
		AddScoreApply();

		// The tap counts as one deleted block: delete_num is zeroed and then set to 1, and the tap
		// also costs TAP_SUB_TIME seconds.
		delete_num = 0;
		debug_delete_num = 0;
		delete_num ++;
		debug_delete_num ++;
		CharactorControl.get().AddAppearanceCount();
		SubTimeApply(GameSetting.TAP_SUB_TIME);	// タップしたらタイムを減算する

		chain_num = 0;

		// With chain_num at 0, AddChain(true) adds no chain, time or score. It only copies
		// delete_num (1) into debug_delete_num and zeroes it; the tapped block's score comes from
		// RENSA_CHECK_ONE instead.
		AddChain(true);	//タップ時はここで連鎖数を加算し1から始まるようにしました

		// Only marks the block; RENSA_CHECK_ONE removes it on the next frame.
		block_control.blocks [block.place.x, block.place.y].ToBeVanished (true);

		next_step = STEP.RENSA_CHECK_ONE;

	}

	private void UpdateDebug(){

		if (Input.GetKeyDown (KeyCode.UpArrow)) {

		}

	}

	/**
	 * 加速度計算式
	 **/
	float CalcFallVelocity(float _fall_velocity, float _step_timer){
		// Gives a per-frame drop distance, not a speed. It grows with the square of step_timer:
		// v=1, t=0.5 and FALL_TWEAK=1 give 2.45 units this frame, so blocks speed up the longer a
		// fall lasts.
		float fall_velocity = _fall_velocity * 9.8f * _step_timer * _step_timer
				* GameSetting.FALL_TWEAK;
		return fall_velocity;
	}

    //ゲームロジック部分で使う処理
	public void UpdateLogic () {

		// Counts blocks first, so the checks below see this frame's totals and any switch from
		// IDLE to FALL.
		CheckAllBlockInfo ();

		//ラストボーナスモード時のスキル発動オートチェック
		if (bLastBonusMode == true && step != STEP.GAMEOVER) {
			// In last bonus mode each IDLE frame keeps the timer running and fires the next
			// character skill. With no usable character left, the round ends.
			if(step == STEP.IDLE){

				ResumeTimer();

				if(LastBonus_AutoSkillExecute (existColorType) == false){
					//スキル発動するマスが見つからなかった
					next_step = STEP.GAMEOVER;
					return;
				}
			}
		}

		// Skill and enemy lotteries run every frame except while blocks are falling.
		if (step != STEP.FALL) {
			//スキルカットイン抽選
			CharactorControl.get ().Lottery ();

			CharactorControl.get ().EnemyLottery (score_control.GetTotalScore());
		}
        
		if (step == STEP.FALL) {

			// ここから下に空きがあるかチェックする為のfor文
			for (int y = 1; y < GameSetting.BLOCK_NUM_Y + GameSetting.CEILING; y++) {
				for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {
					if (block_control.blocks [x, y] != null
							&& block_control.blocks [x, y - 1] == null) {
						block_control.blocks [x, y].step = Block.STEP.FALL;
						GameObject obj = block_control.blocks [x, y].gameObject;

						block_control.blocks [x, y].start_transform = obj.transform.position;

						Vector3 goal = block_control.CreatePosition (x, y - 1);

						block_control.blocks [x, y].goal_transform = goal;

						block_control.blocks [x, y].fall_velocity = GameSetting.FALL_VELOCITY;
					}
				}
			}

			// ブロックを落下させるfor文
			for (int y = 1; y < GameSetting.BLOCK_NUM_Y + GameSetting.CEILING; y++) {
				for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {
					if (block_control.blocks [x, y] != null) {
						if (block_control.blocks [x, y].step == Block.STEP.FALL) {
							float fall_velocity = CalcFallVelocity(block_control.blocks [x, y].fall_velocity, step_timer);

							GameObject obj = block_control.blocks [x, y].gameObject;
							obj.transform.position = new Vector3 (obj.transform.position.x, obj.transform.position.y - fall_velocity, 0);
							obj.transform.localPosition = obj.transform.position;

							// On reaching the goal the block is moved one row down in the array.
							// If the gap continues, the next frame's marking pass gives it a new
							// goal, so a long drop happens one row at a time.
							if (obj.transform.position.y <= block_control.blocks [x, y].goal_transform.y) {
								block_control.SwapBlock (x, y - 1, x, y);
							}
						}
					}
				}
			}
	
		} else if(step == STEP.RENSA_CHECK_ONE){

		} else if (step == STEP.RENSA_CHECK) {

			block_control.rensa_checker.CheckConnect();

		} else if (step == STEP.RENSA_CHECK_SKILL_SLANT) {

			// After the diagonal check marks blocks, each marked block is counted, and if any were
			// found the chain count goes up at the start of this step.
			block_control.rensa_checker.CheckConnect_Skill_Slant();
            
			for (int y = 0; y < GameSetting.BLOCK_NUM_Y; y++) {
				for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {

					if (block_control.blocks [x, y] != null && block_control.blocks [x, y].isVanished()) {
						recvDeleteBlockRensa (block_control.blocks [x, y]);
					}
				}
			}

			if(delete_num > 0){
				recvChainBlock ();	// 連鎖2回目以降に発生するスキルを連鎖開始時に発生させてしまう様に修正
			}
		}
        

		if (step == STEP.RENSA_CHECK_ONE) {
            
			// BLOCK_ADD_CHECK is the default; finding any marked block changes it to VANISHING, so
			// a tap that removed nothing goes straight to the refill check.
			next_step = STEP.BLOCK_ADD_CHECK;

			// 全削除するループ
			for (int y = 0; y < GameSetting.BLOCK_NUM_Y; y++) {
				for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {

					if (block_control.blocks [x, y] != null && block_control.blocks [x, y].isVanished()) {
						
						Debug.Log ("削除 " + x + "," + y);

						Block block = block_control.blocks[x, y];


						// Each removed block stages the base score for one block;
						// CheckAllBlockInfo commits it on the next frame.
						AddScore(DataBase.Instance.GetBaseScoreTable(1));


						next_step = STEP.VANISHING;

						block_control.vanish_fx_control.MasuDestroyEffect(block_control.blocks [block.place.x, block.place.y], objWork);
						// The scene object is destroyed and the grid slot cleared in the same
						// step, so later scans see the cell as empty.
						DestroyObject (block_control.blocks [block.place.x, block.place.y].gameObject);
						block_control.blocks [block.place.x, block.place.y] = null;

						iTween.ShakePosition(objMainCamera, iTween.Hash("x", 0.2f, "y", 0.2f, "time", 0.2f));



						Singleton<SoundManager>.instance.PlayHIT("se110");

					}

				}
			}

		} else if (step == STEP.RENSA_CHECK) {

            
			next_step = STEP.BLOCK_ADD_CHECK;


			// Marked blocks are removed one color per step (see TimeLagRensaDelete), not all at
			// once.
			bool bRensaExist = TimeLagRensaDeleteMake();
			if(bRensaExist == true){
				//４つ以上繋がっているマスがあった場合
				TimeLagRensaDelete();
			} else {

				//スキル発動スラントロールチェック
				if(bSkillSlantEnable == true){

					//スラントのチェック回数が多すぎる
					if(notDeleteCount >= 3){
						Debug.Log("もう消えるものは無い");
						bRensaCheckRule_Slant = false;
						bSkillSlantEnable = false;
						notDeleteCount = 0;
						return;
					}

					// Starting from recv_Skill_Slant, each empty diagonal pass is counted: pass 1
					// gives 1, this retry gives 2, pass 2 gives 3, and then the check above stops
					// it.
					notDeleteCount++;

					bRensaCheckRule_Slant = true;
					bSkillSlantEnable = true;
					ResumeTimer();
					next_step = STEP.RENSA_CHECK_SKILL_SLANT;
				}

			}



		} else if (step == STEP.RENSA_CHECK_SKILL_SLANT) {

			next_step = STEP.BLOCK_ADD_CHECK;

			bool bSlantRensaExist = TimeLagRensaDeleteMake();
			if(bSlantRensaExist == true){
				TimeLagRensaDelete();
			} else {
				// Nothing diagonal to delete: the rule is turned off, so the next FALL leads to
				// RENSA_CHECK, where bSkillSlantEnable may start another diagonal pass.
				bRensaCheckRule_Slant = false;
				next_step = STEP.FALL;
				notDeleteCount++;
			}
		}

		// Runs each frame of RENSA_DELETE_EXEC and removes the blocks of the currently chosen
		// color.
		if (step == STEP.RENSA_DELETE_EXEC){
			TimeLagRensaDelete();
		}


	}

	// ランダムに取り出せるテーブル作成
	void MakeNextColorList(){
		// Builds a new random order of color indices from Util.RandomShuffule and starts reading
		// it from the beginning.
		number = Util.RandomShuffule(Block.NORMAL_COLOR_NUM);
		nextColorIndex = 0;
	}

	Block.COLOR_TYPE nextDeleteColor;
	int[] number;
	int nextColorIndex;
	int[] DeleteColorCountTable = new int[Block.NORMAL_COLOR_NUM];
	/// <summary>
	/// Walks the random order from where it last stopped and wraps at the end. It returns the first
	/// color still counted and zeroes that count, so each color is returned once per scan. After
	/// more than NORMAL_COLOR_NUM misses it returns NONE.
	/// </summary>
	Block.COLOR_TYPE GetNextColor(){
		int chk = 0;
		while(true){
			if(nextColorIndex >= Block.NORMAL_COLOR_NUM) nextColorIndex = 0;
			
			int num = number[nextColorIndex++];
			if(DeleteColorCountTable[num] != 0){
				//テーブルが見つかった
				DeleteColorCountTable[num] = 0;	//１回確認を取ったらゼロにしておく
				return (Block.COLOR_TYPE)num;
			}
			
			if(++chk > Block.NORMAL_COLOR_NUM){
				//だめだったらNoneを返す
				return Block.COLOR_TYPE.NONE;
			}
		}
	}
	
	//ref: BlockControl.animation_order_color_table
	private bool TimeLagRensaDeleteMake(){
		
		// Counts marked blocks per normal color, loops from NORMAL_COLOR_FIRST up to
		// NORMAL_COLOR_NUM, and chooses the first color to delete. It returns true if any block is
		// marked, even when none of them is a normal color; GetNextColor then returns NONE.
		for(int i = 0; i < Block.NORMAL_COLOR_NUM; ++i) DeleteColorCountTable[i] = 0;
		
		bool isRensaExist = false;
		for (int y = 0; y < GameSetting.BLOCK_NUM_Y; y++) {
			for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {
				
				if (block_control.blocks [x, y] != null && block_control.blocks [x, y].isVanished()) {
					
					isRensaExist = true;

					for(int i = (int)Block.NORMAL_COLOR_FIRST; i < Block.NORMAL_COLOR_NUM; ++i){
						if(block_control.blocks [x, y].GetColorType() == (Block.COLOR_TYPE)i) {
							DeleteColorCountTable[i]++;
						}
					}
				}
			}
		}
		
		
		if (isRensaExist == true) {
			MakeNextColorList();
			nextDeleteColor = GetNextColor();
		}
		
		return isRensaExist;
	}
	
	/// <summary>
	/// Removes every marked block of nextDeleteColor and requests RENSA_VANISHING. After
	/// RENSA_VANISH_TIME that state moves to RENSA_DELETE_CHECK, which picks the next color, so the
	/// colors vanish one after another until NONE leads to FALL.
	/// </summary>
	private void TimeLagRensaDelete(){
		
		for (int y = 0; y < GameSetting.BLOCK_NUM_Y; y++) {
			for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {
				
				if (block_control.blocks [x, y] != null 
					&& block_control.blocks [x, y].isVanished() 
					&& block_control.blocks [x, y].GetColorType() == nextDeleteColor) {

					Block block = block_control.blocks[x, y];
					
					next_step = STEP.RENSA_VANISHING;

					block_control.vanish_fx_control.MasuDestroyEffect(block_control.blocks [block.place.x, block.place.y], objWork);
					DestroyObject (block_control.blocks [block.place.x, block.place.y].gameObject);
					block_control.blocks [block.place.x, block.place.y] = null;
					
					iTween.ShakePosition(objMainCamera, iTween.Hash("x", 0.2f, "y", 0.2f, "time", 0.2f));
					
					Singleton<SoundManager>.instance.PlayHIT("se110");
				}
			}
		}
	}

	/// <summary>
	/// Two switches. The first runs the per-frame work of the current step; the second runs the
	/// entry work for a requested next_step, which is then applied and step_timer zeroed. Entry
	/// cases that set both step and next_step and return skip that commit, so their target's entry
	/// case runs on the next frame instead.
	/// </summary>
	public void UpdateState (){

		step_timer += Time.deltaTime;
        

		switch (step) {
		case STEP.IDLE:

		    #region タイマー切れた場合のチェック
			if(GameSetting.GAMEOVER_CHECK == true){
				// Once LASTBONUS_CHECK has run, the first IDLE frame turns on last bonus mode and
				// returns. From then on a zero timer no longer leads to TIME_OVER; the round ends
				// when no character block is left.
				if(bLastBonusCheck == true){
					if(bLastBonusMode == false){
						Debug.Log("ラストボーナスモード突入");
						bLastBonusMode = true;
						return;
					}
				}else{
					if(timer_control.GetCurrentTime() <= 0){
						ResumeFiverTime();
						Debug.Log("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
						next_step = STEP.TIME_OVER;
					}
				}	
			}
			#endregion

			break;
			
		case STEP.VANISHING:
			//ここは攻撃演出
			if (step_timer > GameSetting.VANISH_TIME) {
				next_step = STEP.FALL;
			}
			break;
			
		case STEP.RENSA_VANISHING:
			
			if (step_timer > GameSetting.RENSA_VANISH_TIME) {
				next_step = STEP.RENSA_DELETE_CHECK;
			}
			
			break;
			
		case STEP.SHAKING:
			if (step_timer > GameSetting.VANISH_TIME) {
			}
			break;
			
		case STEP.FALL:

            // The fall is over when no block is still moving. The next check then uses either
            // diagonal or normal connection rules.
            if ( !block_control.isAllBlockFalling() ) {
                //1タップ～連鎖終了　落下終了

				if(bRensaCheckRule_Slant == true)
				{
					next_step = STEP.RENSA_CHECK_SKILL_SLANT;
				}else
				{
					next_step = STEP.RENSA_CHECK;
				}
            }
			break;

		case STEP.RENSA_CHECK_ONE:
		case STEP.RENSA_CHECK:break;
			
		case STEP.RENSA_DELETE_CHECK:
			
			// Runs once per color: each chosen color goes to RENSA_DELETE_EXEC, and NONE ends the
			// sequence with a final FALL.
			nextDeleteColor = GetNextColor();
			Debug.Log("STEP.RENSA_DELETE_CHECK nextDeleteColor:" + nextDeleteColor);
			
			if(nextDeleteColor == Block.COLOR_TYPE.NONE) next_step = STEP.FALL;
			else next_step = STEP.RENSA_DELETE_EXEC;
			
			break;
		case STEP.BLOCK_ADD:
			// New blocks are added and then dropped. FALL then leads back into the chain check, so
			// a refill can start new chains.
			block_control.MakeAddBlock();
			//連鎖は強制落下
			next_step = STEP.FALL;
			
			break;

		case STEP.BONUS_CHECK:
			Debug.Log(string.Format("タイム、スコア加算チェック A"));
			
			// The end of a resolved move: the timer that the tap or skill paused is restarted
			// before input is accepted again.
			ResumeTimer();
			
			next_step = STEP.IDLE;
			break;
		case STEP.LOGIC_WAIT:
			
			break;
			
		case STEP.SKILL_CROSS_WAIT:
			// Repeats the cross-skill step every SKILL_CROSS_VANISH_TIME seconds. step_timer is
			// reset here because no transition happens between repeats.
			if(step_timer > GameSetting.SKILL_CROSS_VANISH_TIME){
				step_timer = 0;
				
				skill.Skill_Cross_Wait();
			}
			break;
			
		}

		if (next_step != STEP.NONE) {
		
			switch (next_step) {

			case STEP.START_COUNTDOWN:
				if(GameSetting.START_COUNTDOWN_CHECK == true){
					// The effect callback, run later, moves to START. START's entry immediately
					// asks for IDLE and starts both timers, so START lasts no more than a frame.
					gamemsg_control.PlayEffectAnimEvent("GameStart", -1);
					gamemsg_control.endEffect_GameStart = (string strFrom) => {

						gamemsg_control.StopEffect(strFrom);

						step = STEP.START;
						next_step = STEP.START;
					};

				}
				break;
			case STEP.START:
				next_step = STEP.IDLE;
				ResumeTimer();
				PlayFiverTime();
				break;
			case STEP.FIRST_TAP:
				
				break;

			case STEP.BLOCK_ADD_CHECK:

				// Ceiling blocks are cleared before the refill check. Refill happens only when at
				// most ADD_BLOCK_BORDER_NUM blocks remain, and it also turns off further diagonal
				// retries.
				block_control.ClearCeiligBlock();
				
				Debug.Log(string.Format("ブロック追加投入チェック {0}/{1}",
				                        total_block_num,
				                        GameSetting.FIELD_BLOCK_MAX_NUM));

				if(total_block_num <= GameSetting.ADD_BLOCK_BORDER_NUM){
					Debug.Log("追加投入確定");
					step = STEP.BLOCK_ADD;
					next_step = STEP.BLOCK_ADD;

					bSkillSlantEnable = false;
					return;
				}else{
					// A pending diagonal rule gets one more normal chain check before the move
					// ends; otherwise play goes to BONUS_CHECK, whose per-frame case returns to
					// IDLE.
					if(bRensaCheckRule_Slant == true){
						bRensaCheckRule_Slant = false;
						step = STEP.RENSA_CHECK;
						next_step = STEP.RENSA_CHECK;
					}else{
						step = STEP.BONUS_CHECK;
						next_step = STEP.BONUS_CHECK;
					}
				}
				return;
			case STEP.BONUS_CHECK:

				Debug.Log(string.Format("タイム、スコア加算チェック B"));
				break;

			case STEP.IDLE:
				// Entering IDLE with blocks still moving goes back to FALL. Only a truly settled
				// grid plays the cheer voice and resets aori_score.
				if(block_control.isAllBlockFalling()){
					next_step = STEP.FALL;
				}else{
					AoriVoice();
					aori_score = 0;
				}
				break;


			case STEP.RENSA_CHECK:
				block_control.ClearCeiligBlock();
				PauseTimer();
				break;

			case STEP.VANISHING:
				break;
				
			case STEP.SHAKING:
				break;
				
			case STEP.FALL:
				break;
				
			case STEP.SKILL_CROSS_WAIT:
				// The first cross-skill step runs on entry; later steps are timed by the per-frame
				// case above.
				skill.Skill_Cross_Wait();
				break;

			case STEP.SKILL_CROSS_END:
				step = STEP.RENSA_CHECK;
				next_step = STEP.RENSA_CHECK;
				return;

			case STEP.TIME_OVER:

				Debug.Log("タイムオーバー");

				Singleton<SoundManager>.instance.PlayEndVoice((Block.COLOR_TYPE)CharactorControl.get ().CheerChara);

				gamemsg_control.PlayEffectAnimEvent("TimeOver", -1);

				// Control stays in TIME_OVER until the effect ends and its callback asks for
				// CONTINUE_CHECK.
				gamemsg_control.endEffect_GameTimeUp = (string strFrom) => {

					gamemsg_control.StopEffect(strFrom);

					step = STEP.CONTINUE_CHECK;
					next_step = STEP.CONTINUE_CHECK;
				};

				break;


			case STEP.CONTINUE_CHECK:
				//ゲームオーバー判定
				Debug.Log("コンティニューチェック");
				
				//コンティニューできるかチェック
				if(isContinue()){
					Debug.Log("コンティニューダイアログ表示");
					
					UIManager.DialogTransition(UIGameManager.Dialog.CONTINUE_MOVE, true);
					DialogContinue dialogContinue = UIManager.objContinueMove.GetComponentInChildren<DialogContinue>();
					dialogContinue.Init(CharactorControl.get().CheerChara);

					// The OK handler checks ad availability again when pressed. When ads are
					// offline it shows a message and runs the cancel handler, which counts the
					// round as a no-continue play.
					dialogContinue.onOk = () => {

						if(AdOperator.CheckUAdsSoldOut() != AdOperator.UAdsStatus.OFFLINE){
							Debug.Log("DialogContinue OK");

							UIManager.DialogTransition(UIGameManager.Dialog.CONTINUE_MOVE, false);

							Continue();
						}else{
							QuickMessage.Show("ネットワークエラー[2]\nネットワーク接続をご確認ください");

							dialogContinue.onCancel();
						}

					};
					dialogContinue.onCancel = () => {
						Debug.Log("DialogContinue CANCEL");

						UIManager.DialogTransition(UIGameManager.Dialog.CONTINUE_MOVE, false);

						// Each declined or unavailable continue raises the no-continue count,
						// which lowers the next round's continue threshold in isContinue.
						DataBase.Instance._PlayerInfo.nocontinue_play_count++;
						DataBase.Instance.SavePlayerInfo();
						Debug.Log("ノーコンティニューゲームカウント更新:" + DataBase.Instance._PlayerInfo.nocontinue_play_count);

						next_step = STEP.LASTBONUS_CHECK;
					};
					
				}else{
					DataBase.Instance._PlayerInfo.nocontinue_play_count++;
					DataBase.Instance.SavePlayerInfo();
					Debug.Log("ノーコンティニューゲームカウント更新:" + DataBase.Instance._PlayerInfo.nocontinue_play_count);
					
					step = STEP.LASTBONUS_CHECK;
					next_step = STEP.LASTBONUS_CHECK;
					return;
				}
			    
                break;
			
			
			case STEP.LASTBONUS_CHECK:
				Debug.Log("ラストボーナスチェック");
				
				bLastBonusCheck = true;

				//全てのFallが終了した後にタイムオーバー判定をしているので
				//一度はこちらに来る
				step = STEP.IDLE;
				next_step = STEP.IDLE;
				return;
				
			// Shows the start effect again after a continue; its callback restarts the main and
			// fever timers and returns to IDLE.
			case STEP.CONTINUE_START_COUNTDOWN:
				gamemsg_control.PlayEffectAnimEvent("GameStart", -1);
				gamemsg_control.endEffect_GameStart = (string strFrom) => {
					ResumeTimer();
					PlayFiverTime();

					step = STEP.IDLE;
					next_step = STEP.IDLE;
				};
				
				break;
				
			case STEP.FIVER_TIME_CUTIN:
				Singleton<SoundManager>.instance.PlayFiverVoice ((Block.COLOR_TYPE)CharactorControl.get ().CheerChara);
				
				// Fever adds ADD_FIVER_TIME, forced, so it is added even outside fever timing. The
				// timer stays paused while the effect plays.
				AddTimeApply(GameSetting.ADD_FIVER_TIME, true);
				
				PauseTimer();
				gamemsg_control.PlayEffectAnimEvent("FiverTime", (int)GameSetting.ADD_FIVER_TIME);
				gamemsg_control.endEffect_FiverTime = (string strFrom) => {
					
					ResumeTimer();

					Debug.Log("CCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCC");
					step = STEP.IDLE;
					next_step = STEP.IDLE;
				};
				
				break;
				
			case STEP.LAST_BONUS_CUTIN:
				break;


			case STEP.GAMEOVER:

                Singleton<SoundManager>.instance.StopBGM(); // BGMをフェードアウト付きで消去する

                Singleton<SoundManager>.instance.PlaySE ("se105");

				// Every end-of-round result is computed and saved here, before the dialogs that
				// show it.
				CheckGameClearBonus();

				gamemsg_control.PlayEffectAnimEvent("GameEnd", -1);

				gamemsg_control.endEffect_GameEnd = (string strFrom) => {

					gamemsg_control.StopEffect(strFrom);
				

					Singleton<SoundManager>.instance.PlayBGM("bgm01");

					step = STEP.HIGHSCORE_UPDATE_CHECK;
					next_step = STEP.HIGHSCORE_UPDATE_CHECK;
				};

				break;

			case STEP.HIGHSCORE_UPDATE_CHECK:
				Debug.Log("HIGHSCORE_UPDATE_CHECK");
				// The result dialogs form a chain: each check shows its dialog if there is
				// something to show, and its OK callback moves on. Otherwise the next check is
				// queued at once.
				if(isHighScoreUpdate()){
					UIManager.DialogTransition(UIGameManager.Dialog.HISCORE, true);
					DialogHighScore hiscore = UIManager.objHiScore.GetComponentInChildren<DialogHighScore>();
					hiscore.Init(score_control.GetTotalScore());
					hiscore.onOk = () => {
						Debug.Log("DialogHighScore OK");

						UIManager.DialogTransition(UIGameManager.Dialog.HISCORE, false);

						step = STEP.MAX_RENSA_UPDATE_CHECK;
						next_step = STEP.MAX_RENSA_UPDATE_CHECK;
					};

				}else{
					step = STEP.MAX_RENSA_UPDATE_CHECK;
					next_step = STEP.MAX_RENSA_UPDATE_CHECK;
					return;
				}
				break;
				
			case STEP.MAX_RENSA_UPDATE_CHECK:
				Debug.Log("MAX_RENSA_UPDATE_CHECK");
				if(isMaxRensaUpdate()){
					UIManager.DialogTransition(UIGameManager.Dialog.MAXCHAIN, true);
					DialogMaxChain maxchain = UIManager.objMaxChain.GetComponentInChildren<DialogMaxChain>();
					maxchain.Init(max_chain_num);
					maxchain.onOk = () => {
						Debug.Log("DialogMaxChain OK");

						UIManager.DialogTransition(UIGameManager.Dialog.MAXCHAIN, false);

						step = STEP.PLAYER_LEVEL_UPDATE_CHECK;
						next_step = STEP.PLAYER_LEVEL_UPDATE_CHECK;
					};
					
				}else{
					step = STEP.PLAYER_LEVEL_UPDATE_CHECK;
					next_step = STEP.PLAYER_LEVEL_UPDATE_CHECK;
					return;
				}
				break;

			case STEP.PLAYER_LEVEL_UPDATE_CHECK:
				if(isPlayerLevelUp()){
					HartAddTimer.MaxHart();

					UIManager.DialogTransition(UIGameManager.Dialog.USER_LVUP, true);
					DialogPlayerLevelUp lvup = UIManager.objUserLvUp.GetComponentInChildren<DialogPlayerLevelUp>();
					lvup.Init(DataBase.Instance.GetPlayerLevel());
					lvup.onOk = () => {
						Debug.Log("DialogPlayerLevelUp OK");

						UIManager.DialogTransition(UIGameManager.Dialog.USER_LVUP, false);

						step = STEP.CHARA_UNLOCK_CHECK;
						next_step = STEP.CHARA_UNLOCK_CHECK;
					};
				}else{
					step = STEP.CHARA_UNLOCK_CHECK;
					next_step = STEP.CHARA_UNLOCK_CHECK;
					return;
				}
				break;

			case STEP.CHARA_UNLOCK_CHECK:
				//到達済キャラクターあげチェック
				if(index_unlock_chara < listUnlockChara.Count){
					
					Debug.Log(string.Format("アンロックキャラ:{0}",listUnlockChara[index_unlock_chara]));
					
					UIManager.DialogTransition(UIGameManager.Dialog.CHARA_GET, true);
					DialogCharaGet charaget = UIManager.objCharaGet.GetComponentInChildren<DialogCharaGet>();
					charaget.Init(listUnlockChara[index_unlock_chara]);
					charaget.onOk = () => {
						Debug.Log("DialogCharaGet OK");

						UIManager.DialogTransition(UIGameManager.Dialog.CHARA_GET, false);
						
						index_unlock_chara++;
						
						step = STEP.CHARA_UNLOCK_CHECK;
						next_step = STEP.CHARA_UNLOCK_CHECK;
					};
					
				}else{
					step = STEP.CHARA_LEVEL_UPDATE_CHECK;
					next_step = STEP.CHARA_LEVEL_UPDATE_CHECK;
					return;
				}
				break;
				
			case STEP.CHARA_LEVEL_UPDATE_CHECK:
				if(index_levelup_chara < listCharaLevelUp.Count){

					UIManager.DialogTransition(UIGameManager.Dialog.CHARA_LVUP, true);
					DialogCharaLevelUp charalvup = UIManager.objCharaLvUp.GetComponentInChildren<DialogCharaLevelUp>();
					charalvup.Init(listCharaLevelUp[index_levelup_chara]);
					charalvup.onOk = () => {
						Debug.Log("DialogCharaLevelUp OK");

						UIManager.DialogTransition(UIGameManager.Dialog.CHARA_LVUP, false);

						index_levelup_chara++;
						
						step = STEP.CHARA_LEVEL_UPDATE_CHECK;
						next_step = STEP.CHARA_LEVEL_UPDATE_CHECK;
					};
				}else{
					step = STEP.VOICE_UNLOCK_CHECK;
					next_step = STEP.VOICE_UNLOCK_CHECK;
					return;
				}
				break;
				
			case STEP.VOICE_UNLOCK_CHECK:
				if(index_voiceget_chara < listCharaVoiceGet.Count){

					UIManager.DialogTransition(UIGameManager.Dialog.VOICE_GET, true);
					DialogVoiceGet vget = UIManager.objVoiceGet.GetComponentInChildren<DialogVoiceGet>();
					vget.Init(listCharaVoiceGet[index_voiceget_chara]);
					vget.onOk = () => {
						Debug.Log("DialogVoiceGet OK");

						UIManager.DialogTransition(UIGameManager.Dialog.VOICE_GET, false);

						index_voiceget_chara++;
						
						step = STEP.VOICE_UNLOCK_CHECK;
						next_step = STEP.VOICE_UNLOCK_CHECK;
					};
				}else{
					step = STEP.RESULT;
					next_step = STEP.RESULT;
					return;
				}
				break;
				
			case STEP.RESULT:
				
				UIManager.DialogTransition(UIGameManager.Dialog.RESULT, true);
				DialogResult result = UIManager.objGameResult.GetComponentInChildren<DialogResult>();
				result.Init(dispLastScore, dispPLBScore, dispPLB, dispGetExp);
				result.onOk = () => {
					Debug.Log("DialogResult OK");
					
					UIManager.DialogTransition(UIGameManager.Dialog.RESULT, false);
					
					// FORCE_RESTART starts a new round without using a heart; otherwise a heart is
					// spent, and if SubHart fails the player is offered an ad for a heart or the
					// lobby.
					if(GameSetting.FORCE_RESTART == true){
						//ForcreRestart用
						UIManager.uiHartView.ChangeHartView(HartAddTimer.hartCount, false);
						Reset();
					}else{
						if(HartAddTimer.SubHart(1)){
							UIManager.uiHartView.ChangeHartView(HartAddTimer.hartCount, false);
							Reset();
						}else{
							//ハート回復を促すダイアログ出して～
							
							Debug.Log("ハート回復ダイアログ表示");
							UIManager.DialogTransition(UIGameManager.Dialog.NOLIFE, true);
							DialogNoLife nolife = UIManager.objNoLife.GetComponentInChildren<DialogNoLife>();
							nolife.Init (CharactorControl.get ().CheerChara);
							nolife.onOk = () => {
								if(AdOperator.CheckUAdsSoldOut() != AdOperator.UAdsStatus.OFFLINE){
									Debug.Log("DialogNoLife OK");

									UIManager.DialogTransition(UIGameManager.Dialog.NOLIFE, false);
									
									NoLife();
								}else{
									QuickMessage.Show("ネットワークエラー[2]\nネットワーク接続をご確認ください");

									nolife.onCancel();
								}
							};
							
							nolife.onCancel = () => {
								Debug.Log("DialogNoLife CANCEL");
								UIManager.DialogTransition(UIGameManager.Dialog.NOLIFE, false);
								UIManager.GoToLobby();
							};
						}
					}
				};
				result.onCancel = () => {
					Debug.Log("DialogResult CANCEL");

					UIManager.DialogTransition(UIGameManager.Dialog.RESULT, false);

					UIManager.GoToLobby();
				};
				
				
				break;
			}

			step = next_step;
			next_step = STEP.NONE;

			step_timer = 0.0f;
		}
	}


	/// <summary>
	/// Recounts blocks and colors in the visible rows each frame, commits staged score and keeps
	/// the round maxima. Every block's color value must be below the length of existColorType,
	/// since it is used as an index.
	/// </summary>
	private void CheckAllBlockInfo() {
		
		int num = 0;
		
		//とりあえずここに初期化を入れたけど、もっと負担のないように作った方がいいかも
		for (int i = 0; i < existColorType.Length; i++) {
			existColorType [i] = 0;
        }
        
		for (int y = 0; y < GameSetting.BLOCK_NUM_Y; y++) {
			for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {
				if (block_control.blocks [x, y] != null) {
					num++;
					existColorType [(int)block_control.blocks [x, y].GetColorType ()]++;
				}
			}
		}
		
		total_block_num = num;
		
		this.AddScoreApply ();
		
		if (max_delete_num < this.debug_delete_num) {
			max_delete_num = this.debug_delete_num;
		}
        
		if (max_chain_num < this.chain_num) {
			max_chain_num = this.chain_num;
		}
		
		// In IDLE, any block above an empty cell switches straight to FALL. This does not go
		// through next_step, so step_timer keeps counting from the last transition.
		if (step == STEP.IDLE) {
			for (int y = 1; y < GameSetting.BLOCK_NUM_Y; ++y) {
				for (int x = 0; x < GameSetting.BLOCK_NUM_X; ++x) {
					if (block_control.blocks [x, y] != null
							&& block_control.blocks [x, y - 1] == null) {
						step = STEP.FALL;
						return;
					}
				}
			}
		}
	}

	public UnityEngine.UI.Image[] uiImageMasuDigits;
	public Sprite[] numMasuSprites;

	public GameObject objMasuDigit0;
	public GameObject objMasuDigit1;

	/// <summary>
	/// Shows total_block_num minus 28, never below 0, as digits: 45 blocks display 17. From 10 to
	/// 99 both digit objects are active and below 10 only the first; at 100 or more the active
	/// states are left as they were.
	/// </summary>
	void SetMasuNum(int num){
		//一番下のボーダーの位置が28/29が境界線

		num -= 28;
		if(num <= 0) num = 0;

		if(num >= 100){
			//100以上の場合は「！」表示

		}else if(10 <= num && num <= 99){
			objMasuDigit0.SetActive(true);
			objMasuDigit1.SetActive(true);
		}else{
			objMasuDigit0.SetActive(true);
			objMasuDigit1.SetActive(false);
		}

		int index = Mathf.Max(0, num);
		// Digits are written least significant first: for 17, element 0 gets 7 and element 1 gets
		// 1.
		for(int i = 0; i < uiImageMasuDigits.Length; i++){
			int n = index % 10;
			uiImageMasuDigits[i].sprite = numMasuSprites[n];
			index /= 10;
		}
	}

	// 画面表示用パラメータ書き換え
	void DrawUpdate(){

		// Refreshes the debug counters and state name every frame from values UpdateLogic has
		// already updated.
		int need_app = CharactorControl.get().GetNeedAppearanceCount();
		int cur_app = CharactorControl.get().GetAppearanceCount();

		totalBlockNumText.text = string.Format("マス:{0:00}/{1:00}  n:{2:00}/{3}", total_block_num, GameSetting.FIELD_BLOCK_MAX_NUM, cur_app, need_app);

		SetMasuNum(total_block_num);

		deleteNumText.text = string.Format("削除数 {0:000}", debug_delete_num);

		maxDeleteNumText.text = string.Format("最大削除数 {0:000}", max_delete_num);

		chainNumText.text = string.Format("連鎖数 {0:000}", chain_num);

		maxChainNumText.text = string.Format("最大連鎖数 {0:000}", max_chain_num);

		stateText.text = string.Format("STATE : {0}", step);
	}

	/// <summary>
	/// Counts one removed block in a chain step for both counters and for the character appearance
	/// count.
	/// </summary>
	public void recvDeleteBlockRensa(Block block) {


		Debug.Log(string.Format("recvDeleteBlock color_type:{0}", block.GetColorType()));
		delete_num++;
		debug_delete_num++;

		CharactorControl.get ().AddAppearanceCount();
	}

	public void recvDeleteBlock(Block block) {

		Debug.Log(string.Format("recvDeleteBlock color_type:{0}", block.GetColorType()));

		delete_num++;
		debug_delete_num++;

		CharactorControl.get ().AddAppearanceCount();
	}
	
	/// <summary>
	/// A chain step found by a check raises the chain depth and scores it.
	/// </summary>
	public void recvChainBlock() {
		Debug.Log(string.Format("recvChainBlock"));
		AddChain(false);	// 連鎖2回目以降はここで連鎖数をカウントし2から始めるようにしています。
	}

    // スキルを使う
    private void skill_execute(Block block , int[] existColorType = null) {
        // Blocks input, pauses the timer, scores the character block (which also draws and plays a
        // voice) and then runs the skill; the recv_ callbacks later move the state machine on.
        this.next_step = STEP.LOGIC_WAIT;
        PauseTimer();
        AddCharaScore((int)block.GetColorType());
        skill.execute(block, existColorType);
    }
    
	/// <summary>
	/// Last bonus auto-fire: picks the first player character block found from the bottom row up,
	/// left to right, leaving out CHAR_101 and CHAR_122. False means none is left. The first call
	/// only plays the cutin and fires the skill from the effect callback, waiting meanwhile in
	/// LAST_BONUS_CUTIN, which has no handler.
	/// </summary>
	private bool LastBonus_AutoSkillExecute(int[] existColorType = null){
		
		List<Block> listChar = new List<Block>();
		
		for (int y = 0; y < GameSetting.BLOCK_NUM_Y; y++) {
			for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {
				
				if(block_control.blocks [x, y] != null 
				   && block_control.blocks [x, y].isPlayerCharacterBlock() == true
				   && block_control.blocks [x, y].GetColorType() != Block.COLOR_TYPE.CHAR_101
				   && block_control.blocks [x, y].GetColorType() != Block.COLOR_TYPE.CHAR_122){
					listChar.Add(block_control.blocks [x, y]);
				}
				
			}
		}

		if(listChar.Count == 0){
			//スキル発動できるマスが無いのでfalse
			return false;
		}

		if(bLastBonusCutinPlayed == false){
			bLastBonusCutinPlayed = true;

			PauseTimer();
			gamemsg_control.PlayEffectAnimEvent("LastBonus", -1);
			gamemsg_control.endEffect_LastBonus = (string strFrom) => {
				
				gamemsg_control.StopEffect(strFrom);

				ResumeTimer();

				delete_num = 0;
				debug_delete_num = 0;
				chain_num = 0;
				skill_execute (listChar[0], existColorType);
			};


			next_step = STEP.LAST_BONUS_CUTIN;

			return true;
		}

		delete_num = 0;
		debug_delete_num = 0;
		chain_num = 0;
		skill_execute (listChar[0], existColorType);
		return true;
    }
    
    /**
	 * スキル実行：シャッフル(トランプの切り混ぜ演出終了、シャッフル実施)
	 **/
    public void recv_Skill_ShuffuleBlock() {
		// After the shuffle the whole grid is checked for chains, and the timer that skill_execute
		// paused resumes.
		next_step = STEP.RENSA_CHECK;
		ResumeTimer();
    }

	private STEP _skill_type;
	/**
	 * スキル実行：十字＆横ライン、全消し(演出中・演出終了)
	 **/
	public void recv_Skill_Cross(STEP skill_type) {
		_skill_type = skill_type;
		recv_ChangeStep (STEP.SKILL_CROSS_WAIT);
	}
	
	/*
	 * 演出終了(スキル発動せず)
	 */
	public void recv_Skill_Cross_Complete() {
		// If anything was deleted, chain_num is set to 1 and AddChain(true) keeps it there, so it
		// is scored once at multiplier 1: 6 blocks give GetBaseScoreTable(6) * 1. Then the grid
		// falls.
		if(this.delete_num > 0) {
			this.chain_num = 1;
			this.AddChain(true);
		}
		next_step = STEP.FALL;
	}
	
	/*
	 * スキル実行：ランダム色一掃
	 */
	public void recv_Skill_RandomColorDelete() {
		if(this.delete_num > 0) {
			this.chain_num = 1;
			this.AddChain(true);
		}
		// Same scoring as the cross skill, but it goes straight to a chain check instead of a
		// fall.
		next_step = STEP.RENSA_CHECK;
	}
	
	/*
	 * 爆発
	 */
	public void recv_Skill_Bom() {
		// Scores deleted blocks and leaves the current state as it is.
		if(this.delete_num > 0) {
			this.chain_num = 1;
			this.AddChain(true);
		}
	}
	
	/*
	 * スキル実行：タイムブースト
	 */
	public void recv_Skill_TimeBoost( float _add_time ) {
		// Forced, so it lands even outside fever time, though never in last bonus mode.
		AddTimeApply(_add_time, true);
	}
	
	/*
	 * スキル実行：ランダム色切り替え
	 */
	public void recv_Skill_RandomColorChange_Step(Block.COLOR_TYPE dest_color, Block.COLOR_TYPE src_color) {
		StartCoroutine(SakiEffectStep(dest_color, src_color));
	}

	/// <summary>
	/// Four 0.4 s rounds alternate the flagged blocks' color: even rounds fade out dest_color, turn
	/// it into src_color and fade it in; odd rounds do the reverse. The last round goes from src to
	/// dest. After 0.3 s more, recv_Skill_RandomColorChange asks for FALL, and RENSA_CHECK replaces
	/// it on the next line.
	/// </summary>
	IEnumerator SakiEffectStep(Block.COLOR_TYPE dest_color, Block.COLOR_TYPE src_color){
		for(int i = 0; i < 4; i++){
			for(int y = 0; y < GameSetting.BLOCK_NUM_Y; y++){
				for(int x = 0; x < GameSetting.BLOCK_NUM_X; x++){
					if(block_control.blocks[x, y] != null){
						if(block_control.blocks[x, y].GetColorType() == ((i % 2 == 0) ? dest_color : src_color) && block_control.blocks[x, y].bSakiSkillEffect == true){
							block_control.blocks[x, y].GetComponent<FadeEffect>().FadeOut();
						}
					}
				}
			}

			yield return new WaitForSeconds(0.2f);

			for(int y = 0; y < GameSetting.BLOCK_NUM_Y; y++){
				for(int x = 0; x < GameSetting.BLOCK_NUM_X; x++){
					if(block_control.blocks[x, y] != null){
						if(block_control.blocks[x, y].GetColorType() == ((i % 2 == 0) ? dest_color : src_color) && block_control.blocks[x, y].bSakiSkillEffect == true){
							if(block_control.blocks[x, y].GetColorType() == ((i % 2 == 0) ? dest_color : src_color)){
								block_control.blocks[x, y].SetColorType(((i % 2 == 0) ? src_color : dest_color));
							}
						}
					}
				}
			}

			for(int y = 0; y < GameSetting.BLOCK_NUM_Y; y++){
				for(int x = 0; x < GameSetting.BLOCK_NUM_X; x++){
					if(block_control.blocks[x, y] != null){
						if(block_control.blocks[x, y].GetColorType() == ((i % 2 == 0) ? src_color : dest_color) && block_control.blocks[x, y].bSakiSkillEffect == true){					
							block_control.blocks[x, y].GetComponent<FadeEffect>().FadeIn();
						}
					}
				}
			}

			yield return new WaitForSeconds(0.2f);
		}

		yield return new WaitForSeconds(0.3f);

		recv_Skill_RandomColorChange();
		next_step = STEP.RENSA_CHECK;
	}

	public void recv_Skill_RandomColorChange() {
		if(this.delete_num > 0) {
			this.chain_num = 1;
			this.AddChain(true);
		}
        
		// Scores any deletion like the cross skill and then asks for a fall.
		next_step = STEP.FALL;
	}
	
	/*
	 * スキル実行：ランダム色爆発
	 */
	public void recv_Skill_RandomColorBom() {
		
	}
	
	/**
	 *  スキル斜めライン
	 **/
	public void recv_Skill_Slant() {
		
		// Starts a diagonal chain check with a zeroed retry count; the slant flags keep later
		// falls and checks on diagonal rules.
		bRensaCheckRule_Slant = true;
		bSkillSlantEnable = true;
		notDeleteCount = 0;
		recv_ChangeStep(STEP.RENSA_CHECK_SKILL_SLANT);
	}
	/**
	 *  ステップ移動
	 **/
	public void recv_ChangeStep( STEP _next_step ) {
		Debug.Log(string.Format("recv_ChangeStep:{0}", _next_step));

		// Only records the request; it is applied at the end of the next UpdateState unless
		// something replaces it before then.
		next_step = _next_step;
	}
    
	public void recv_TimeOver(){
		Debug.Log("タイムオーバー recv_TimeOver");
		bTimeOver = true;
	}

	public void recv_FiverTime(){
		Debug.Log("フィーバータイム突入");

		// Only the music changes here; the cutin and score doubling begin when Update sees
		// bFiverTime on an IDLE frame.
		Singleton<SoundManager>.instance.PlayBGM("bgm03");

		bFiverTime = true;
	}

	public void recv_FiverTimeCountDown(){
		//残り10秒のカウントダウン

		if(bFiverTimeCountDown == true) return;

		// Plays once per round; Clear resets the flag.
		gamemsg_control.PlayEffectAnimEvent("FiverTimeCountDown", -1);
		gamemsg_control.endEffect_FiverTimeCountDown = (string strFrom) => {
			
			gamemsg_control.StopEffect(strFrom);
		};

		bFiverTimeCountDown = true;
	}


	//ゲームクリア時の各ボーナスチェック結果
	private bool bHighScoreUpdate;
	private bool bMaxRensaUpdate;
	private bool bPlayerLevelUp;
	private bool bCharaUnlock;
	private bool bCharaLevelUp;
	private bool bVoiceUnlock;

	/// <summary>
	/// Values for the result dialog, computed in CheckGameClearBonus.
	/// </summary>
	private int   dispLastScore;
	private float dispPLBScore;
	private float dispPLB;
	private int   dispGetExp;

	/// <summary>
	/// Each list pairs with an index that the dialog chain advances, one dialog per entry.
	/// </summary>
	private List<int> listUnlockChara;
	private int index_unlock_chara;
	private List<Block.COLOR_TYPE> listCharaLevelUp;
	private int index_levelup_chara;
	private List<CharaVoiceData> listCharaVoiceGet;
	private int index_voiceget_chara;

	/// <summary>
	/// Clears the result flags, values and lists before each round, so the dialog chain shows only
	/// this round's results.
	/// </summary>
	private void Clear_CheckGameClearBonus(){
		//ゲームクリア時の各ボーナスチェック結果
		bHighScoreUpdate = false;
		bMaxRensaUpdate = false;
		bPlayerLevelUp = false;
		bCharaUnlock = false;
		bCharaLevelUp = false;
		bVoiceUnlock = false;

		dispLastScore = 0;
		dispPLBScore = 0;
		dispPLB = 0;
		dispGetExp = 0;

		if(listUnlockChara == null) listUnlockChara = new List<int>();
		else listUnlockChara.Clear();
		index_unlock_chara = 0;

		if( listCharaLevelUp == null) listCharaLevelUp = new List<Block.COLOR_TYPE>();
		else listCharaLevelUp.Clear();
		index_levelup_chara = 0;

		if(listCharaVoiceGet == null) listCharaVoiceGet = new List<CharaVoiceData>();
		else listCharaVoiceGet.Clear();
		index_voiceget_chara = 0;

	}

	/// <summary>
	/// Computes and saves all end-of-round results: bonus score, high scores, max chain, player and
	/// character experience, character unlocks and voice unlocks. The dialog states only read what
	/// is set here.
	/// </summary>
	private void CheckGameClearBonus(){
		
		Debug.Log("------------------------ CheckGameClearBonus ------------------------");
		Debug.Log("ハイスコア更新チェック");
		
		//プレイヤーレベルボーナス
		var PLB = DataBase.Instance.GetPlayerLvevelBonusTable( DataBase.Instance.GetPlayerLevel() );
		// PLB is the level bonus factor; dispPLB shows it as a percentage. With a score of 50000
		// and PLB 0.1, the bonus is 5000, dispLastScore is 55000 and dispPLB is 10.
		dispPLB = PLB * 100;

		//プレイヤーレベルボーナスによるボーナススコア
		float score = score_control.GetTotalScore();
		dispPLBScore = PLB * score;
		
		//ボーナスが加算された今回のスコア
		dispLastScore = Mathf.CeilToInt(score + dispPLBScore);
		
		Debug.Log(string.Format("今回のスコア:{0} PLB:{1} dispPLB:{2} dispPLBScore:{3} ボーナス込みのスコア:{4} 前回のハイスコア:{5}",
		                        score, PLB, dispPLB, dispPLBScore, dispLastScore, DataBase.Instance._PlayerInfo.high_score));
		
		//ハイスコア比較
		if(dispLastScore > DataBase.Instance._PlayerInfo.high_score){
			DataBase.Instance._PlayerInfo.high_score = dispLastScore;
			Debug.Log("ハイスコア更新:" + DataBase.Instance._PlayerInfo.high_score);
			
			//ハイスコア更新フラグ
			bHighScoreUpdate = true;
		}else{
			bHighScoreUpdate = false;
		}

		//今週のハイスコア
		if(dispLastScore > DataBase.Instance._PlayerInfo.weekly_high_score){
			DataBase.Instance._PlayerInfo.weekly_high_score = dispLastScore;
			Debug.Log("今週のハイスコア更新:" + DataBase.Instance._PlayerInfo.weekly_high_score);
		}

		FasOperator.SendScore(Mathf.CeilToInt((float)dispLastScore));

		Debug.Log("最大連鎖数更新チェック");
		Debug.Log(string.Format("今回の最大連鎖数:{0} 過去の最大連鎖数:{1}", max_chain_num, DataBase.Instance._PlayerInfo.max_rensa_count));
		if(max_chain_num > DataBase.Instance._PlayerInfo.max_rensa_count){
			DataBase.Instance._PlayerInfo.max_rensa_count = max_chain_num;
			Debug.Log("最大連鎖数更新:" + DataBase.Instance._PlayerInfo.max_rensa_count);
			
			//最大連鎖数更新フラグ
			bMaxRensaUpdate = true;
		}else{
			bMaxRensaUpdate = false;
		}
		
		Debug.Log("プレイヤーレベルアップチェック");
		
		// 経験値獲得計算式
		dispGetExp = 100 + score_control.GetTotalScore() / 10000;
		
		var prevPLV = DataBase.Instance.GetPlayerLevel();
		int prevPlayerExp = DataBase.Instance._PlayerInfo.exp;
		Debug.Log(string.Format("プレイヤーレベルアップチェック  取得経験値:{0} 現在の経験値:{1} prevPLV:{2}",
		                        dispGetExp, prevPlayerExp, prevPLV));
		DataBase.Instance.AddPlayerExp(dispGetExp);
		
		var afterPlayerExp = DataBase.Instance._PlayerInfo.exp;
		var afterPlayerLevel = DataBase.Instance.GetPlayerLevel();
		bPlayerLevelUp = (afterPlayerLevel > prevPLV)? true : false;
		
		Debug.Log(string.Format("afterPlayerExp:{0} afterPlayerLevel:{1} bPlayerLevelUp:{2}",
		                        afterPlayerExp, afterPlayerLevel, bPlayerLevelUp));
		if(bPlayerLevelUp){
			AFOperator.afManager.SendPlayerLvAndScore(afterPlayerLevel, DataBase.Instance._PlayerInfo.high_score);
		}
		
		
		//----------------------------------------------------------------------
		//キャラクター仲間ゲットチェック
		Debug.Log("キャラクターアンロックチェック");
		bCharaUnlock = false;
		
		// Each unlock needs the level to land exactly on its threshold from below it: going from 4
		// to 6 in one round adds nothing for level 5.
		if(prevPLV <= 1 && afterPlayerLevel == 2){
			Debug.Log("有貴姫ゲット");
			listUnlockChara.Add((int)Block.COLOR_TYPE.CHAR_103);
			bCharaUnlock = true;
		}
		if(prevPLV <= 4 && afterPlayerLevel == 5){
			Debug.Log("りよゲット");
			listUnlockChara.Add((int)Block.COLOR_TYPE.CHAR_104);
			bCharaUnlock = true;
		}
		if(prevPLV <= 9 && afterPlayerLevel == 10){
			Debug.Log("茂平ゲット");
			listUnlockChara.Add((int)Block.COLOR_TYPE.CHAR_121);
			bCharaUnlock = true;
		}
		if(prevPLV <= 19 && afterPlayerLevel == 20){
			Debug.Log("風葉ゲット");
			listUnlockChara.Add((int)Block.COLOR_TYPE.CHAR_105);
			bCharaUnlock = true;
		}
		if(prevPLV <= 39 && afterPlayerLevel == 40){
			Debug.Log("信繁ゲット");
			listUnlockChara.Add((int)Block.COLOR_TYPE.CHAR_122);
			bCharaUnlock = true;
		}
		if(prevPLV <= 59 && afterPlayerLevel == 60){
			Debug.Log("沙希ゲット");
			listUnlockChara.Add((int)Block.COLOR_TYPE.CHAR_106);
			bCharaUnlock = true;
		}
		if(prevPLV <= 79 && afterPlayerLevel == 80){
			Debug.Log("紅ゲット");
			listUnlockChara.Add((int)Block.COLOR_TYPE.CHAR_123);
			bCharaUnlock = true;
		}
		
		
		Debug.Log("キャラクターレベルアップチェック");
		bCharaLevelUp = false;
		foreach(int colorType in block_control.listCharaAppearance){
			Debug.Log("メインフィールドに出現したキャラ:" + (Block.COLOR_TYPE)colorType);
			
			// Only characters from CHAR_102 to CHAR_123 that appeared on the field gain
			// experience.
			if((int)Block.COLOR_TYPE.CHAR_102 > colorType || colorType > (int)Block.COLOR_TYPE.CHAR_123){
				continue;
			}
			
			// 経験値獲得計算式
			int calc_get_exp = 100 + score_control.GetTotalScore() / 10000 * (1 + max_chain_num / 5);
			
			int prevCharaExp = DataBase.Instance.GetCharaLevel(colorType);
			// prevCharaExp receives the level from GetCharaLevel and prevCharaLevel receives the
			// exp; the level-up test below compares afterCharaLevel with prevCharaExp.
			int prevCharaLevel = DataBase.Instance.GetCharInfo(colorType).exp;
			
			Debug.Log(string.Format("キャラクターレベルアップチェック  取得経験値:{0} 現在の経験値:{1} 現在のレベル:{2}",
			                        calc_get_exp, prevCharaLevel, prevCharaExp));
			DataBase.Instance.AddCharaExp(colorType, calc_get_exp);
			
			var afterCharaExp = DataBase.Instance.GetCharInfo(colorType).exp;
			var afterCharaLevel = DataBase.Instance.GetCharaLevel(colorType);
			// bCharaLevelUp reflects only the last character checked, but listCharaLevelUp
			// collects every character that leveled.
			bCharaLevelUp = (afterCharaLevel > prevCharaExp)? true : false;
			
			Debug.Log(string.Format("afterCharaExp:{0} afterCharaLevel:{1} bCharaLevelUp:{2}",
			                        afterCharaExp, afterCharaLevel, bCharaLevelUp));
			
			if(bCharaLevelUp){
				listCharaLevelUp.Add((Block.COLOR_TYPE)colorType);
			}
		}
		
		
		//----------------------------------------------------------------------
		//ボイスゲットチェック
		Debug.Log("ボイスアンロックチェック");
		bVoiceUnlock = false;
		int[] charIds = {
			(int)Block.COLOR_TYPE.CHAR_101,
			(int)Block.COLOR_TYPE.CHAR_102,
			(int)Block.COLOR_TYPE.CHAR_103,
			(int)Block.COLOR_TYPE.CHAR_104,
			(int)Block.COLOR_TYPE.CHAR_105,
			(int)Block.COLOR_TYPE.CHAR_106,
			(int)Block.COLOR_TYPE.CHAR_121,
			(int)Block.COLOR_TYPE.CHAR_122,
			(int)Block.COLOR_TYPE.CHAR_123
		};
		// For each character whose voice was played this round, the last drawn voice is passed to
		// SetVoiceGetFlag; when it reports a new voice, the entry is queued for the voice dialog.
		for(int i = 0; i < charIds.Length; i++){
			//ボイスリストに入っている物のうち、今回使用したもの情報を取得
			foreach(CharaVoiceData cvd in _listCharaVoiceData){
				if(cvd.chara_id == charIds[i] && cvd.bUsed == true){
					//このキャラで今回使用したボイスを発見
					
					Debug.Log(string.Format("今回使用したことがあるキャラ:{0} 使用したボイス v:{1}",
					                        (Block.COLOR_TYPE)cvd.chara_id,
					                        cvd.select_index));
					
					//ここで初めて使用したボイスがあるかどうかとDB内のボイスフラグを判別
					//ボイスを獲得していたら獲得ボイス情報クラスにその情報を保持してPlayerPrefへ保存
					bool get = DataBase.Instance.GetCharInfo(cvd.chara_id).SetVoiceGetFlag(cvd.select_index - 1);
					if(get){
						bVoiceUnlock = true;
						Debug.Log(string.Format("ボイス新規獲得 v:{0}", cvd.select_index));
						listCharaVoiceGet.Add(cvd);
					}else{
						Debug.Log(string.Format("ボイス新規獲得では無かった v:{0}", cvd.select_index));
					}
					
				}
			}
		}
		
		//プレイヤー情報、キャラ情報　双方ともセーブしておきましょう
		DataBase.Instance.SavePlayerInfo();
		DataBase.Instance.SaveCharInfo();
	}

	/// <summary>
	/// Read by the result dialog chain; isHighScoreUpdate, isMaxRensaUpdate and isPlayerLevelUp
	/// decide whether their dialogs appear.
	/// </summary>
	private bool isHighScoreUpdate(){
		return bHighScoreUpdate;
	}
	private bool isMaxRensaUpdate(){
		return bMaxRensaUpdate;
	}
	private bool isPlayerLevelUp(){
		return bPlayerLevelUp;
	}
	private bool isCharaUnlock(){
		return bCharaUnlock;
	}
	private bool isCharaLevelUp(){
		return bCharaLevelUp;
	}
	private bool isVoiceUnlock(){
		return bVoiceUnlock;
	}
}
