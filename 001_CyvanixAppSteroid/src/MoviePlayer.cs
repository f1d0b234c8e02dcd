using System;
using UnityEngine;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// Plays a video full screen through the device player.
	/// </summary>
	public static class MoviePlayer
	{
		/// <summary>
		/// The player button the user left the video with.
		/// </summary>
		public enum TappedButton
		{
			Close
		}

		public static void Play(string url)
		{
			DevicePlay(url);
		}

		public static void Play(Video video, Action<Video, TappedButton> callback)
		{
			DevicePlay(video.VideoUrl);
			callback(video, TappedButton.Close);
		}

		// ---- Stands in for the device player: it logs what it plays and ends at once, as if
		// closed. ----
		private static void DevicePlay(string url)
		{
			Debug.Log("MoviePlayer plays " + url);
		}
	}
}
