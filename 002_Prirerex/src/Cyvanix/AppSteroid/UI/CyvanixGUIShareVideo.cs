/*
 * Runs a Unity video-share screen that starts from either an already-uploaded Video with its
 * thumbnail or a local video file path, each given through a Set overload before Start runs. Start
 * waits for the user to log in, fills the comment field and shows the thumbnail, cropped to the
 * frame. OnClickShare uploads the file, or skips straight to completion for an existing Video,
 * then either swaps to the uploaded-video panel or hides the sharing UI. The fields video,
 * videoThumbnail and videoPath are shared by every step, and a local file is deleted when the
 * screen is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// Video share screen.
    /// 
    /// {en}
    /// Application Steroids UI--Share Video Screen.
    /// {/en}
    /// 
    /// {ja}
    /// Application SteroidsのUI -- 動画シェアする画面.
    /// {/ja}
    /// </summary>
    public class CyvanixGUIShareVideo : MonoBehaviour
    {
        public Vector2 portraitMargin;
        public Vector2 landscapeMargin;

        /// <summary>
        /// Non-null only when Set received an existing Video; OnClickShare then skips the upload.
        /// </summary>
        private Video video;
        private Texture2D videoThumbnail;
        private string videoPath;

        public RectTransform rectTransform;
        public RawImage videoThumbnailImage;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// True only when the texture was loaded here from videoPath, so ReleaseTexture destroys
        /// only textures this screen created.
        /// </summary>
        private bool thumbnailLoaded = false;

        public CyvanixGUIUploadedVideo guiVideoUploaded;

        public GameObject toneDownUpper;
        public GameObject toneDownBottom;

        public InputField commentInputField;
        public Image progressBar;
        public Button buttonClose;

        public void Set(CyvanixGUIVideoSharing videoSharing, Video video, Texture2D videoThumbnail)
        {
            this.video = video;
            this.videoThumbnail = videoThumbnail;
            SetThumbnail(videoThumbnail);
        }

        public void Set(CyvanixGUIVideoSharing videoSharing, string videoPath)
        {
            this.videoPath = videoPath;
        }

        IEnumerator Start()
        {
            // Subscribed here and removed in OnDestroy, so the event never calls Close on a
            // destroyed screen.
            AUIManager.OnEscapeTapped += Close;

            // Waits one frame per pass until login, so the preference text and thumbnail are set
            // up only for a logged-in user.
            while ( !FASUser.IsLoggedIn())
            {
                yield return 1;
            }

            commentInputField.text = FAS.AppPreference.VideoShareText;

            if (Application.isEditor)
            {
                yield break;
            }

            if (String.IsNullOrEmpty(videoPath))
            {
                // With no file path, the texture handed to Set is used as-is.
                videoThumbnailImage.material.mainTexture = videoThumbnail;
            }
            else
            {
                thumbnailLoaded = true;
                StartCoroutine(GetVideoThumbnailCoroutine(videoPath));
            }
        }


        IEnumerator GetVideoThumbnailCoroutine(String videoFilePath)
        {
            // The coroutine yields only one frame after making this request, and the thumbnail
            // arrives through the callback.
            ImagePickerAndroid.GetVideoThumbnail(videoFilePath, (thumbnail) =>
                                                 {
                    // The field is assigned before SetThumbnail because SetThumbnail reads its
                    // sizes from videoThumbnail, not from its parameter.
                    videoThumbnail = thumbnail;
                    SetThumbnail(thumbnail);
                });
            yield return 1;
        }

        private void SetThumbnail(Texture2D thumbnail)
        {
            videoThumbnailImage.texture = thumbnail;

            // The thumbnail is cropped to the frame's aspect through uvRect. For example, with a
            // 400x300 frame and image the ratio is 1.333, and a 1920x1080 thumbnail is wider than
            // 1080*1.333=1440. So x=(1920-1440)*0.5/1920=0.125 and width=0.75, giving a centred
            // horizontal crop.
            float rectRatio = rectTransform.rect.width / rectTransform.rect.height;

            if (videoThumbnail.width > videoThumbnail.height * rectRatio)
            {
                float targetWidth = videoThumbnailImage.rectTransform.rect.width / videoThumbnailImage.rectTransform.rect.height * videoThumbnail.height;
                float x = (videoThumbnail.width - targetWidth) * 0.5f / videoThumbnail.width;
                float width = targetWidth / videoThumbnail.width;
                videoThumbnailImage.uvRect = new Rect(x, 0, width, 1);
            }
            else
            {
                // The same centring applied vertically when the thumbnail is relatively taller
                // than the frame.
                float targetHeight = videoThumbnailImage.rectTransform.rect.height / videoThumbnailImage.rectTransform.rect.width * videoThumbnail.width;
                float y = (videoThumbnail.height - targetHeight) * 0.5f / videoThumbnail.height;
                float height = targetHeight / videoThumbnail.height;
                videoThumbnailImage.uvRect = new Rect(0, y, 1, height);
            }
        }

        public void Close()
        {
            CyvanixGUIVideoSharing.Hide();
        }

        void OnDestroy()
        {
            if ( !String.IsNullOrEmpty(videoPath))
            {
                if (System.IO.File.Exists(videoPath))
                {
                    System.IO.File.Delete(videoPath);
                }
            }
            AUIManager.OnEscapeTapped -= Close;
        }

        public void ReleaseTexture()
        {
            // A texture passed into Set is left for its supplier to release.
            if (thumbnailLoaded)
            {
                UnityEngine.Object.Destroy(videoThumbnail);
            }
        }

        public void Progress(float progress)
        {
            // Receives the upload's progress callback and drives the bar's fill.
            progressBar.fillAmount = progress;
        }

        public void OnClickShare()
        {
            // Blocks further taps while the share is in progress. Every early exit that ends the
            // attempt turns this back on.
            canvasGroup.interactable = false;

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                DialogManager.Instance.SetLabel(FASText.Get("OK"), FASText.Get("Cancel"), FASText.Get("Close"));
                DialogManager.Instance.ShowSubmitDialog(FASText.Get("Offline"), delegate(bool del)
                {
                }
                                                       );
                canvasGroup.interactable = true;
                return;
            }

            // A null video means the file at videoPath still has to be uploaded. In the editor,
            // the upload is skipped and completion is called with a null video.
            if (video == null)
            {
                if (Application.isEditor)
                {
                    OnCompleteUploadVideo(video, null);
                    return;
                }

                DialogManager.ShowProgressSpinnerDialog(String.Empty, FASText.Get("Uploading"), true);
                FASVideo.UploadVideo(videoPath, null, commentInputField.text, OnCompleteUploadVideo, Progress);
            }
            else
            {
                OnCompleteUploadVideo(video, null);
            }
        }

        void OnCompleteUploadVideo(Video video, Error  error)
        {
            if (Application.isEditor)
            {
                gameObject.SetActive(false);
                guiVideoUploaded.Set(videoThumbnail, video);
                guiVideoUploaded.gameObject.SetActive(true);
                return;
            }

            // Closes the spinner opened before the upload.
            DialogManager.HideProgressSpinnerDialog();

            if (error != null)
            {
                DialogManager.Instance.SetLabel(FASText.Get("Yes"), FASText.Get("No"), FASText.Get("Cancel"));
                DialogManager.Instance.ShowSelectDialog(FASText.Get("VideoUploadErrorAndRetry"), delegate(bool del)
                {
                    // Retrying calls OnClickShare again. Declining deletes the local file and
                    // closes the sharing UI.
                    if (del)
                    {
                        OnClickShare();
                    }
                    else
                    {
                        if (System.IO.File.Exists(videoPath))
                        {
                            System.IO.File.Delete(videoPath);
                        }
                        CyvanixGUIVideoSharing.Hide();
                    }
                }
                                                       );
                // The error is logged only when the configured level is at or below Error.
                if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                {
                    Debug.LogError(error.ToString());
                }
            }
            else
            {
                // Only a share that started from a file path goes on to the uploaded-video panel.
                // Otherwise the sharing UI simply closes.
                if ( !String.IsNullOrEmpty(videoPath))
                {
                    gameObject.SetActive(false);
                    guiVideoUploaded.Set(videoThumbnail, video);
                    guiVideoUploaded.gameObject.SetActive(true);
                }
                else
                {
                    CyvanixGUIVideoSharing.Hide();
                }
            }
        }
    }
}
