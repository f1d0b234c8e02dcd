using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using UnityEngine;
using IO = System.IO;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// FAS video.
	/// </summary>
	public class FASVideo : MonoBehaviour
	{
		/// <summary>
		/// The float.MaxValue used by StartRecording means "no time limit", and no timer is started
		/// for it.
		/// </summary>
		public static readonly int maxVideoLength    = 1080;
		public static readonly uint DefaultPageNumber= 1;
		private static int modalGuiDepth             = int.MinValue;

		private static GameObject movieMaker;
		private static string videoFilePath;
		public static bool isRecording = false;

		/// <summary>
		/// The (@link FASSkin) depth of the group.<br/>
		/// The order is preferentially modalGui> webViewGui> GUI
		/// </summary>
		public static int ModalGuiDepth {
			get
			{
				return modalGuiDepth;
			}
			set
			{
				modalGuiDepth = value;
			}
		}

		public static string VideoFilePath
		{
			get
			{
				return videoFilePath;
			}
			private set
			{
				videoFilePath = value;
			}
		}

		public static void SetSharingGuiVideoFilePath(string filePath)
		{
		  videoFilePath = filePath;
		}

		/// <summary>
		/// Upload the specified video file.
		/// </summary>
		public static void UploadVideo(
			string videoFilePath,
			Texture2D thumbnail,
			string title,
			Action<Video, Error> callback, Action<float> uploadProgress
		) {
			FAS.Instance.Client.VideoService.UploadVideo(videoFilePath, thumbnail, title, callback, uploadProgress);
		}

		/// <summary>
		/// Upload the specified video file.
		/// </summary>
		public static void UploadVideo(
			string      videoFilePath,
			Texture2D   thumbnail,
			Action<Video, Error> callback, Action<float> uploadProgress
		) {
			FAS.Instance.Client.VideoService.UploadVideo(videoFilePath, thumbnail, string.Empty, callback, uploadProgress);
		}

		/// <summary>
		/// Upload the specified video file.
		/// </summary>
		public static void UploadVideo(
			string      videoFilePath,
			Action<Video, Error> callback, Action<float> uploadProgress
		) {
			FAS.Instance.Client.VideoService.UploadVideo(videoFilePath, null, string.Empty, callback, uploadProgress);
		}

		/// <summary>
		/// Gets the video list.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetVideoList(Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.VideoService.GetVideoList(DefaultPageNumber, string.Empty, callback);
		}

		/// <summary>
		/// Gets the video list.
		/// </summary>
		///
        /// <param name="page">Page number</param>
		/// <param name="callback">Callback.</param>
		public static void GetVideoList(uint page, Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.VideoService.GetVideoList(page, string.Empty, callback);
		}

		public static void GetVideoList(string query, Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.VideoService.GetVideoList(DefaultPageNumber, query, callback);
        }

		/// <summary>
		/// Gets the video list.
		/// </summary>
		///
        /// <param name="page">Page number</param>
        /// <param name="query">Search query</param>
		/// <param name="callback">Callback.</param>
		public static void GetVideoList(uint page, string query, Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.VideoService.GetVideoList(page, query, callback);
        }

		/// <summary>
		/// Delete the specified video.
		/// </summary>
		/// <param name="videoId">Video identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void DeleteVideo(string videoId, Action<Error> callback)
		{
			FAS.Instance.Client.VideoService.DeleteVideo(videoId, callback);
		}

		/// <summary>
		/// Gets the video list from the current user.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetCurrentUserVideoList(Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.VideoService.GetCurrentUserVideoList(DefaultPageNumber, callback);
		}

		/// <summary>
		/// Gets the video list from the current user.
		/// </summary>
		///
		/// <param name="page">Page number</param>
		/// <param name="callback">Callback.</param>
		public static void GetCurrentUserVideoList(uint page, Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.VideoService.GetCurrentUserVideoList(page, callback);
		}

		/// <summary>
		/// Like the specified video.
		/// </summary>
		/// <param name="videoId">Video identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void LikeVideo(string videoId, Action<Video, Error> callback)
		{
			FAS.Instance.Client.VideoService.LikeVideo(videoId, callback);
		}

		/// <summary>
		/// Unlike the specified video.
		/// </summary>
		/// <param name="videoId">Video identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void UnlikeVideo(string videoId, Action<Video, Error> callback)
		{
			FAS.Instance.Client.VideoService.UnlikeVideo(videoId, callback);
		}

		/// <summary>
		/// Increments the video playback count.
		/// </summary>
		/// <param name="videoId">Video identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void IncrementVideoPlaybackCount(string videoId, Action<Video, Error> callback)
		{
			FAS.Instance.Client.VideoService.IncrementVideoPlaybackCount(videoId, callback);
		}

		/// <summary>
		/// Play video from URL.
		/// </summary>
		/// <param name="url">URL.</param>
		public static void Play(string url)
		{
			MoviePlayer.Play(url);
		}

		public static void Play(Video video, Action<Video, MoviePlayer.TappedButton> callback)
		{
			MoviePlayer.Play(video, callback);
		}

		/// <summary>
		/// Start movie recording.
		/// </summary>
		public static bool StartRecording()
		{
			return StartRecording(false, float.MaxValue, null, null);
		}

		/// <summary>
		/// Start movie recording.
		/// </summary>
		public static bool StartRecording(bool allowCopyToCameraRoll)
		{
			return StartRecording(allowCopyToCameraRoll, float.MaxValue, null, null);
		}

		/// <summary>
		/// Start movie recording and stop it after the recording time.
		/// </summary>
		/// <param name="recordingTime">Recording time.</param>
		/// <param name="videoCompleteCallback">Video complete callback.</param>
		public static bool StartRecording(float recordingTime, Action<string> videoCompleteCallback)
		{
			return StartRecording(false, recordingTime, videoCompleteCallback, null);
		}

		/// <summary>
		/// Start movie recording and stop it after the recording time.
		/// </summary>
		/// <param name="recordingTime">Recording time.</param>
		/// <param name="videoCompleteCallback">Video complete callback.</param>
		public static bool StartRecording(bool allowCopyToCameraRoll, float recordingTime, Action<string> videoCompleteCallback, Action<string> onVideoRecordingError = null)
		{
			// Refuses to start while a recording is already running; false means nothing was
			// started.
			if (isRecording)
			{
				return false;
			}
			FASPlayVideo.InitializeRecording(FASConfig.Instance.videoRecordingWithAudio);
			if (!MovieMaker.Initialized)
			{
				return false;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// Only on iOS is MovieMaker re-initialised before every recording.
				MovieMaker.Reinit();
			}
			isRecording = MovieMaker.StartRecording(allowCopyToCameraRoll);
			if (isRecording)
			{
				// Replaces any earlier helper object, so at most one FASVideoMaker exists at a
				// time.
				if (movieMaker != null)
				{
					Destroy(movieMaker);
				}
				
				movieMaker = new GameObject("FASVideoMaker");
				// HideAndDontSave keeps the helper out of the hierarchy and out of saved scenes.
				movieMaker.hideFlags = HideFlags.HideAndDontSave;
				FASVideo fasVideo = movieMaker.AddComponent<FASVideo>();
				// The auto-stop timer is started only when both a finite time and a completion
				// callback are given.
				if (recordingTime != float.MaxValue && videoCompleteCallback != null)
				{
					fasVideo.StartTimer(recordingTime, videoCompleteCallback);
				}
				
				fasVideo.videoRecordingErrorCallback = onVideoRecordingError;
			}
			return isRecording;
		}

		public void Awake()
		{
			DontDestroyOnLoad(this.gameObject);
		}

		public void StartTimer(float recordingTime, Action<string> videoCompleteCallback)
		{
			this.videoCompleteCallback = videoCompleteCallback;
			StartCoroutine(RecordingTimeWatch(recordingTime));
		}

		private IEnumerator RecordingTimeWatch(float recordingTime)
		{
			yield return new WaitForSeconds(recordingTime);
			// The recording may already have been stopped by hand, so a stop is sent only if it is
			// still running.
			if (isRecording)
			{
				StopRecording(videoCompleteCallback);
			}
		}
		
		/// <summary>
		/// Stop movie recording.
		/// </summary>
		public static void StopRecording(Action<string> videoCompleteCallback)
		{
			// The given callback is not used here; completion comes back through OnCompleted.
			MovieMaker.StopRecording();
			isRecording = false;
		}


		private Action<string> videoCompleteCallback;
		private Action<string> videoRecordingErrorCallback;

		public static void DownloadAndCopyToAlbum(string videoUrl, Action callback, Action<float> bytesDownloaded)
		{
			// The data is written only when the download returned no error.
			FAS.Instance.Client.VideoService.DownloadVideo(videoUrl, (data, error) =>
			{
				if (error != null || data == null)
				{
					callback();
					return;
				}
				// Every download reuses the same tmp.mp4, which is overwritten each time.
				var filePath = IO.Path.Combine(Application.persistentDataPath, "tmp.mp4");
				IO.File.WriteAllBytes(filePath, data);
				FASVideo.SaveVideoToAlbum(filePath);
				callback();
			}, bytesDownloaded);
		}
		
		public static void SaveVideoToAlbum(string videoPath)
		{
		}

		/// <summary>
		/// Completion entry point reached by name; it passes on the finished file and then removes
		/// the helper object.
		/// </summary>
		public void OnCompleted(string filePath)
		{
			if (videoCompleteCallback != null)
			{
				videoCompleteCallback(filePath);
			}
			if (movieMaker != null)
			{
				Destroy(movieMaker);
			}
		}

		public void OnVideoRecording(string error)
		{
      // A recording error always clears the recording flag first, so a new recording can start.
      isRecording = false;
			if (videoRecordingErrorCallback != null)
			{
				videoRecordingErrorCallback(error);
			}
			if (movieMaker != null)
			{
				Destroy(movieMaker);
			}
		}

		private int pauseCount = 0;
        
		private void OnApplicationPause(bool paused)
		{
			// Only the third pause event stops the recording. The counter is never reset, and it
			// lives on each new helper object.
			if (++pauseCount == 3)
			{
				if (isRecording)
				{
					StopRecording(videoCompleteCallback);
				}
			}
		}
	}
}
