using System;
using System.IO;
using UnityEngine;

using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid {

	/// <summary>
	/// Static entry point for video recording and sharing; one hidden instance, kept across scenes,
	/// receives native callbacks by the GameObject name below.
	/// </summary>
	public class FASPlayVideo : MonoBehaviour {

		// VideoShareGUIのモード
		public enum VideoShareGuiMode {
			WithLegacyGUI, // 従来のGUI
			WithUGUI,      // 新規UGUI
		}

		// 記録可能かどうか
		public enum RecordingCapabiliy {
			Unable,
			Enable,
			Unknown,
		}

		// エラー列挙
		public enum VideoRecordingError {
			Unknown,                      // ネイティブから不明なエラーが返ってきた
			InitError,                    // 初期化エラー
			IncompatibleOSversion,        // OSバージョンが録画には低すぎる
			IncompatibleDevice,           // 機種に問題がある
			StartError,                   // StartVideoRecording時のエラー
			StopError,                    // StopVideoRecording時のエラー(StopVideoRecordingの失敗)
			NullPointerInStopVideoRecording,      // StopVideoRecordingのnullポインタ例外
			MemoryFull,                   // メモリー不足
			AndroidError,                 // アンドロイドSDKの例外(IOなど)
			PermissionDenied,	// パーミッション不足
		}

		public static readonly string callbackGameObjectName = "FASPlayVideoHandleCallbackGameObject";
		/// <summary>
		/// Upper bound in seconds, enforced by SetMaxRecordingSecondsLength and again in
		/// StartRecording.
		/// </summary>
		private static readonly float RecordingMaxTime = 30.0f;
		/// <summary>
		/// Compared with FASUtility.GetVideoDuration, so this is 3000 in that method's unit;
		/// shorter clips get a dialog instead of the sharing GUI.
		/// </summary>
		private static readonly long MinimumUploadVideoDuration = 3000L;

		private static FASPlayVideo instance;
		private static float recordingMaxTime = RecordingMaxTime;
		public static FASPlayVideo.VideoShareGuiMode videoShareGuiMode = FASPlayVideo.VideoShareGuiMode.WithLegacyGUI;
		private static string latestVideoFileName;
		/// <summary>
		/// Written by ShowVideoSharingGUI just before the sharing GUI is instantiated, for that GUI
		/// to read.
		/// </summary>
		public static bool sceneTransition = true;
		/// <summary>
		/// Single slot, run at most once by GuiEndCallback; a new Show call replaces any pending
		/// callback.
		/// </summary>
		private static Action guiEndCallback = null;
		/// <summary>
		/// Set only from RequestRecordPermission's result; StartRecording also accepts a status of
		/// 1 from the status check.
		/// </summary>
		private static bool recordingAllowed = false;

		public delegate void VideoRecordingCompleteHandler (string filePath);
		public delegate void VideoRecordingErrorHandler (VideoRecordingError error);

		/// <summary>
		/// Creates the callback object only once, while instance is null; Awake then sets instance,
		/// and any duplicate destroys itself.
		/// </summary>
		public static bool InitializeRecording (bool withAudio = true) {
			if (instance == null) {
				var obj = new GameObject (callbackGameObjectName);
				obj.AddComponent<FASPlayVideo> ();
				// HideAndDontSave keeps the object hidden and alive through scene loads.
				obj.hideFlags = HideFlags.HideAndDontSave;
			}

			// As GetMicroPhoneAccessPermissionStatus always returns 1, this request is never made
			// and recordingAllowed stays false.
			if (GetMicroPhoneAccessPermissionStatus () != 1) {
				RequestRecordPermission ((bool allowed) => {
					recordingAllowed = allowed;
				});
			}

			// Returns MovieMaker's init result; the permission request above does not affect it.
			bool ret = MovieMaker.Init (withAudio);
			return ret;
		}

		/// <summary>
		///      ネイティブから返ったエラー文字列を列挙に変換
		/// </summary>
		/// <param name="error"></param>
		private static VideoRecordingError ParseVideoRecordingError(string error){
			// Exact, case-sensitive match on native error text; any change to that text falls
			// through to Unknown.
			if (error == "Incompatible OS version") {
				return VideoRecordingError.IncompatibleOSversion;
			}
			// The start error maps to IncompatibleDevice, not StartError, so StartError is never
			// returned here.
			if (error == "Error in start video recording") {
				return VideoRecordingError.IncompatibleDevice;
			}
			if (error == "Error in stop video recording") {
                return VideoRecordingError.StopError;
			}
			if (error == "Caught null pointer exception in stopVideoRecording") {
                return VideoRecordingError.NullPointerInStopVideoRecording;
			}
			if(error == "Memory full"){
				return VideoRecordingError.MemoryFull;
			}
			if (error == "Android error") {
				return VideoRecordingError.AndroidError;
			}
			if (error == "PermissionDenied") {
				return VideoRecordingError.PermissionDenied;
			}
			return VideoRecordingError.Unknown;
		}

		/// <summary>
		/// Starts the recording.
		/// </summary>
		/// <returns><c>true</c>, if recording was allowed to start, <c>false</c> if error occured.</returns>
		public static bool StartRecording (bool copyToCameraRoll = false, VideoRecordingCompleteHandler videoCompleteCallback = null, VideoRecordingErrorHandler onVideoRecordingError = null) {
			if (recordingAllowed || GetMicroPhoneAccessPermissionStatus () == 1) {
				// Keeps the length at least 0.1 s under the 30 s cap. Example: a limit of 30 gives
				// 29.9, a limit of 20 stays 20.
				float recordTime = Mathf.Min (RecordingMaxTime - 0.1f, recordingMaxTime);	// 録画タイムを最大値より少なくする
				// Both branches store the file name; only the first one also hands it to the
				// caller.
				if (videoCompleteCallback != null) {
					return FASVideo.StartRecording (copyToCameraRoll, recordTime, (string videoFileName) => {
						latestVideoFileName = videoFileName;
						videoCompleteCallback (latestVideoFileName);
					}, (string error) => {
						if (onVideoRecordingError != null) {
							onVideoRecordingError.Invoke(ParseVideoRecordingError(error));
						}
					});
				} else {
					return FASVideo.StartRecording (copyToCameraRoll, recordTime, (string videoFileName) => {
						latestVideoFileName = videoFileName;
					}, (string error) => {
						if (onVideoRecordingError != null) {
							onVideoRecordingError.Invoke(ParseVideoRecordingError(error));
						}
					});
				}
			}
			else {
				// All three button labels are "Close", so every choice just dismisses the dialog.
				DialogManager.Instance.SetLabel (FASText.Get ("Close"), FASText.Get ("Close"), FASText.Get ("Close"));
				// %AppName in the message is replaced with the configured app name; the dialog
				// result is ignored and false is returned.
				DialogManager.Instance.ShowSubmitDialog (FASText.Get ("MicrophoneNotPermissionTitle"), FASText.Get ("MicrophoneNotPermissionMsg").Replace ("%AppName", FASConfig.Instance.appName), (bool del) => {
				});
				return false;
			}
		}
	
		/// <summary>
		/// Gets a value indicating whether recording is in progress.
		/// </summary>
		public static bool IsRecording () {
			return FASVideo.isRecording;
		}
	
		/// <summary>
		/// Stops the recording.
		/// Recorded video will be saved to device.
		/// </summary>
		public static void StopRecording () {
			// Does nothing when idle, so stopping twice is harmless.
			if (FASVideo.isRecording == false) {
				return;
			}

			// Updates the latest file name when the native side reports it, not on return.
			FASVideo.StopRecording (delegate (string videoFileName){
				latestVideoFileName = videoFileName;
			});
		}

		/// <summary>
		/// Are the latest video exists.
		/// </summary>
		/// <returns><c>true</c>, if latest video file exists, <c>false</c> otherwise.</returns>
		public static bool LatestVideoExists () {
			// File.Exists returns false for a null path, so this is false before any recording
			// finishes.
			return System.IO.File.Exists (latestVideoFileName);
		}
		
		/// <summary>
		/// Show GUI for sharing a latest video.
		/// You can get a latest video path by FASPlayVideo.getLatestRecordedVideoPath().
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> if latest video is not exist yet.</returns>
		/// <param name="returnSceneName">scene name.</param>
		public static bool ShowLatestVideoSharingGUI (string returnSceneName) {

			videoShareGuiMode = VideoShareGuiMode.WithLegacyGUI;
			return ShowVideoSharingGUI (latestVideoFileName, returnSceneName, true);
		}

		/// <summary>
		/// Show UGUI for sharing a latest video.
		/// You can get a latest video path by FASPlayVideo.getLatestRecordedVideoPath().
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> if latest video is not exist yet.</returns>
		/// <param name="returnSceneName">scene name.</param>
		public static bool ShowLatestVideoSharingGUIWithUGUI (string returnSceneName) {

			videoShareGuiMode = VideoShareGuiMode.WithUGUI;
			return ShowVideoSharingGUI (latestVideoFileName, returnSceneName, true);
		}

		/// <summary>
		/// Show UGUI for sharing a latest video.
		/// You can get a latest video path by FASPlayVideo.getLatestRecordedVideoPath().
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> if latest video is not exist yet.</returns>
		/// <param name="returnSceneName">scene name.</param>
		/// <param name="sceneTransition">scene transition is used.</param>
		public static bool ShowLatestVideoSharingGUIWithUGUI (string returnSceneName, bool sceneTransition) {

			videoShareGuiMode = VideoShareGuiMode.WithUGUI;
			return ShowVideoSharingGUI (latestVideoFileName, returnSceneName, sceneTransition);
		}

		/// <summary>
		/// Show UGUI for sharing a latest video.
		/// You can get a latest video path by FASPlayVideo.getLatestRecordedVideoPath().
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> if latest video is not exist yet.</returns>
		/// <param name="returnSceneName">scene name.</param>
		/// <param name="guiEndCallback">GUI end callback is invoke when gui end.</param>
		/// <param name="sceneTransition">scene transition is used.</param>
		public static bool ShowLatestVideoSharingGUIWithUGUI (string returnSceneName, Action guiEndCallback, bool sceneTransition) {
			FASPlayVideo.guiEndCallback = guiEndCallback;
			videoShareGuiMode = VideoShareGuiMode.WithUGUI;
			return ShowVideoSharingGUI (latestVideoFileName, returnSceneName, sceneTransition);
		}

		/// <summary>
		/// Show legacy gui for sharing a latest video.
		/// You can get a latest video path by FASPlayVideo.getLatestRecordedVideoPath().
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> if latest video is not exist yet.</returns>
		/// <param name="returnSceneName">scene name.</param>
		public static bool ShowLatestVideoSharingGUIWithLegacyGUI (string returnSceneName) {

			videoShareGuiMode = VideoShareGuiMode.WithLegacyGUI;
			return ShowVideoSharingGUI (latestVideoFileName, returnSceneName, true);
		}

		/// <summary>
		/// Show GUI for sharing a video.
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> video is not exist yet.</returns>
		/// <param name="videoFilePath">Video file path.</param>
		/// <param name="returnSceneName">Return scene name.</param>
		public static bool ShowVideoSharingGUI (string videoFilePath, string returnSceneName) {
			return ShowVideoSharingGUI (videoFilePath, returnSceneName, true);
		}

		/// <summary>
		/// Show GUI for sharing a video.
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> video is not exist yet.</returns>
		/// <param name="videoFilePath">Video file path.</param>
		/// <param name="returnSceneName">Return scene name.</param>
		/// <param name="sceneTransition">scene transition is used.</param>
		public static bool ShowVideoSharingGUI (string videoFilePath, string returnSceneName, bool sceneTransition) {
		
			// In the editor all file and length checks are skipped and the GUI always opens.
			if (Application.isEditor) {
				FASPlayVideo.sceneTransition = sceneTransition;
				FASVideo.SetSharingGuiVideoFilePath (videoFilePath);
				FASGui.ReturnSceneName = returnSceneName;
				UnityEngine.Object.Instantiate (Resources.Load ("AUIVideoSharingGUI"));
				return true;
			}
			// Missing or empty path: the pending end callback runs at once and false is returned,
			// so the caller is always told the flow ended.
			if (string.IsNullOrEmpty(videoFilePath)) {
				GuiEndCallback();
				return false;
			} else if (!File.Exists(videoFilePath)) {
				GuiEndCallback();
				return false;
			} else if (FASUtility.GetVideoDuration(videoFilePath) < MinimumUploadVideoDuration) {
				DialogManager.Instance.ShowSubmitDialog(FASText.Get("VideoInvalidDuration"), FASText.Get("OK"), FASText.Get("Cancel"), FASText.Get("Close"), (bool del) => {
					GuiEndCallback();
				});
				return true;
			} else {
				FASPlayVideo.sceneTransition = sceneTransition;
				FASVideo.SetSharingGuiVideoFilePath (videoFilePath);
				FASGui.ReturnSceneName = returnSceneName;
				UnityEngine.Object.Instantiate (Resources.Load ("AUIVideoSharingGUI"));
				return true;
			}
		}

		/// <summary>
		/// Show GUI for sharing a latest video.
		/// You can get a latest video path by FASPlayVideo.getLatestRecordedVideoPath().
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> if latest video is not exist yet.</returns>
		/// <param name="returnSceneName">scene name.</param>
		/// <param name="guiEndCallback">GUI end callback is invoke when gui end.</param>
		public static bool ShowLatestVideoSharingGUI (string returnSceneName, Action guiEndCallback) {
			FASPlayVideo.guiEndCallback = guiEndCallback;
			return ShowVideoSharingGUI (latestVideoFileName, returnSceneName, true);
		}
		
		/// <summary>
		/// Show GUI for sharing a latest video.
		/// You can get a latest video path by FASPlayVideo.getLatestRecordedVideoPath().
		/// </summary>
		/// <returns><c>true</c>, if GUI prepared to big, <c>false</c> if latest video is not exist yet.</returns>
		/// <param name="returnSceneName">scene name.</param>
		/// <param name="guiEndCallback">GUI end callback is invoke when gui end.</param>
		/// <param name="sceneTransition">scene transition is used.</param>
		public static bool ShowLatestVideoSharingGUI (string returnSceneName, Action guiEndCallback, bool sceneTransition) {
			FASPlayVideo.guiEndCallback = guiEndCallback;
			return ShowVideoSharingGUI (latestVideoFileName, returnSceneName, sceneTransition);
		}

		/// <summary>
		/// Get the latest recorded video path.
		/// </summary>
		/// <returns>The latest recorded video path.</returns>
		public static string GetLatestRecordedVideoPath () {
			// Returns an empty string rather than a path to a missing file.
			if (LatestVideoExists ()) {
				return latestVideoFileName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Sets the max recording seconds length.
		/// Maximum value of AppSteroid is 30 seconds.
		/// </summary>
		/// <param name="sec">Seconds.</param>
		public static void SetMaxRecordingSecondsLength(float sec) {
			// Caps only at the top; zero or negative values are stored unchanged.
			float sub = Mathf.Min(RecordingMaxTime, sec);
			recordingMaxTime = sub;
		}

		/// <summary>
		/// Gets the max recording seconds length.
		/// </summary>
		/// <returns>The max recording seconds length.</returns>
		public static float GetMaxRecordingSecondsLength() {
			return recordingMaxTime;
		}

		/// <summary>
		/// Never returns Enable; at best the result is Unknown.
		/// </summary>
		public static RecordingCapabiliy GetRecordingCapabiliy () {
			if (Application.platform == RuntimePlatform.Android) {
				// Android API levels below 21 cannot record.
				if (FASUtility.GetAndroidVersion () < 21) {
					return RecordingCapabiliy.Unable;
				}
			}
			if (SystemInfo.deviceModel == "asus Nexus 7") {
				return RecordingCapabiliy.Unable;
			}
			return RecordingCapabiliy.Unknown;
		}

		/// <summary>
		/// Guis the end callback.
		/// </summary>
		public static void GuiEndCallback() {
			// Cleared after it runs, so it runs once per Show call.
			if (guiEndCallback != null) {
				guiEndCallback ();
				guiEndCallback = null;
			}
		}

		void Awake () {
			if (instance == null) {
				instance = this;
			} else {
				Destroy (gameObject);
			}
		}

		/// <summary>
		/// Reports granted at once without asking the user or storing the callback.
		/// </summary>
		public static void RequestRecordPermission (Action<bool> requestRecordPermissionResult) {
			requestRecordPermissionResult (true);
		}

		public static int GetMicroPhoneAccessPermissionStatus () {
			return 1;
		}

		private Action<bool> requestRecordPermissionResult;

		/// <summary>
		/// Named handler for a native message; unparsable text counts as denied, and the field is
		/// cleared so each result is delivered once.
		/// </summary>
		public void RequestRecordPermissionResultCallback (string result) {
			bool allowed = false;
			// The instance field is never assigned in this class, so both branches are skipped
			// unless it is set elsewhere.
			if (requestRecordPermissionResult != null && bool.TryParse(result, out allowed)) {
				requestRecordPermissionResult (allowed);
			} else if (requestRecordPermissionResult != null) {
				requestRecordPermissionResult (false);
			}
			requestRecordPermissionResult = null;
		}
	}
}
