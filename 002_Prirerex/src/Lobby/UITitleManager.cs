/*
 * Shows the title screen and moves to the lobby through the HomeMainManager found by object name.
 * Start marks the home state as TITLE and opens the title view; GoToLobby plays a sound and moves
 * on only when no transition is running.
 */
using UnityEngine;

namespace Lobby
{
    public class UITitleManager : MonoBehaviour
    {
        #region ButtonView

        #region HomeMainManager
        [HideInInspector]
        public HomeMainManager homeMainManager;   // 本シーンのマネージャー
        #endregion

        #region UIViewController
        [Header("UIViewController参照設定")]
        public UIViewController titleVC;     // タイトル
        #endregion

        #region AudioListener
        [SerializeField]
        [Header("シーンAudioListener参照")]
        AudioListener sceneAL;
        #endregion

        #region WebToURL
        [SerializeField]
        [Header("WebToURL")]
        string urlTwitter = "http://";
        #endregion

        #region MonoBehaviour
        void Start(){
            if(GameObject.Find("HomeMain")!=null){
                // The scene's own AudioListener is switched off only when HomeMain was found;
                // otherwise it stays active.
                homeMainManager = GameObject.Find("HomeMain").GetComponent<HomeMainManager>();

                // シーン上のオーディオリスナーを切る
                sceneAL.enabled = false;
            }
            else{
                Debug.Log("HomeMainがありません");
            }

            HomeMainManager.homeState = HomeMainManager.HomeState.TITLE;
            titleVC.TransStart(true);
        }

        #endregion
        #endregion

        #region function

        //! ロビーへ
        public void GoToLobby(){
            Singleton<SoundManager>.instance.PlaySE("se107");
            // A press during a running transition is ignored apart from the sound effect.
            if(!titleVC.nowTrans){
                homeMainManager.TitleToLobby();
            }
        }

        //! twitterを開く
        public void OpenTwitter(){
            Application.OpenURL(urlTwitter);
        }

        #endregion
    }
}
