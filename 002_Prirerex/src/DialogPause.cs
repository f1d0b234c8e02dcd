/*
 * Shows the pause dialog with volume sliders for BGM, sound effects and voice. On its first call
 * only, Init wires the close button, makes each slider write its value straight to SoundManager,
 * and hooks the parent view's onTransEnd. Every call then loads the current volumes into the
 * sliders. Closing plays a sound, saves the volumes, calls onCancel and locks the button until
 * onTransEnd fires.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ポーズダイアログ
/// </summary>
public class DialogPause : MonoBehaviour
{
    //--------------------------------------------------------------
    // Public member  
    //--------------------------------------------------------------
    public System.Action onCancel;

    //--------------------------------------------------------------
    // Serialize Field  
    //--------------------------------------------------------------
    [SerializeField]
    private Button btnCancel;

    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    private bool bInit;

    // 音量設定スライダー
    public Slider slider_bgm;
    public Slider slider_se;
    public Slider slider_volume;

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
    public void Init()
    {
        SoundManager.instance.PlaySE("se111");

        // 初期化
        if (false == bInit)
        {
            // リスナー登録
            btnCancel.onClick.AddListener(() => { ButtonCancel(); });

            // These listeners are registered before Init loads the volumes below. As a result,
            // each of those assignments that changes a slider also raises onValueChanged and
            // writes the same volume back. While dragging, changes apply at once but are saved
            // only when the dialog closes.
            slider_bgm.onValueChanged.AddListener((float value) => { SoundManager.instance.SetBGMVolume(value); });
            slider_se.onValueChanged.AddListener((float value) => { SoundManager.instance.SetSEVolume(value); });
            slider_volume.onValueChanged.AddListener((float value) => { SoundManager.instance.SetVoiceVolume(value); });

            uiViewC.onTransEnd = view => {
                btnOK = true;
            };

            bInit = true;
        }

        //Valueの設定
        slider_bgm.value = SoundManager.instance.GetBGMVolume();
        slider_se.value = SoundManager.instance.GetSEVolume();
        slider_volume.value = SoundManager.instance.GetVoiceVolume();
    }

    private void ButtonCancel()
    {
        if (btnOK)
        {
            // This close path is the only place the slider volumes are saved.
            SoundManager.instance.PlaySE("se108");

            //スライダー値の保存
            SoundManager.instance.Save();

            if (onCancel != null) onCancel();
            btnOK = false;
        }

    }
}
