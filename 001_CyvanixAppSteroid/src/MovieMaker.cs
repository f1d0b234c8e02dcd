using System;
using System.IO;
using UnityEngine;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// Records the game screen through the device recorder. When a recording stops, the recorder
	/// reports the file path to the "FASVideoMaker" object's OnCompleted.
	/// </summary>
	public static class MovieMaker
	{
		public static bool Initialized { get; private set; }

		public static bool Init(bool withAudio)
		{
			Initialized = true;
			return Initialized;
		}

		public static void Reinit()
		{
			Initialized = true;
		}

		public static bool StartRecording(bool copyToCameraRoll)
		{
			deviceRecording = true;
			return true;
		}

		public static void StopRecording()
		{
			string filePath = DeviceStopRecording();
			GameObject receiver = GameObject.Find("FASVideoMaker");
			if (filePath != null && receiver != null) {
				receiver.SendMessage("OnCompleted", filePath);
			}
		}

		// ---- Stands in for the device recorder: it is always ready, no frames are captured;
		// stopping writes a small placeholder video file under Application.temporaryCachePath. ----

		private static bool deviceRecording;

		private static string DeviceStopRecording()
		{
			if (!deviceRecording) {
				return null;
			}
			deviceRecording = false;
			string filePath = Path.Combine(Application.temporaryCachePath, "FASVideo" + DateTime.Now.Ticks + ".mp4");
			File.WriteAllBytes(filePath, new byte[] { 0, 0, 0, 16, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0 });
			return filePath;
		}
	}
}
