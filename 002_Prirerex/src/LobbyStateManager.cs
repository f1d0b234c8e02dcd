//*******************************************************
// ロビー状態のマネージャ
//*******************************************************
using UnityEngine;
using Lobby;
using static DataBase;
using UnityEngine.UI;

/// <summary>
/// Lobby状態マネージャ
/// </summary>
public class LobbyStateManager : MonoBehaviour {
    // LobbyManager保持用
    private UILobbyManager uiLobbyManager;

    #region ロビーメイン表示制御

    [Header("メイン画面表示制御コンポーネント参照")]
    public UISpriteNum uiLvNum;          //LV表示
    public UILevelGauge uiLevelGauge;   // LVゲージ
    public UIHartView uiHart;                 // ハート
    public UISelectCharaView uiSelectChara;// 選択キャラ
    public GameObject objHartTimeDiff;      // 次ハートゲット時間object
    public Text hartTimeDiff;               // 次ハートゲット時間

    #endregion

    #region 各画面制御

    [Header("各画面表示制御コンポーネント参照")]
    public UICharacterView uiCharacterView;// キャラ画面
    public UIOptionView uiOptionView;    // オプション画面
    public UIRecordView uiRecordView;      // 戦績画面
    public UIRankingView uiRankingView;// ランキング
    #endregion

    #region プレイヤー乱数操作

    /// <summary>
    /// Unlock level for each of the eight character slots, in CharactersData order; a character
    /// counts as obtained when player_level is at least its entry. The entries need not be sorted.
    /// </summary>
    [Header("キャラゲットレベルテーブル")]
    public int[] charaGetLv = new int[8];// ゲットレベルテーブル

    #endregion

    // キャラクター参照
    private CharInfo ichiData;
    /// <summary>
    /// Slots 0 to 7 hold database character ids 6 to 13, filled by GetCharactersParam; id 5 is read
    /// separately into ichiData.
    /// </summary>
    private CharInfo[] CharactersData;

    // 保存パラメーター変更監視用変数
    private int _prevHartCount;// 前ハート数
    private int _nowHartCount;// 現ハート数
    /// <summary>
    /// These snapshots hold the high scores last written to the record screen; checkRecordScores
    /// compares against them and rewrites a text only when its value changed.
    /// </summary>
    private int _RecordWholeHiScore;// 戦歴用全体ハイスコア
    private int _RecordWeekHiScore;//戦歴用週間ハイスコア

    void Awake()
    {
        // UILobbyManager must sit on the same GameObject, because hartSubChack calls it to start
        // the game or open the no-life dialog.
        uiLobbyManager = GetComponent<UILobbyManager>();
    }

    void Start()
    {
        // ローカルから保存データを引っ張りUIにセットする
        // ※ロード操作->UIセット
        LoadParams();
    }

    //保存データ読み込みUIセット
    private void LoadParams()
    {
        // 一郎太情報
        ichiData = DataBase.Instance.GetCharInfo(5);

        // 各キャラクター情報
        GetCharactersParam();

        #region メイン画面UIセット

        // プレイヤーLvセット
        uiLvNum.numValue = DataBase.Instance._PlayerInfo.player_level;
        // LVゲージセット
        uiLevelGauge.SetGaugeProgress();

        //選択キャラ表示条件作る
        int pLv = DataBase.Instance._PlayerInfo.player_level;
        // Both loops run over CharactersData.Length, which is 8, so charaGetLv, uiSelectChara and
        // the character view arrays each need at least eight entries. At player level 12, a slot
        // unlocking at 10 shows as obtained and one at 15 does not.
        for(int i=0; i<CharactersData.Length; i++)
        {//レベルを見て取得状態セット
            if(pLv >= charaGetLv[i])
            {//取得 
                uiSelectChara.SetGetState(i, true);
            }else
            {//未取得
                uiSelectChara.SetGetState(i,false);
            }
            // 表示更新
            uiSelectChara.DisplayedUpdate(i);
        }

        #endregion

        #region キャラクター画面UIセット

        // プレイヤーLVセット
        uiCharacterView.playerLv = pLv;
        // 次レベル取得キャラセット
        uiCharacterView.nextGetLv = GetNextCharaGetLv(pLv);
        // 次レベルまでの必要レベル
        uiCharacterView.getRequireLv = GetNextCharaGetLv(pLv) - pLv;
        // 一郎太　ボイス取得数
        uiCharacterView.SetIchiVoiceUnlock(ichiData.GetVoiceNum(), ichiData.voice_max);

        //各キャラクター情報
        for(int i=0; i < CharactersData.Length; i++)
        {
            // 取得条件クリアキャラに情報を更新
            if (pLv >= charaGetLv[i])
            {
                // viewUpdate is false because DisplayedUpdate runs for every slot just below.
                uiCharacterView.SetGetState(i, 
                    CharactersData[i].char_level, 
                    CharactersData[i].GetVoiceNum(),
                    CharactersData[i].voice_max, true,false);
            }else
            {
                // A locked character only has its flag cleared; its level and voice texts keep
                // whatever the scene holds.
                uiCharacterView.getList[i] = false;
            }

            // 取得状態反映
            uiCharacterView.DisplayedUpdate(i);
        }


        #endregion

        #region 戦績画面UIセット

        // The snapshots match the values written below, so checkRecordScores starts with no
        // pending change.
        _RecordWholeHiScore = DataBase.Instance._PlayerInfo.high_score;
        _RecordWeekHiScore = DataBase.Instance._PlayerInfo.weekly_high_score;

        //プレイヤーLvセット
        uiRecordView.playerLv = DataBase.Instance._PlayerInfo.player_level;
        // 最大コンボ数セット
        uiRecordView.textMaxChain.text =UICommon.GetCommaDelimitedStr(DataBase.Instance._PlayerInfo.max_rensa_count);
        // プレイ総数セット
        uiRecordView.textPlayCount.text = UICommon.GetCommaDelimitedStr(DataBase.Instance._PlayerInfo.play_count);
        // ハイスコア（永続、直近４週間）セット
        uiRecordView.textWholeHiScore.text = UICommon.GetCommaDelimitedStr(DataBase.Instance._PlayerInfo.high_score);
        uiRecordView.textWeekHiScore.text = UICommon.GetCommaDelimitedStr(DataBase.Instance._PlayerInfo.weekly_high_score);


        #endregion

        #region オプション画面
        uiOptionView.UIOptionSetup();

        #endregion

    }

