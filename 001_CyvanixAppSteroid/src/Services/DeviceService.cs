/*
 * Watches the screen each frame and raises the static OnScreenSizeChanged event when the width,
 * height or device orientation differs from the values last seen. The constructor starts the
 * polling coroutine on the component returned by client.GetMono(), and it keeps running as long as
 * that component runs coroutines.
 */
using System;
using System.Collections;
using Cyvanix.AppSteroid.Models;
using UnityEngine;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Services {
    ///<summary>
    /// Appの情報にアクセスするサービスクラス
    ///</summary>
    public class DeviceService : MonoBehaviour
    {
        #region インスタンスフィールド
        protected FASClient client;
        /// <summary>
        /// Starts at the enum default value, so any other orientation reported on the first frame
        /// raises the event at once.
        /// </summary>
        private DeviceOrientation postDeviceOrientation;
        private float postScreenWidth = Screen.width;
        private float postScreenHeight = Screen.height;

        /// <summary>
        /// Static, so subscribers stay attached across all instances until they unsubscribe.
        /// </summary>
        public static event Action OnScreenSizeChanged;
        #endregion

        #region コンストラクタ
        ///<summary>
        /// コンストラクタ
        ///</summary>
        public DeviceService(FASClient client) {
            this.client = client;
            this.client.GetMono().StartCoroutine(DeviceOrientationObserver());
        }
        #endregion

        #region メソッド

        private IEnumerator DeviceOrientationObserver() {
            while(true) {
                if(postScreenWidth != Screen.width || 
                    postScreenHeight != Screen.height || 
                    Input.deviceOrientation != postDeviceOrientation
                ){
                    if(OnScreenSizeChanged != null) {
                        OnScreenSizeChanged();
                    }
                    postScreenWidth = Screen.width;
                    postScreenHeight = Screen.height;
                    postDeviceOrientation = Input.deviceOrientation;
                }
                // Yielding a plain value resumes the loop on the next frame, so changes are seen
                // at most one frame late.
                yield return 1;
            }
        }
        #endregion
    }
}
