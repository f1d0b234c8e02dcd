/*
 * Shows a new high score. Init plays a sound and, on its first call only, hooks the OK button and
 * the parent view controller's transition-end callback. It then hands the score to a child
 * DialogHighScoreDigitControl, which draws it at once. Pressing OK plays a sound, calls onOk and
 * locks the button. The parent view's onTransEnd lifts the lock, so onOk fires once per
 * transition.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HighScore更新ダイアログ
/// </summary>
public class DialogHighScore : MonoBehaviour
{
    //--------------------------------------------------------------
    // Public member  
    //--------------------------------------------------------------
    public System.Action onOk;

    //--------------------------------------------------------------
    // Serialize Field  
    //--------------------------------------------------------------
    [SerializeField]
    private Button btnOk;

    [Header("親UIViewController参照")]
    [SerializeField]
    private Lobby.UIViewController uiViewC;

    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    private bool bInit;
    /// <summary>
    /// Press lock: true lets the next OK press through; ButtonOk clears it and only the onTransEnd
    /// handler sets it back.
    /// </summary>
    private bool btnOK = true;

    //--------------------------------------------------------------
    // Event  
    //--------------------------------------------------------------
    public void Init(int high_score)
    {
        SoundManager.instance.PlaySE("se102");

        // 初期化
        if (false == bInit)
        {
            // リスナー登録
            btnOk.onClick.AddListener(() => { ButtonOk(); });

            uiViewC.onTransEnd = view => {
                btnOK = true;
            };

            bInit = true;
        }

        // HighScore
        this.GetComponentInChildren<DialogHighScoreDigitControl>().setNumForce(high_score);
    }

    private void ButtonOk()
    {
        if (btnOK)
        {
            SoundManager.instance.PlaySE("se107");
            if (onOk != null) onOk();
            btnOK = false;
        }
    }
}
