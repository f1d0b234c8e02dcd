using UnityEngine;
using UnityEngine.UI;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// The sharing GUI's last screen, shown once the video is uploaded: its thumbnail, and the
    /// video's web page in the log (in the editor no video is uploaded and the video is null).
    /// </summary>
    public class CyvanixGUIUploadedVideo : MonoBehaviour
    {
        public RawImage videoThumbnailImage;

        public void Set(Texture2D videoThumbnail, Video video)
        {
            videoThumbnailImage.texture = videoThumbnail;
            Debug.Log("[CyvanixGUIUploadedVideo] uploaded: " + (video == null ? "(none)" : video.WebUrl));
        }
    }
}
