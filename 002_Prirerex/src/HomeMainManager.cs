/*
 * Runs a persistent home scene that loads the game's screens (Splash, Title, Lobby, Main)
 * additively on top of itself and swaps them behind a loading screen. loadNextScene starts the
 * loading-screen transition. When its callback reports success, it unloads the previous scene,
 * runs onUnload, collects garbage and starts LoadAddNextScene, which loads the next scene, runs
 * onLoadDone and ends the transition. TitleToLobby, LobbyToGame and GameToLobby set those
 * callbacks and the static homeState before calling it; the first two also run a check that
 * resends local high scores through FasOperator. Update performs unloads queued by
 * SetUnloadReserve.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.SceneManagement;  // シーンマネージメント

public class HomeMainManager : MonoBehaviour {

	// Sceneステータス
	public enum HomeState
	{	NULL,
		SPRASH,
		TITLE,
		LOBBY,
		RANKINGTOP,
		INGAME
	}

	/// <summary>
	/// Static, so a state set before this scene loads chooses which scene Start loads first; NULL
	/// falls back to SPRASH in Awake.
	/// </summary>
	public static HomeState homeState = HomeState.NULL;

	/// <summary>
	/// Set together by SetUnloadReserve and consumed together in Update.
	/// </summary>
	HomeState unloadReserveScene;
	bool unloadReserve;

	[Header("ロード画面参照")]
	public GameObject objNowLoading;
	Lobby.UIViewController vcNowLoading;

	public AsyncOperation aSyncStatus;

	[Header("デバッグモードフラグ")]
	public bool isDebug;
	[Header("ログ出力フラグ")]
	public bool loggerLogEnabled;

	[Header("ログ画面UI表示フラグ")]
	public bool showLogView;
	[Header("ログ表示用オブジェクト参照")]
	public GameObject objLogView;

	[Header("HomeMain AudioListener参照")]
	[SerializeField]
	AudioListener homeMainAL;

	[Header("各種初期化確認フラグ")]
	public bool firstSetup;  // 最初の起動
	public bool soundLoad;

	//シーン到達後に呼ばれるコールバック
	System.Action onUnload; 
	System.Action onLoadDone;

    #region シーン遷移時コールバック関数ポインタ
	static System.Action mp;

	static System.Action<int> mq;

	static System.Action<int> mr;

	static System.Action<bool> ms;

	static System.Action<bool> mt;

    #endregion

	/// <summary>
	/// Logging stays on only when both isDebug and loggerLogEnabled are set; otherwise it is turned
	/// off and the flag cleared to match.
	/// </summary>
	void Awake(){
		// ログ
		if(isDebug && loggerLogEnabled){
			Debug.logger.logEnabled = loggerLogEnabled;
		}else{
			Debug.logger.logEnabled = false;
            loggerLogEnabled = false;
        }

		// 現在のシーン状態が未設定の場合、デフォルトシーンを割り当て
        if (homeState == HomeState.NULL) {
            homeState = HomeState.SPRASH;
        }

		// シーン遷移共通ロード画面コントローラー参照割り当て
		// VC = ViewController
		vcNowLoading = objNowLoading.GetComponent<Lobby.UIViewController>();
	}

    /// <summary>
    /// Outside debug mode objLogView is hidden with no null check, so it must be assigned.
    /// </summary>
    void Start () {
		// ログ画面オブジェクト
		if(isDebug && objLogView != null){
			objLogView.SetActive(showLogView);
		}else if(!isDebug){
			// デバッグモードではない場合強制非表示に
			objLogView.SetActive(false);
			showLogView = false;
		}

		if(isDebug){
			// スプラッシュとのダイアログを表示させないように
			DataBase.Instance._PlayerInfo.tutorial_step = 0;
		}

        // 最初のロードシーン
        // デバッグ用途でシーン名を指定して開始している場合はこの限りではない
		switch (homeState) {
			// デフォルトシーンはスプラッシュシーン
			case HomeState.SPRASH:
				SceneManager.LoadSceneAsync("Splash",LoadSceneMode.Additive);
				break;
			case HomeState.TITLE:
				SceneManager.LoadSceneAsync("Title",LoadSceneMode.Additive);
				break;
			// Lobby and ranking top share the Lobby scene; INGAME has no case here, so no scene is
			// loaded for it.
			case HomeState.LOBBY:
			case HomeState.RANKINGTOP:
				SceneManager.LoadSceneAsync("Lobby",LoadSceneMode.Additive);
				if(AdOperator.CheckNetwork()){
					// The ad network is set up only once, tracked by AdOperator.iMobSetup.
					if(!AdOperator.iMobSetup){
						AdOperator.IMobileSetup();
					}
					AdOperator.ShowBanner();
				}else{
					QuickMessage.Show("ネットワークエラー[1]\nネットワーク接続をご確認ください");
				}
				AdOperator.ShowBanner();
				break;
		}
    }

	void Update(){
		// Performs at most one queued unload; a second SetUnloadReserve before this runs replaces
		// the first. Lobby and ranking top both unload Lobby, and INGAME unloads Main.
		if(unloadReserve){
			if(unloadReserveScene != HomeState.NULL){
				#region シーンアンロード
				switch (unloadReserveScene) {
					case HomeState.SPRASH:
						SceneUnload("Splash");
						break;
					case HomeState.TITLE:
						SceneUnload("Title");
						break;
					case HomeState.LOBBY:
					case HomeState.RANKINGTOP:
						SceneUnload("Lobby");
						break;
					case HomeState.INGAME:
						SceneUnload("Main");
						break;
				}
				#endregion 

				unloadReserve = false;
				unloadReserveScene = HomeState.NULL;
			}
		}
		

	}

	public void LoadSound(){
		// The soundLoad flag keeps SoundManager.Load from running more than once.
		if(!soundLoad){
			// サウンド生成
			SoundManager.instance.Load();
			soundLoad = true;
		}
	}

	public void TitleToLobby(){
		// アンロード用メソッドを一度リセット
		if(onUnload != null)
		{
			// Cleared so a handler left by an earlier transition does not run when Title unloads.
			onUnload = null;
		}
		
		// ロビーへの遷移処理を登録
		onLoadDone = delegate() {
			if(AdOperator.CheckNetwork()){
				if(!AdOperator.iMobSetup){
					AdOperator.IMobileSetup();
				}
				// アフィリエイト用
				AdOperator.ShowTextPopup();
				AdOperator.ShowBanner();
			}else{
				QuickMessage.Show("ネットワークエラー[1]\nネットワーク接続をご確認ください");
			}
		};

		// フアンスコア処理
		FasScoreChackAndRecovery();

		homeState = HomeState.LOBBY;

        loadNextScene("Lobby", "Title");
	}

	public void LobbyToGame() {
		// アンロード用メソッドを一度リセット
		if(onUnload != null)
		{
			onUnload = null;
		}
		
		// ゲームへの遷移処理を登録
		onLoadDone = delegate() {
			// Turns off this scene's AudioListener once Main has loaded; GameToLobby turns it back
			// on when Main unloads.
			homeMainAL.enabled = false;
		};
		
		homeState = HomeState.INGAME;

		FasScoreChackAndRecovery();

        loadNextScene("Main", "Lobby");
    }
	
	public void GameToLobby() {

		// ロビーへの遷移処理を登録
		onLoadDone = delegate() {
			if(AdOperator.CheckNetwork()){
				if(!AdOperator.iMobSetup){
					AdOperator.IMobileSetup();
					AdOperator.ShowBanner();
				}
				AdOperator.ShowFullscreenInst();
			}else{
				QuickMessage.Show("ネットワークエラー[1]\nネットワーク接続をご確認ください");
			}
			// BGMをロビーのものに変更
			if(soundLoad){
				SoundManager.instance.PlayBGM("bgm01");
			}
		};
		
		homeState = HomeState.LOBBY;

		// アンロード時の処理を登録
		onUnload = delegate() {
			homeMainAL.enabled = true;
		};

		loadNextScene("Lobby", "Main");
	}

	public void GoToLobby(string prevScene){
		// Any scene name other than Title or Main does nothing.
		if(prevScene == "Title"){
			TitleToLobby();
		}else if(prevScene == "Main"){
			GameToLobby();
		}
	}

    //HomeManagerふぁんすこあリカバリ
	public void FasScoreChackAndRecovery(){
		Debug.Log("FAS週間スコア確認＆リカバリ処理");
		// Runs only with a network connection. If a local total high score exists but
		// FasSendHiScore is not set, the total score is checked; otherwise a local weekly score is
		// checked; with neither, both sent flags are set.
		if(AdOperator.CheckNetwork()){
			// 総合ハイスコア処理
			if(DataBase.Instance._PlayerInfo.FasSendHiScore <= 0 &&	DataBase.Instance._PlayerInfo.high_score > 0)
            {
				// Judging by the branches, -2 or lower is a fetch error. A remote score from -1 up
				// to below the local high score resends the local one; on success both sent flags
				// are set and saved. An equal score only sets FasSendHiScore, without saving.
				FasOperator.GetWholeHiScore((score) => {
						// ハイスコアが-1以上ではること
						// かつFAS上のハイスコアよりも値が大きい
						if(score >= -1 && score < DataBase.Instance._PlayerInfo.high_score){
								// FASにスコアをさせる
							if(FasOperator.fasManager != null){
								FasOperator.fasManager.SetScore(DataBase.Instance._PlayerInfo.high_score, (nowSend) => {
										if(nowSend){
												DataBase.Instance._PlayerInfo.FasSendScore = 1;
												DataBase.Instance._PlayerInfo.FasSendHiScore = 1;
												DataBase.Instance.SavePlayerInfo();
												Debug.Log("スコアリカバリ処理：FASへ総合ハイスコアを反映");
										}else{
												Debug.Log("スコアリカバリ処理：FASハイスコア登録エラー");
										}
								});
							}
						}else if(score != -2
							&& score == DataBase.Instance._PlayerInfo.high_score){
							Debug.Log("スコアリカバリ処理：FASハイスコアフラグエラー");
							DataBase.Instance._PlayerInfo.FasSendHiScore = 1;
						// エラー内容本体が以上の際
						}else if(score <= -2){
							Debug.Log("スコアリカバリ処理：FASハイスコア取得エラー");
						}else{
							Debug.Log("スコアリカバリ処理：ハイスコア登録内容エラー");
						}
				});
			// 週間スコア処理
			}else if(DataBase.Instance._PlayerInfo.weekly_high_score > 0){
				// With the weekly score already marked sent, -1 clears the local weekly score.
				// With it unsent, -1 or a lower remote score sends the local weekly score. An
				// equal or higher remote score only repairs a 0 flag, and -2 is logged as an
				// error.
				FasOperator.GetWeekHiScore((score) => {
					// 状態が期間外で、総合ハイスコアが記録されていない場合は
					// 週間スコアは利用、保存しない
					if(DataBase.Instance._PlayerInfo.FasSendScore == 1 
						&& score == -1)
					{
						DataBase.Instance._PlayerInfo.weekly_high_score = 0;
						DataBase.Instance.SavePlayerInfo();

					}else if(
						// 状態が期間外で、まだ何も記録されていない場合登録処理へ
						(DataBase.Instance._PlayerInfo.FasSendScore <= 0 && score == -1)
						// ハイスコアが0以上であること
						// かつFAS上のハイスコアよりも値が大きい
						|| (score >= 0 && score < DataBase.Instance._PlayerInfo.weekly_high_score))
					{
						// FASにスコアをさせる
						if(FasOperator.fasManager != null){
							FasOperator.fasManager.SetScore(DataBase.Instance._PlayerInfo.weekly_high_score, (nowSend) => {
									if(nowSend){
											DataBase.Instance._PlayerInfo.FasSendScore = 1;
											DataBase.Instance.SavePlayerInfo();
											Debug.Log("スコアリカバリ処理：FASへ週間ハイスコアを反映");
									}else{
											Debug.Log("スコアリカバリ処理：FAS週間ハイスコア登録エラー");
									}
							});
						}
					}else if(score >= DataBase.Instance._PlayerInfo.weekly_high_score){
							Debug.Log("スコアリカバリ必要無し");
							// フラグが変更されていないのに、FAS上でスコアが確認され、差分が無い場合
							// フラグ修正処理
							if(DataBase.Instance._PlayerInfo.FasSendScore == 0){
								DataBase.Instance._PlayerInfo.FasSendScore = 1;
								DataBase.Instance.SavePlayerInfo();
							}
					// エラー内容本体が以上の際
					}else if(score == -2){
						Debug.Log("スコアリカバリ処理：FAS週間スコア取得エラー");
					}
				});
			}else{
				// クライアントに週間スコアが何も記録されていない場合
				Debug.Log("クライアントスコア無し");
				// 週間スコア送付済みフラグを１にする
				DataBase.Instance._PlayerInfo.FasSendScore = 1;
				// These flags are set in memory only; nothing is saved here.
				DataBase.Instance._PlayerInfo.FasSendHiScore = 1;
			}
		}else{
			QuickMessage.Show("スコア確認エラー[1]\nネットワーク接続をご確認ください");
		}
 	}

	public void  FirstSetup(){
		StartCoroutine(CoFirstSetup());
	}

	/// <summary>
	/// After a short wait it sets up ads, loads sound, plays the company voice and loads Title
	/// asynchronously, then marks firstSetup.
	/// </summary>
	IEnumerator CoFirstSetup(){
		yield return new WaitForSeconds(0.0333f);

        // アドネットワーク初期化
        AdOperator.IMobileSetup();

        // サウンド読み込み
        LoadSound();
		SoundManager.instance.PlayCompanyVoice();

		SceneLoad("Title",true);
		firstSetup = true;
	}

	public void PlayDelayVoiceAndBGM(){
		StartCoroutine(CoDelayPlayVoiceAndBGM());
	}
	
	/// <summary>
	/// Plays the title voice shortly after the call and starts bgm01 half a second after the voice.
	/// </summary>
	IEnumerator CoDelayPlayVoiceAndBGM(){
		yield return new WaitForSeconds(0.0333f);
		SoundManager.instance.PlayTitleVoice();
		yield return new WaitForSeconds(0.5f);
		SoundManager.instance.PlayBGM("bgm01");
	}

	public void SceneLoad(string sceneName , bool asyncMode = true){
		// Skips "none" and scenes already loaded, so this method never adds the same scene twice.
		if(sceneName != "none" && !CheckSceneExixt(sceneName)){
			if(asyncMode){
				SceneManager.LoadSceneAsync(sceneName,LoadSceneMode.Additive);		// 非同期
			}else{
				SceneManager.LoadScene(sceneName,LoadSceneMode.Additive);			// 同期
			}
		}
	}

	/// <summary>
	/// The unload happens on the next Update, not here.
	/// </summary>
	public void SetUnloadReserve(HomeState scene){
		unloadReserveScene = scene;
		unloadReserve = true;
	}

	private void SceneUnload(string sceneName){
		#region /////////////////////// シーン状態の確認 ///////////////////////
		// シーン名が空白ではない かつ　Sceneの数分チェックを繰り返す
		if(sceneName != "none" && CheckSceneExixt(sceneName)){
			// アンロード
			SceneManager.UnloadScene(sceneName);
		}
		#endregion
	}

	//アッドシーンがメモリ中に残っているかを調べるメソッド
	private bool CheckSceneExixt(string sceneName){
		// Scene数分チェックを繰り返す
		for (int i = 0; i < SceneManager.sceneCount; i++) {
			// Matches by name across every currently loaded scene, including this home scene.
			if(SceneManager.GetSceneAt(i).name == sceneName) {
				return true;
			}
		}
		return false;
	}

	// NowLoading前処理
	private void CheckAndDestEventSystem(){
		// Called right before the next scene loads; only the first object named EventSystem is
		// found and destroyed.
		GameObject objEventSys = GameObject.Find("EventSystem");
		if(objEventSys != null){
			Destroy(objEventSys);
		}
	}

	// シーン遷移
	public void loadNextScene(string nextName, string prevName = "none"){

        //----------------------------
        // ロード画面が暗転したら、指定シーンの切り替え
        //----------------------------
        vcNowLoading.onTransEnd = delegate(bool flag) {
				// On a false flag the error is only logged; the loading screen stays up, since
				// TransStart(false) is called only at the end of LoadAddNextScene.
				if(flag){
					// 遷移終了
					if(prevName != "none" && CheckSceneExixt(prevName)){

						// onUnload runs only when the previous scene was found loaded and unloaded
						// here.
						SceneManager.UnloadScene(prevName);
						if(onUnload != null){
							onUnload();
						}
					}

					// ガベージコレクション
					System.GC.Collect();

					StartCoroutine(LoadAddNextScene(nextName));
				}else{
					Debug.Log("シーン遷移エラー");
				}
			};

		//ロード画面遷移開始
		vcNowLoading.TransStart(true);


	}

	IEnumerator LoadAddNextScene(string nextScene){

		// Sceneの切り替え前にEventSystemを破棄
		CheckAndDestEventSystem();

		// 非同記シーン読み込み
		AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);
		sceneAsync.allowSceneActivation = true;
		// Waits at most 600 frames; after that it runs onLoadDone and ends the loading screen even
		// if the load has not finished.
		for(int i = 0; i < 600; i++){
			yield return new WaitForEndOfFrame();
			if(sceneAsync.isDone){
				break;
			}
		}

		// 完了コールバック
		if(onLoadDone != null){
			onLoadDone();
		}
		
		yield return new WaitForEndOfFrame();
		// ロード画面遷移終了
		vcNowLoading.TransStart(false);
		// loadNextScene installs a new handler on each transition, so clearing it here leaves no
		// stale switch attached.
		vcNowLoading.onTransEnd = null;

	}
}
