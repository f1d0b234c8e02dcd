/*
 * Applies a stored orientation and the set of allowed auto-rotation directions to Unity's Screen
 * in one call. DeviceRotationSetting holds the values, with all four rotation flags allowed by
 * default, and DeviceRotationControll.Set copies them onto Screen while ignoring a null setting.
 */
using UnityEngine;


namespace Cyvanix.AppSteroid.Util
{
    public class DeviceRotationSetting
    {
        public ScreenOrientation orientation;
        public bool portrait = true;
        public bool portraitUpsideDown = true;
        public bool landscapeRight = true;
        public bool landscapeLeft = true;

        public DeviceRotationSetting(){}

        public DeviceRotationSetting( ScreenOrientation orientation, bool portrait, bool portraitUpsideDown, bool landscapeRight, bool landscapeLeft ){
            this.orientation = orientation;
            this.portrait = portrait;
            this.portraitUpsideDown = portraitUpsideDown;
            this.landscapeRight = landscapeRight;
            this.landscapeLeft = landscapeLeft;
        }
    }

    public class DeviceRotationControll : MonoBehaviour {

        public static void Set(DeviceRotationSetting deviceRotationSetting){
            if(deviceRotationSetting == null){
                return;
            }
            // The autorotate flags decide which orientations the device may turn to when
            // orientation is ScreenOrientation.AutoRotation.
            Screen.orientation = deviceRotationSetting.orientation;
            Screen.autorotateToPortrait = deviceRotationSetting.portrait;
            Screen.autorotateToPortraitUpsideDown = deviceRotationSetting.portraitUpsideDown;
            Screen.autorotateToLandscapeLeft = deviceRotationSetting.landscapeLeft;
            Screen.autorotateToLandscapeRight = deviceRotationSetting.landscapeRight;
        }
    }
}
