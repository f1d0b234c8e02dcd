/*
 * Runs the splash screen. It opens the splash view and keeps it up until splashTime seconds have
 * passed and HomeMainManager reports firstSetup, then closes it. The view controller reports each
 * finished transition to ViewTransEnd. After the opening transition it starts home setup; after
 * the closing one it starts the delayed voice and BGM and reserves the splash for unloading.
 */
using UnityEngine;

namespace Lobby
{
    public class UISprashManager : MonoBehaviour
    {
        #region ButtonView

        #region HomeMainManager
        [HideInInspector]
        public HomeMainManager homeMainManager;   // 本シーンのマネージャー
        #endregion

        #region UIViewController
        [Header("UIViewController参照設定")]
        public UIViewController splashVC;    //!< UISplashViewのVC
        #endregion

        #region parameter
        [Header("表示時間")]
        public float splashTime; // スプラッシュ画面表示時間
        #endregion

        #region Bool
        [Header("状態確認用フラグ")]
        public bool next; //!< スプラッシュ終わった
        #endregion

        #region private
        float _nextTime=0f;
        #endregion
        #region MonoBehaviour
        void Start(){
            // スプラッシュ画面が生成される時には、すでにHomeMainは生成されているので、その参照を取れるようにしておく
            if(GameObject.Find("HomeMain")!=null){
                homeMainManager = GameObject.Find("HomeMain").GetComponent<HomeMainManager>();
            }
            else{
                Debug.Log("HomeMainがありません");
            }

            // Example: with splashTime 2 and Start at Time.time 10, the splash may close on the
            // first frame after 12 where firstSetup is true.
            _nextTime = Time.time + splashTime;
            //アニメーション開始
            splashVC.onTransEnd = (bool flg) => {
                ViewTransEnd(flg);
            };
            splashVC.TransStart(true);
        }

        void Update(){
            // Without a HomeMainManager the splash is never closed from here.
            if(homeMainManager!=null){
                if(!next && homeMainManager.firstSetup){
                    if(_nextTime < Time.time){
                        //アニメーション終了
                        splashVC.TransStart(false);
                        next = true;
                    }
                }
            }
        }
        #endregion
        #endregion

        #region function
        //! アニメーション終了
        public void ViewTransEnd(bool flg){
            if(flg)
            {
                if(homeMainManager!=null){
                    homeMainManager.FirstSetup();
                }
            }
            else{
                if(homeMainManager!=null){
                    homeMainManager.PlayDelayVoiceAndBGM();
                }

                if(next && homeMainManager!=null){
                    homeMainManager.SetUnloadReserve(HomeMainManager.HomeState.SPRASH);
                }
            }
        }
        #endregion
    }
}
