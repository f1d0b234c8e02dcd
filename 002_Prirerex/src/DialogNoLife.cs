/*
 * Shows the out-of-stamina dialog with OK and Cancel buttons and a character picture. Init plays a
 * sound and wires both buttons and the parent view's onTransEnd handler on its first call only. It
 * then picks the picture from the character ID. Either button plays its own sound, calls its
 * callback and locks both buttons through the shared btnOK flag until onTransEnd reopens them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スタミナ終了ダイアログ
/// </summary>
public class DialogNoLife : MonoBehaviour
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

    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    private bool bInit;

    // ダイアログキャラクター画像
    public Image uiImageChara;
    /// <summary>
    /// Indexed by the branches in Init, which use indices 0 to 8, so the array needs at least nine
    /// sprites.
    /// </summary>
    public Sprite[] CharaSprites;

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
    public void Init(int charaID)
    {
        SoundManager.instance.PlaySE("se103");

        // 初期化
        if (false == bInit)
        {
            // リスナー登録
            btnOk.onClick.AddListener(() => { ButtonOk(); });
            // Registered inside the first-call guard because each AddListener call adds another
            // copy, which would fire the handler more than once per click.
            btnCancel.onClick.AddListener(() => { ButtonCancel(); });

            uiViewC.onTransEnd = view => {
                btnOK = true;
            };

            bInit = true;
        }

        // ダイアログキャラクター画像切り替え
        if (charaID == (int)Block.COLOR_TYPE.MIKA)
        {
            // The sprite index does not follow the branch order: SIGEHIRA uses 6, KAZEHA 4,
            // NOBUSIGE 7, SAKI 5 and KURENAI 8. An ID that matches no branch leaves the sprite
            // from the previous Init.
            this.uiImageChara.sprite = this.CharaSprites[0];
        }
        else if (charaID == (int)Block.COLOR_TYPE.REI)
        {
            this.uiImageChara.sprite = this.CharaSprites[1];
        }
        else if (charaID == (int)Block.COLOR_TYPE.YUKI)
        {
            this.uiImageChara.sprite = this.CharaSprites[2];
        }
        else if (charaID == (int)Block.COLOR_TYPE.RIYO)
        {
            this.uiImageChara.sprite = this.CharaSprites[3];
        }
        else if (charaID == (int)Block.COLOR_TYPE.SIGEHIRA)
        {
            this.uiImageChara.sprite = this.CharaSprites[6];
        }
        else if (charaID == (int)Block.COLOR_TYPE.KAZEHA)
        {
            this.uiImageChara.sprite = this.CharaSprites[4];
        }
        else if (charaID == (int)Block.COLOR_TYPE.NOBUSIGE)
        {
            this.uiImageChara.sprite = this.CharaSprites[7];
        }
        else if (charaID == (int)Block.COLOR_TYPE.SAKI)
        {
            this.uiImageChara.sprite = this.CharaSprites[5];
        }
        else if (charaID == (int)Block.COLOR_TYPE.KURENAI)
        {
            this.uiImageChara.sprite = this.CharaSprites[8];
        }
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
            // Cancel clears the same flag as OK, so after either press neither button responds
            // until onTransEnd.
            btnOK = false;
        }
    }
}
