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

		private static bool withAudio;

		public static bool Init(bool withAudio)
		{
			MovieMaker.withAudio = withAudio;
			Initialized = DeviceInit(withAudio);
			return Initialized;
		}

		public static void Reinit()
		{
			Initialized = DeviceInit(withAudio);
		}

		public static bool StartRecording(bool copyToCameraRoll)
		{
			return DeviceStartRecording(copyToCameraRoll);
		}

		public static void StopRecording()
		{
			string filePath = DeviceStopRecording();
			GameObject receiver = GameObject.Find("FASVideoMaker");
			if (filePath != null && receiver != null) {
				receiver.SendMessage("OnCompleted", filePath);
			}
		}

		// ---- Stands in for the device recorder: no frames are captured; stopping writes a small
		// placeholder video file under Application.temporaryCachePath. ----

		private static bool deviceRecording;

		private static bool DeviceInit(bool withAudio)
		{
			return true;
		}

		private static bool DeviceStartRecording(bool copyToCameraRoll)
		{
			deviceRecording = true;
			return true;
		}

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
