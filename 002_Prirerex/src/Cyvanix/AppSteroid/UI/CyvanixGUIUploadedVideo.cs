using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// The sharing GUI's last screen, shown once the video is uploaded: its thumbnail and the
    /// video's web page (in the editor it shows first with no video, as the upload starts, then
    /// again with the uploaded one). Closing ends the sharing GUI and, when it was opened with a
    /// scene transition, goes back to the scene it was given (FASGui.ReturnSceneName).
    /// </summary>
    public class CyvanixGUIUploadedVideo : MonoBehaviour
    {
        public RawImage videoThumbnailImage;
        public Text videoUrlText;

        public void Set(Texture2D videoThumbnail, Video video)
        {
            videoThumbnailImage.texture = videoThumbnail;
            videoUrlText.text = video == null ? string.Empty : video.WebUrl;
            Debug.Log("[CyvanixGUIUploadedVideo] uploaded: " + (video == null ? "(none)" : video.WebUrl));
        }

        public void OnClickClose()
        {
            CyvanixGUIVideoSharing.Hide();
            if (FASPlayVideo.sceneTransition && !string.IsNullOrEmpty(FASGui.ReturnSceneName))
            {
                SceneManager.LoadScene(FASGui.ReturnSceneName);
            }
        }
    }
}
