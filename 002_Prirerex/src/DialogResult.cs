/*
 * Shows the end-of-game result with OK and Cancel buttons. Init plays a sound and wires both
 * buttons and the parent view's onTransEnd handler on its first call only. It then fills the
 * display: the passed high score goes to a child digit control and the passed bonus and experience
 * figures go into text. The player level and the weekly and all-time high scores are read from
 * DataBase. Both buttons share one press lock that onTransEnd reopens.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 終了後の結果表示ダイアログ
/// </summary>
public class DialogResult : MonoBehaviour
{
    //--------------------------------------------------------------
    // Public member  
    //--------------------------------------------------------------
    public System.Action onOk;
    public System.Action onCancel;

    //--------------------------------------------------------------
    // Serialize Field  
    //--------------------------------------------------------------
    [SerializeField]
    private Button btnOk;
    [SerializeField]
    private Button btnCancel;

    public Text txt_LevelBonusPerNum;
    public Text txt_LevelBonusScore;

    public Text txt_PlayerLevel;
    public Text txt_GetExp;

    public Text txt_HiScoreWeek;
    public Text txt_HiScore;

    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    private bool bInit;

    [Header("親UIViewController参照")]
    [SerializeField]
    private Lobby.UIViewController uiViewC;

    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    private bool btnOK = true;

    //--------------------------------------------------------------
    // Event  
    //--------------------------------------------------------------
    public void Init(int high_score, float dispPLBScore, float dispPLB, int dispGetExp)
    {
        SoundManager.instance.PlaySE("se103");

        // 初期化
        if (false == bInit)
        {
            // リスナー登録
            btnOk.onClick.AddListener(() => { ButtonOk(); });
            // Inside the guard so that repeat Init calls do not stack listeners.
            btnCancel.onClick.AddListener(() => { ButtonCancel(); });

            uiViewC.onTransEnd = view => {
                btnOK = true;
            };

            bInit = true;
        }

        // HighScore
        this.GetComponentInChildren<DialogHighScoreDigitControl>().setNumForce(high_score);

        // Player(Pro)Level
        txt_LevelBonusPerNum.text = string.Format("({0:f2}％)", dispPLB);
        // With {0:f2} above, 3.5 shows as (3.50％). {0:N0} rounds to a whole number with group
        // separators, so 1234567.8 shows as 1,234,568 under a culture that groups with commas.
        txt_LevelBonusScore.text = string.Format("{0:N0}", dispPLBScore);

        txt_PlayerLevel.text = string.Format("{0:N0}", DataBase.Instance.GetPlayerLevel());
        txt_GetExp.text = string.Format("{0:N0}", dispGetExp);

        // HighScore
        txt_HiScoreWeek.text = string.Format("{0:N0}", DataBase.Instance._PlayerInfo.weekly_high_score);
        // These read the stored scores from DataBase rather than the high_score argument, so they
        // can differ from the digit display if the caller passes another value.
        txt_HiScore.text = string.Format("{0:N0}", DataBase.Instance._PlayerInfo.high_score);

        // uiSpriteNumコンポーネント
        this.GetComponentInChildren<UISpriteNum>().numValue = DataBase.Instance.GetPlayerLevel();

        // レベルゲージ表示
        this.GetComponentInChildren<UILevelGauge>().SetGaugeProgress();
    }

    private void ButtonOk()
    {
        if (btnOK)
        {
            SoundManager.instance.PlaySE("se106");
            if (onOk != null) onOk();
            btnOK = false;
        }
    }

    private void ButtonCancel()
    {
        if (btnOK)
        {
            SoundManager.instance.PlaySE("se108");
            if (onCancel != null) onCancel();
            btnOK = false;
        }
    }
}
