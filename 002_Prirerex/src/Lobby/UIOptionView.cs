/*
 * Binds the option dialog's three volume sliders to the SoundManager singleton and opens two
 * configurable web pages. UIOptionSetup runs each time the dialog opens: it attaches the slider
 * listeners once, then copies the current volumes into the sliders. DialogClose saves the sound
 * settings before handing control back through onButtonPush.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    public class UIOptionView : MonoBehaviour 
    {
        #region ButtonView

        #region WebToURL
        [Header("WebToURL")]
        public string urlHowToPlay = "http://";   // 「流れ座でのたしなみ」公式ブログのURL
        public string urlHelp = "http://";    // ご意見箱のURL
        #endregion

        #region Slider
        [Header("音声ボリューム 各種参照")]
        public Slider sliderBGM;    //!< BGM音量スライダー
        public Slider sliderSE;   //!< SE音量スライダー
        public Slider sliderVoice;    //!< Voice音量スライダー
        #endregion

        #region CallBack
        /// <summary>
        /// Guards the listener registration so reopening the dialog does not stack duplicate
        /// handlers on each slider.
        /// </summary>
        bool bInit = false;     //!< 一度初期化したかフラグ

        //CallBacks
        public System.Action onButtonPush;  //!< ボタンを押した時のコールバック
        #endregion

        #region UIOptionSetup関数
        //! OptionDialogを開いた時の初期化設定
        //! SliderのListener追加はonGUIで行うとめっちゃ挙動不審なのでここで行っている
        public void UIOptionSetup() {
            if(!bInit) {
                sliderBGM.onValueChanged.AddListener((float value)=>{       //BGM画面からのスライダー操作をSoundManagerへ反映
                    Singleton<SoundManager>.instance.SetBGMVolume(value);
                });

                sliderSE.onValueChanged.AddListener((float value)=>{        //SE画面からのスライダー操作をSoundManagerへ反映
                    Singleton<SoundManager>.instance.SetSEVolume(value);
                });

                sliderVoice.onValueChanged.AddListener((float value)=>{     //Voice画面からのスライダー操作をSoundManagerへ反映
                    Singleton<SoundManager>.instance.SetVoiceVolume(value);
                });
                bInit = true;
            }

            // The listeners are added before these assignments, so when a slider's value differs,
            // setting it fires onValueChanged, which writes the same volume back to SoundManager.
            sliderBGM.value = Singleton<SoundManager>.instance.GetBGMVolume();  //SoundManagerからのBGM音量情報をスライダーへ反映
            sliderSE.value = Singleton<SoundManager>.instance.GetSEVolume();    //SoundManagerからのSE音量情報をスライダーへ反映
            sliderVoice.value = Singleton<SoundManager>.instance.GetVoiceVolume();  //SoundManagerからのVoice音量情報をスライダーへ反映
        }
        #endregion
        #endregion
        #region Function

        //! ダイアログを閉じる
        public void DialogClose() {
            Singleton<SoundManager>.instance.PlaySE("se108");
            // Volumes change live through the listeners; SoundManager.Save is called here, when
            // the dialog closes.
            Singleton<SoundManager>.instance.Save();
            if(onButtonPush != null) {
                onButtonPush();
            }
        }

        //! 解説用を開く
        public void OpenHowToPlay() {
            Singleton<SoundManager>.instance.PlaySE("se107");
            // Opens whatever string the Inspector assigned; the default holds only the scheme
            // prefix.
            Application.OpenURL(urlHowToPlay);
        }

        //! ヘルプを開く
        public void OpenHelp() {
            Singleton<SoundManager>.instance.PlaySE("se107");
            Application.OpenURL(urlHelp);
        }


        #endregion
    }
}
