//**************************************************
// ロビー内部遷移マネージャー
//**************************************************
using UnityEngine;
using System.Collections;

namespace Lobby
{
    /// <summary>
    /// _objNowScreen tracks the visible screen, and isUITrans blocks a second screen change until
    /// the current transition reports its end.
    /// </summary>
    public class UILobbyManager : MonoBehaviour
    {

        // 参照
        [HideInInspector]
        public HomeMainManager homeMainManager;

        // ロビーステート
        public enum LobbyState
        {
            LOBBY,
            OPTION,
            CHARCTER,
            RANKING,
            RECORD,
            GAME
        }

        #region 各画面GameObject参照


        [Header("画面GameObject参照設定")]
        public GameObject objLobbyMain;// メインロビー
        public GameObject objCharacter;// キャラ画面

        // ランキング
        public GameObject objRanking;// ランキング

        public GameObject objRecord;// 戦績
        public GameObject objDialogGeneric;             // ジェネリックダイアログ
        public GameObject objDialogOption;
        public GameObject objDialogNoLife;// 無料利用限界ダイアログ              
        // 遷移制御 一郎太ボタン重複押し
        [Header("遷移状態")]
        public LobbyState nowState;// 現在位置

        [SerializeField]
        [Header("シーンAudioListener参照")]
        private AudioListener sceneAL;
        #endregion

        [Header("クリック防止用objEventSystem参照")]
        [SerializeField]
        private GameObject objEventSystem;

        [Header("LobbyStateManager参照")]
        [SerializeField]
        private LobbyStateManager lobbyStateManager;


        #region 遷移制御
        private float _endTime;

        //外部ブラウザ表示操作
        private bool openFASGUI = false;
        //遷移操作処理
        private bool isUITrans = false;             // UI画面遷移フラグ
        /// <summary>
        /// Set when a no-life dialog button starts closing the dialog, and cleared when its
        /// transition reports false, so extra presses during the animation are ignored.
        /// </summary>
        private bool isUIDialogTrans = false;       // UIダイアログ画面遷移フラグ
        #endregion

        #region デバック用
        [Header("デバッグモードフラグ")]
        public bool debugMode = false;
        #endregion

        //処理分離 Now画面''更新用process
        private GameObject _objNowScreen;
        /// <summary>
        /// Holds the last dialog opened; CloseDialog acts on this one, so opening another dialog
        /// changes what it closes.
        /// </summary>
        private GameObject _objNowDialog;

        void Start()
        {
            // HomeMainのコンポーネント取得
            if (GameObject.Find("HomeMain") != null)
            {
                // When a HomeMain object exists, this scene's AudioListener is disabled and
                // debugMode follows HomeMainManager.isDebug. Otherwise homeMainManager stays null
                // and InGameDelayTransition only logs.
                homeMainManager = GameObject.Find("HomeMain").GetComponent<HomeMainManager>();
                sceneAL.enabled = false;
                debugMode = homeMainManager.isDebug;
            }
            else
            {
                Debug.Log("HomeMainがありません");
            }


            //初期設定
            nowState = LobbyState.LOBBY;//現状態
            // The lobby main screen starts as the current screen, so the first return to the lobby
            // has a screen to close.
            _objNowScreen = objLobbyMain;// 現画面
            //遷移設定 初期表示 アニメ
            objLobbyMain.GetComponent<UIViewController>().TransStart(true);
        }


        // ゲーム画面へ遷移処理
        public void GoToGame()
        {
            // A tutorial_step of 0 or below sends the player through the tutorial first; finishing
            // it sets the step to 1. Both paths wait 1 second before acting.
            Singleton<SoundManager>.instance.PlaySE("se107");

            //チュートリアルチェック
            if (DataBase.Instance._PlayerInfo.tutorial_step <= 0)
            {
                StartCoroutine(TutrialDelayTransition(1.0f));
            }
            else
            {
                //ゲーム遷移
                StartCoroutine(InGameDelayTransition(1.0f));
            }
        }

        /// 各種ボタン制御

        //戻るボタン押上時挙動
        public void GoToLobbyMain()
        {
            Singleton<SoundManager>.instance.PlaySE("se108");
            CategoryCloseAndOpen(objLobbyMain);

            nowState = LobbyState.LOBBY;
        }

