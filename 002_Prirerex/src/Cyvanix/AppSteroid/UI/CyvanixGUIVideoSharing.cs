using UnityEngine;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// Root of the AUIVideoSharingGUI prefab. FASPlayVideo.ShowVideoSharingGUI sets the video file
    /// path (FASVideo.VideoFilePath) and instantiates the prefab over the current scene; this
    /// hands the path to the share screen. Hide removes the whole GUI, freeing the thumbnail the
    /// share screen made, and tells FASPlayVideo that the GUI has ended.
    /// </summary>
    public class CyvanixGUIVideoSharing : MonoBehaviour
    {
        private static CyvanixGUIVideoSharing instance;

        public CyvanixGUIShareVideo guiShareVideo;

        void Awake()
        {
            instance = this;
            guiShareVideo.Set(this, FASVideo.VideoFilePath);
        }

        public static void Hide()
        {
            instance.guiShareVideo.ReleaseTexture();
            Destroy(instance.gameObject);
            instance = null;
            FASPlayVideo.GuiEndCallback();
        }
    }
}
