/*
 * Shows the player's new level. Init plays a sound, registers the OK listener and the parent
 * view's onTransEnd handler on its first call only, then passes the level to a child
 * DialogDigitControl. OK plays a sound, calls onOk and ignores presses until onTransEnd reopens
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// PlayerレベルUPダイアログ
/// </summary>
public class DialogPlayerLevelUp : MonoBehaviour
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
    /// Press lock: cleared by ButtonOk after onOk runs and set back only by the onTransEnd handler,
    /// so a double tap calls onOk once.
    /// </summary>
    private bool btnOK = true;

    //--------------------------------------------------------------
    // Event  
    //--------------------------------------------------------------
    public void Init(int value)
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

        // DIGIT
        this.GetComponentInChildren<DialogDigitControl>().setNumForce(value);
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
