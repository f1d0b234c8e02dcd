/*
 * Shows a single number, such as a max chain. Init plays a sound, registers the OK listener and
 * the parent view's onTransEnd handler on its first call only, then passes the value to a child
 * DialogDigitControl. OK plays a sound, calls onOk once and stays locked until onTransEnd fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogMaxChain : MonoBehaviour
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

    [Header("親UIViewController参��E")]
    [SerializeField]
    private Lobby.UIViewController uiViewC;

    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    private bool bInit;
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

            // Assigning rather than adding replaces any handler already set on the same
            // controller; this is the only place the press lock is reopened.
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