        //キャラクター画面遷移ボタン
        public void GoToCharacter()
        {
            Singleton<SoundManager>.instance.PlaySE("se107");
            CategoryCloseAndOpen(objCharacter);

            nowState = LobbyState.CHARCTER;
        }

        //ランキング画面遷移
        public void GoToRanking()
        {
            // ランキング情報更新
            objRanking.GetComponent<UIRankingView>().LoadFASRankAndScore();

            Singleton<SoundManager>.instance.PlaySE("se107");
            CategoryCloseAndOpen(objRanking);

            nowState = LobbyState.RANKING;
        }

        //遷移ボタン　戦績
        public void GoToRecord()
        {
            // パラメーター確認
            lobbyStateManager.checkRecordScores();

            // checkRecordScores rewrites the high-score texts first, so scores from the latest
            // play are shown as the record screen opens.
            Singleton<SoundManager>.instance.PlaySE("se107");
            CategoryCloseAndOpen(objRecord);

            nowState = LobbyState.RECORD;
        }

        //ランキング画面ボタン
        public void ShowFsLeaderbord()
        {
            Singleton<SoundManager>.instance.PlaySE("se107");


            // openFASGUI blocks a second opening of the leaderboard GUI. It is cleared, and the
            // banner restored, only by the close callback registered below.
            if (!openFASGUI)
            {
                openFASGUI = true;
                AdOperator.HideBanner();
                if (FasOperator.fasManager != null)
                {
                    FasOperator.fasManager.onLeaderboardClose = () =>
                    {
                        openFASGUI = false;
                        AdOperator.ShowBanner();
                    };
                }
                // ブラウザを開く
                FasOperator.ShowLeaderboard(true);
            }
        }

        //__Category系遷移
        //引数：次の画面のObject
        public void CategoryCloseAndOpen(GameObject objNextScreen)
        {
            // Only one screen change runs at a time; calls made while isUITrans is set are
            // dropped, not queued.
            if (!isUITrans)
            {// 遷移中でないなら処理を行う
                isUITrans = true;

                // 戦績->メインロビーへの遷移で一時停止処理
                if (objNextScreen == objLobbyMain)
                {
                    // On a return to the lobby, the lobby opens while the current screen closes at
                    // the same time, and the lock is released when the closing screen's transition
                    // ends.
                    objNextScreen.GetComponent<UIViewController>().TransStart(true);
                    _objNowScreen.GetComponent<UIViewController>().onTransEnd = (flg) =>
                    {
                        isUITrans = false;
                    };
                    _objNowScreen.GetComponent<UIViewController>().TransStart(false);
                }
                else if (_objNowScreen == objCharacter && objNextScreen == objRecord)
                {
                    // From the character screen to the record screen, the record screen opens
                    // first, and the character screen is closed only after that opening reports
                    // true.
                    objNextScreen.GetComponent<UIViewController>().onTransEnd = (flg) =>
                    {
                        if (flg)
                        {// UIViewCable('bool(false) ->bool(true)')
                            //完全に画面が見えなくなったポイントでbool(false)指示
                            objCharacter.GetComponent<UIViewController>().TransStart(false);
                        }
                        isUITrans = false;
                    };
                    objNextScreen.GetComponent<UIViewController>().TransStart(true);
                }
                else
                {
                    // Every other change assumes it starts from the lobby main screen. It opens
                    // the target and, once that reports true, closes objLobbyMain rather than
                    // _objNowScreen.
                    objNextScreen.GetComponent<UIViewController>().onTransEnd = (flg) =>
                    {
                        if (flg)
                        {// UIViewCable('bool(false) ->bool(true)')
                            //完全に画面が見えなくなったポイントでbool(false)指示
                            objLobbyMain.GetComponent<UIViewController>().TransStart(false);
                        }
                        isUITrans = false;
                    };
                    objNextScreen.GetComponent<UIViewController>().TransStart(true);
                }

                // Updated immediately, before any animation ends, so the next call already treats
                // the new screen as current.
                _objNowScreen = objNextScreen;

            }
        }

