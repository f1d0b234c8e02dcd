using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    public class UINoLifeLobbyDialog : MonoBehaviour
    {
        #region ButtonView

        #region Button
        [Header("Button 各種参照")]
        public Button btnClose;   //!< ダイアログを閉じるボタン
        public Button btnPlayMovie;   //!< 動画再生ボタン
        #endregion

        #region CallBack
        public System.Action onClose;   //!< ダイアログを閉じるコールバック
        public System.Action onMoviePlay;   //!< Movieを再生しきるコールバック

        #endregion

        #region Function

        //! UnityAd動画再生
        public void DialogPlayMovie() {
            //UnityAdsの動画が再生できる状態かを確認
            if(AdOperator.CheckUAdsSoldOut() != AdOperator.UAdsStatus.OFFLINE) {
                Debug.Log("ライフゲットの為に動画再生");
                // The handler replaces any earlier one, and onMoviePlay fires only for a completed
                // view ("ok"); a skipped or failed ad leaves the dialog open.
                AdOperator.onUAdsEnd = (state) => {
                    Debug.Log("UnityAds 動画広告終了 state:"+state);
                    if(state == "ok" && onMoviePlay != null) {
                        onMoviePlay();
                    }
                };
                //動画広告を再生
                AdOperator.ShowUnityAds();
            }
            else {
                // Any status other than OFFLINE is treated as playable; OFFLINE shows the error
                // and closes the dialog instead.
                QuickMessage.Show("ネットワークエラー[2]\nネットワーク接続をご確認ください");
                if(onClose != null) {
                    onClose();
                }
            }
        }

        //! ダイアログを閉じる
        public void DialogClose() {
            // Plays the close sound before handing control to the owner, so the sound still plays
            // if the owner destroys this dialog.
            Singleton<SoundManager>.instance.PlaySE("se108");
            if(onClose != null) {
                onClose();
            }
        }

        #endregion

        #endregion
    }
}
