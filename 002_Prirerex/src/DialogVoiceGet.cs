/*
 * Announces a newly obtained character voice. Init first plays that voice through SoundManager
 * from the data's character ID and index, and wires the OK button and the parent view's onTransEnd
 * handler on its first call only. It then writes the character's voice count and a name-and-number
 * label and picks a character picture. OK plays a sound, calls onOk and locks until onTransEnd.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ボイス獲得ダイアログ
/// </summary>
public class DialogVoiceGet : MonoBehaviour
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
    private bool btnOK = true;

    //--------------------------------------------------------------  
    // Serialize Field  
    //--------------------------------------------------------------  
    public Image uiImageChara;
    /// <summary>
    /// Needs at least nine entries, as Init indexes 0 to 8.
    /// </summary>
    public Sprite[] CharaSprites;

    public Text txt_VoiceNo;
    public Text txt_VoiceCnt;

    //--------------------------------------------------------------
    // Event  
    //--------------------------------------------------------------
    public void Init(MainControl.CharaVoiceData data)
    {
        // The int character ID is cast to Block.COLOR_TYPE here but compared as an int in the
        // branches below, so both rely on the same numbering.
        SoundManager.instance.PlaySkillVoice((Block.COLOR_TYPE)data.chara_id, data.select_index);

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

        int chara_id = data.chara_id;
        int voice_no = data.select_index;
        // Shows owned over total voices for the character: the count part reads ( 12 / 30 ) when
        // GetVoiceNum returns 12 and voice_max is 30.
        this.txt_VoiceCnt.text = string.Format("ボイス数( {0} / {1} )", DataBase.Instance.GetCharInfo(chara_id).GetVoiceNum(), DataBase.Instance.GetCharInfo(chara_id).voice_max);
        // Each branch sets the label and the sprite together, with the same sprite indices as
        // DialogNoLife: SIGEHIRA 6, KAZEHA 4, NOBUSIGE 7, SAKI 5, KURENAI 8. An unmatched ID
        // leaves both label and sprite from the previous Init, while the voice count above is
        // still refreshed.
        if (chara_id == (int)Block.COLOR_TYPE.MIKA)
        {
            // voice_no is the raw select_index, so an index of 0 is shown as No.0.
            txt_VoiceNo.text = string.Format("一朗太 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[0];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.REI)
        {
            txt_VoiceNo.text = string.Format("麗 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[1];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.YUKI)
        {
            txt_VoiceNo.text = string.Format("有貴姫 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[2];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.RIYO)
        {
            txt_VoiceNo.text = string.Format("りよ No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[3];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.SIGEHIRA)
        {
            txt_VoiceNo.text = string.Format("茂平 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[6];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.KAZEHA)
        {
            txt_VoiceNo.text = string.Format("風葉 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[4];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.NOBUSIGE)
        {
            txt_VoiceNo.text = string.Format("信繁 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[7];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.SAKI)
        {
            txt_VoiceNo.text = string.Format("沙希 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[5];
        }
        else if (chara_id == (int)Block.COLOR_TYPE.KURENAI)
        {
            txt_VoiceNo.text = string.Format("紅 No.{0}", voice_no);
            this.uiImageChara.sprite = this.CharaSprites[8];
        }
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
