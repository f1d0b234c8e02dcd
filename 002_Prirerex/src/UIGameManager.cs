/*
 * Holds the in-game dialog objects and the widgets inside them, and exposes write-only properties
 * that push values straight into those widgets. DialogTransition picks a dialog GameObject by the
 * Dialog enum and calls TransStart(view) on its Lobby.UIViewController. Start looks up the
 * HomeMain object for its HomeMainManager, and GoToLobby then uses that manager to leave the game
 * scene. The three volume properties convert between whole-number percentages and slider values.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameManager : MonoBehaviour {

    /// <summary>
    /// Hidden in the inspector because Start fills it by searching for HomeMain. It stays null when
    /// that object is missing.
    /// </summary>
    [HideInInspector]
    public HomeMainManager mainManager;

    [SerializeField]
    [Header("ダイアログGameObject参照設定")]

    //ポーズ
    public GameObject objPause;
    //連鎖数MAX
    public GameObject objMaxChain;
    //キャラボイスゲット
    public GameObject objVoiceGet;
    //キャラレベルアップ
    public GameObject objCharaLvUp;
    //新キャラゲット
    public GameObject objCharaGet;
    //ユーザーレベルゲット
    public GameObject objUserLvUp;
    //ハイスコア記録更新
    public GameObject objHiScore;
    //コンティニュー確認ダイアログ
    public GameObject objContinue;
    //コンティニュー確認ダイアログ
    public GameObject objContinueMove;
    //ライフなしダイアログ
    public GameObject objNoLife;
    //ゲーム終了画面
    public GameObject objGameResult;
    
    [SerializeField]
    [Header("キャラスプライト管理UICharaImage参照")]
    public UICharaImages uiCharaImages;

    //ダイアログ制御スクリプト
    public enum Dialog
    {
        /// <summary>
        /// PAUSE is pinned to 0 and the other members count up from it. Each member needs its own
        /// case in DialogTransition, because the default case does nothing.
        /// </summary>
        PAUSE = 0,          //ポーズ
        MAXCHAIN,           //連鎖数MAX
        VOICE_GET,          //ボイスゲット
        CHARA_LVUP,         //キャラレベルアップ
        CHARA_GET,          //新キャラゲット
        USER_LVUP,          //ユーザーレベルゲット
        HISCORE,            //ハイスコア記録更新
        CONTINUE,           //コンティニュー
        CONTINUE_MOVE,           //コンティニュー
        NOLIFE,             //ライフなし
        RESULT              //終了リザルト
    };

    //音量パラメータ
    public int volBGM
    {
        set
        {
            // Scales a percentage onto the slider, e.g. 75 becomes 0.75. The getter multiplies
            // back and truncates toward zero, so a slider at 0.756 reads as 75.
            slidderVolBGM.value = (float)value / 100;
        }
        get
        {
            return (int)(slidderVolBGM.value * 100);
        }
    }

    public int volSE
    {
        set
        {
            // Uses the same percentage conversion as volBGM, applied to the SE slider.
            slidderVolSE.value = (float)value / 100;
        }
        get
        {
            return (int)(slidderVolSE.value * 100);
        }
    }

    public int volVoice
    {
        set
        {
            slidderVolVoice.value = (float)value / 100;
        }
        get
        {
            return (int)(slidderVolVoice.value * 100);
        }
    }

    [HeaderAttribute("ダイアログポーズ 制御参照")]
    [SerializeField]
    public Slider slidderVolBGM;
    public Slider slidderVolSE;
    public Slider slidderVolVoice;

    //変更されるパラメータ
    public int maxChain
    {
        set
        {
            // This property is write-only: assigning a value forwards it to the sprite-number
            // widget, and code that reads maxChain does not compile.
            uiChainNum.numValue = (value);
        }
    }

    [SerializeField]
    [Header("ダイアログ連鎖数 制御参照")]
    public UISpriteNum uiChainNum;

    [HeaderAttribute("ボイスアンロック関連 制御参照")]
    [SerializeField]
    //画像切り替え(メインをまず切り替える)
    public Image voiceUnlockChara;
    //メッセージ変更
    public Text voiceUnlockInfo;
    //キャラボイス数

    public Text voiceNum;
    //キャラボイスMAX
    public Text voiceMaxNum;

    //変更するパラメータ
    public string charaVoiceUnlockInfo
    {
        set
        {
            voiceUnlockInfo.text = value;
        }
    }
    public int charaVoiceUnlockImg
    {
        set
        {
            // The int is passed to uiCharaImages.GetCharaSpriteL, so uiCharaImages must be
            // assigned first. charaImgLvUp and charaGetImg use the same lookup.
            voiceUnlockChara.sprite = uiCharaImages.GetCharaSpriteL(value);
        }
    }
    public int charaVoiceNum
    {
        set
        {
            // Numbers here are shown as plain text via ToString, unlike the sprite-number widgets
            // used for chain count and levels.
            voiceNum.text = value.ToString();
        }
    }
    public int charaVoiceMaxNum
    {
        set
        {
            voiceMaxNum.text = value.ToString();
        }
    }


    [HeaderAttribute("キャラレベルアップ関連 制御参照")]
    [SerializeField]
    //画像切り替え(メインをまず切り替える)
    public Image levelUpchara;
    //キャラレベル
    public UISpriteNum uiCaraLvNum;

    //変更されるパラメータ
    public int charaLv
    {
        set
        {
            uiCaraLvNum.numValue = (value);
        }
    }

    public int charaImgLvUp
    {
        set
        {
            levelUpchara.sprite = uiCharaImages.GetCharaSpriteL(value);
        }
    }

    [SerializeField]
    [Header("キャラゲット関連 制御参照")]
    //メッセージ変更
    public Text getCharaInfo;

    //画像切り替え(メインをまず切り替える)
    public Image getChara;

    //変更されるパラメータ
    public string charaGetInfo
    {
        set
        {
            getCharaInfo.text = value;
        }
    }
    public int charaGetImg
    {
        set
        {
            getChara.sprite = uiCharaImages.GetCharaSpriteL(value);
        }
    }


    [SerializeField]
    [Header("ユーザーレベルアップ関連 制御参照")]
    //ユーザーレベル
    public UISpriteNum uiUserLvNum;

    //変更されるパラメータ
    public int userLv
    {
        set
        {
            uiUserLvNum.numValue = (value);
        }
    }

    [HeaderAttribute("ハイスコア関連 制御参照")]
    [SerializeField]
    //ハイスコア
    public UISpriteNum uiHiscoreNum;

    //変更されるパラメータ
    public int hiScore
    {
        set
        {
            uiHiscoreNum.numValue = (value);
        }
    }


    [SerializeField]
    [Header("ゲーム終了画面 制御参照")]
    //ハイスコア
    public UISpriteNum uiResultScore;
    //ハートview
    public Lobby.UIHartView uiHartView;
    //レベルボーナス
    public Text uiResultLvBonus;
    //レベルボーナスパーセント
    public Text uiResultLvBonusP;
    //プレイヤーLv
    public Text uiResultPlayerLv;
    //ゲット経験値
    public Text uiResultGetExp;
    //今週のハイスコア
    public Text uiResultWeekHiScore;
    //総当たりハイスコア
    public Text uiResultTotalHiScore;

    //変更されるパラメータ
    public int resultScore
    {
        set
        {
            // The result score goes to a sprite-number widget, while the bonus, level, experience
            // and high-score values below go into plain Text fields.
            uiResultScore.numValue = (value);
        }
    }

    //変更されるパラメータ
    public int resultLvBonus
    {
        set
        {
            uiResultLvBonus.text = value.ToString();
        }
    }

    //変更されるパラメータ
    public int resultLvBonusP
    {
        set
        {
            uiResultLvBonusP.text = value.ToString();
        }
    }

    //変更されるパラメータ
    public int resultPlayerLv
    {
        set
        {
            uiResultPlayerLv.text = value.ToString();
        }
    }

    //変更されるパラメータ
    public int resultGetExp
    {
        set
        {
            uiResultGetExp.text = value.ToString();
        }
    }

    //変更されるパラメータ
    public int resultWeekHiScore
    {
        set
        {
            uiResultWeekHiScore.text = value.ToString();
        }
    }

    //変更されるパラメータ
    public int resultTotalHiScore
    {
        set
        {
            uiResultTotalHiScore.text = value.ToString();
        }
    }

    // Use this for initialization
    void Start () {
        if (GameObject.Find("HomeMain") != null)
        {
            // Find runs a second time to fetch the component. If HomeMain exists without a
            // HomeMainManager, GetComponent returns null and mainManager stays null.
            mainManager = GameObject.Find("HomeMain").GetComponent<HomeMainManager>();
        }
        else
        {
            Debug.Log("HomeMainがありません");
        }
    }

    /// <summary>
    /// ダイアログtypeとボタンの名前がリンクされている
    /// </summary>
    public void DialogTransition(Dialog dialogType, bool view)
    {
        //ダイアログ種類で切り替え
        switch (dialogType)
        {
            //ポーズ
            case Dialog.PAUSE:
                // Each case fetches the UIViewController when it is called, so each dialog object
                // must carry that component. view is passed straight to TransStart.
                objPause.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //連鎖数MAX
            case Dialog.MAXCHAIN:
                objMaxChain.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //ボイスゲット
            case Dialog.VOICE_GET:
                objVoiceGet.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //キャラレベルアップ
            case Dialog.CHARA_LVUP:
                objCharaLvUp.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //新キャラゲット
            case Dialog.CHARA_GET:
                objCharaGet.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //ユーザーレベルアップ
            case Dialog.USER_LVUP:
                objUserLvUp.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //ハイスコア記録更新
            case Dialog.HISCORE:
                objHiScore.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //コンティニュー
            case Dialog.CONTINUE:
                objContinue.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //コンティニュー
            case Dialog.CONTINUE_MOVE:
                objContinueMove.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //ライフなし
            case Dialog.NOLIFE:
                objNoLife.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            //終了リザルト
            case Dialog.RESULT:
                objGameResult.GetComponent<Lobby.UIViewController>().TransStart(view);
                break;
            default:
                break;
        }
    }

    public void GoToLobby()
    {
        if (mainManager != null)
        {
            Debug.Log("Main(Game) to Lobby");
            // Passes the name Main to HomeMainManager.GoToLobby. If Start found no manager, only a
            // log line is written and the scene does not change.
            mainManager.GoToLobby("Main");
        }else
        {
            Debug.Log("シーンを移動出来ません");
        }
    }
}