        //__ダイアログ系遷移
        public void OpenDialogOption()
        {
            Singleton<SoundManager>.instance.PlaySE("se107");

            //コールバック
            if (objDialogOption.GetComponent<UIOptionView>().onButtonPush == null) objDialogOption.GetComponent<UIOptionView>().onButtonPush = CloseDialog;

            // The option dialog's callback is set to CloseDialog only once; making it the current
            // dialog lets that callback close it.
            _objNowDialog = objDialogOption;
            objDialogOption.GetComponent<UIViewController>().TransStart(true);
        }
        //no life ダイアログ表示
        public void OpenDialogNoLife()
        {
            Singleton<SoundManager>.instance.PlaySE("se107");

            // Both handlers are assigned only while null, so later openings reuse the first ones.
            // Playing the movie adds one heart and refreshes the heart view before the dialog
            // closes.
            if (objDialogNoLife.GetComponent<UINoLifeLobbyDialog>().onMoviePlay == null) objDialogNoLife.GetComponent<UINoLifeLobbyDialog>().onMoviePlay = () =>
            {
                if (!isUIDialogTrans)
                {
                    isUIDialogTrans = true;

                    HartAddTimer.AddHart(1);
                    lobbyStateManager.uiHart.ChangeHartView(HartAddTimer.hartCount, true);

                    CloseDialog();
                }
            };
            if (objDialogNoLife.GetComponent<UINoLifeLobbyDialog>().onClose == null) objDialogNoLife.GetComponent<UINoLifeLobbyDialog>().onClose = () => {
                if (!isUIDialogTrans)
                {
                    isUIDialogTrans = true;
                    CloseDialog();
                }
            };
            _objNowDialog = objDialogNoLife;

            // Replaced on every opening. When the transition reports false, isUIDialogTrans is
            // cleared so the dialog's buttons respond again next time.
            objDialogNoLife.GetComponent<UIViewController>().onTransEnd = (flg) =>
            {
                if (!flg)
                {
                    isUIDialogTrans = false;
                }
            };
            //ダイアログ遷移
            objDialogNoLife.GetComponent<UIViewController>().TransStart(true);
        }

        //ダイアログ共通（OPEN）GO系遷移アニメ終了
        public void CloseDialog()
        {
            // Closes whichever dialog was opened last; with none opened, it only logs.
            if (_objNowDialog != null)
            {
                _objNowDialog.GetComponent<UIViewController>().TransStart(false);
            }
            else
            {
                Debug.Log("対象ダイアログがありません");
            }
        }


        //ゲーム遷移操作
        private IEnumerator InGameDelayTransition(float delayTime)
        {
            //イベントシステム無効化
            objEventSystem.SetActive(false);

            // Input stays disabled for the whole delay and is not re-enabled on this path, so no
            // further taps register before the game starts.
            yield return new WaitForSeconds(delayTime);

            if (homeMainManager != null)
            {
                //ゲーム遷移
                nowState = LobbyState.GAME;
                homeMainManager.LobbyToGame();
            }
            else
            {
                Debug.Log("homeMainManagerがありません");
            }
        }
        /// <summary>
        /// The end-of-tutorial handler is registered before the delay. After 1 second the tutorial
        /// is shown and input returns, while the game start waits for that handler.
        /// </summary>
        private IEnumerator TutrialDelayTransition(float delayTime)
        {
            //イベントシステム無効化
            objEventSystem.SetActive(false);
            //ゲーム遷移
            objTutorial.GetComponent<UITutorial>().onEndTutorial = (skip,page) =>
            {
                // Setting tutorial_step to 1 sends the next GoToGame down the direct game path.
                DataBase.Instance._PlayerInfo.tutorial_step = 1;
                // チュートリアル終了通知
                AFOperator.afManager.SendTutorialCompletion(skip, page);

                nowState = LobbyState.GAME;
                homeMainManager.LobbyToGame();
            };
            // 遅延操作
            yield return new WaitForSeconds(delayTime);
            // チュートリアル表示
            objTutorial.SetActive(true);
            objEventSystem.SetActive(true);//イベントシステム戻し
        }
        /// <summary>
        /// Must be assigned in the scene, because TutrialDelayTransition activates it and sets its
        /// end handler.
        /// </summary>
        public GameObject objTutorial;
    }
    
}
