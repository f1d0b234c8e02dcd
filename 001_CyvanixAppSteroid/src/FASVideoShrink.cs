/*
 * Changes a video's resolution through the Android plugin and reports the resulting path through a
 * callback. On Android a hidden helper component keeps the callback and the source path, then asks
 * Java to convert. OnVideoShrinkCompleted hands back the new path, or the original one if the new
 * path is empty, and then destroys the helper. Elsewhere, or with an empty path, the callback
 * fires at once with the input path.
 */
using System;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using UnityEngine;
using IO = System.IO;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// FAS video shrink.
	/// </summary>
	public class FASVideoShrink : MonoBehaviour
	{
		private Action<string> callback;
		private string videoFilePath;

		/// <summary>
		/// Change the resolution of the specified video file.
		/// </summary>
		public static void ChangeVideoResolution(
			string videoFilePath, 
			int width, 
			int height, 
			Action<string> OnComplete
		) {
			if (string.IsNullOrEmpty(videoFilePath))
			{
				OnComplete(videoFilePath);
				return;
			}			
			
			if (Application.platform == RuntimePlatform.Android)
			{
				var gameObject = new GameObject("FASVideoShrinkObserver");
				// HideAndDontSave keeps the helper out of the hierarchy and out of saved scenes;
				// it stays alive until OnVideoShrinkCompleted destroys it.
				gameObject.hideFlags = HideFlags.HideAndDontSave;
				var fasVideoShrink = gameObject.AddComponent<FASVideoShrink>();
				fasVideoShrink.callback = OnComplete;
				fasVideoShrink.videoFilePath = videoFilePath;
				var util = new AndroidJavaClass("com.cyvanix.sdk.unity.Util");
				util.CallStatic("ChangeResolution", videoFilePath, width, height);
			}
			else
			{
				OnComplete(videoFilePath);
			}
		}

		private void OnVideoShrinkCompleted(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				callback(videoFilePath);
			}
			else
			{
				callback(filePath);
			}
			Destroy(this.gameObject);
		}
	}
}