    // プレイ後に評価値更新されているか
    public void checkRecordScores()
    {
        // ハイスコア更新確認
        if (_RecordWholeHiScore != DataBase.Instance._PlayerInfo.high_score)
        {//更新されている場合
            uiRecordView.textWholeHiScore.text = UICommon.GetCommaDelimitedStr(DataBase.Instance._PlayerInfo.high_score);
            _RecordWholeHiScore = DataBase.Instance._PlayerInfo.high_score;
        }
        if(_RecordWeekHiScore != DataBase.Instance._PlayerInfo.weekly_high_score)
        {//週間ハイスコアが更新されている時
            uiRecordView.textWeekHiScore.text = UICommon.GetCommaDelimitedStr(DataBase.Instance._PlayerInfo.weekly_high_score);
            _RecordWeekHiScore = DataBase.Instance._PlayerInfo.weekly_high_score;
        }
    }

    //ハート処理
    public void hartSubChack()
    {
        // SubHart(1) returning true means a heart was spent, so the view is refreshed and the game
        // starts; otherwise the no-life dialog opens instead.
        if (HartAddTimer.SubHart(1))
        {
            uiHart.ChangeHartView(HartAddTimer.hartCount, true);
            Debug.Log("ゲームへ移動");
            uiLobbyManager.GoToGame();
        }
        else
        {
            Debug.Log("ハートが無い為ゲームへ遷移出来ません");
            uiLobbyManager.OpenDialogNoLife();
        }
    }


    // プレイヤーLVから次取得キャラを割り出す
    private int GetNextCharaGetLv(int playerLv)
    {
        // Returns the lowest unlock level above playerLv, in whatever order the slots hold them.
        // For example, with {5,20,10} and level 6 it returns 10.
        int next = -1;
        for(int i=0;i < charaGetLv.Length; i++)
        {
            if(playerLv < charaGetLv[i] && (next < 0 || charaGetLv[i] < next))
            {
                next = charaGetLv[i];
            }
        }

        // Returns -1 when no entry is above playerLv, e.g. level 50 with every unlock at 40 or
        // below; the character view shows that as "--".
        return next;
    }

    //キャラパラメーター取得
    private void GetCharactersParam()
    {
        // The array is allocated only on the first call; later calls overwrite the same eight
        // slots with fresh database entries.
        if (CharactersData == null) CharactersData = new CharInfo[8];
        CharactersData[0] = DataBase.Instance.GetCharInfo(6);
        CharactersData[1] = DataBase.Instance.GetCharInfo(7);
        CharactersData[2] = DataBase.Instance.GetCharInfo(8);
        CharactersData[3] = DataBase.Instance.GetCharInfo(9);
        CharactersData[4] = DataBase.Instance.GetCharInfo(10);
        CharactersData[5] = DataBase.Instance.GetCharInfo(11);
        CharactersData[6] = DataBase.Instance.GetCharInfo(12);
        CharactersData[7] = DataBase.Instance.GetCharInfo(13);
    }
}
