/*
 * Every play, stop and volume call reaches the player through the soundPlayer property, so
 * whichever call comes first creates it. BGM, SE, hit and voice each have their own play and
 * stop-all pair plus a volume property. Each member passes straight through, adding only the fixed
 * arguments the player's methods take, such as the 0.5 second BGM fade.
 */
using UnityEngine;

namespace Prirerex
{
	/// <summary>
	/// Static front of the one SoundPlayer. The first call makes a GameObject holding the
	/// SoundPlayer and keeps it across scene loads.
	/// </summary>
	public static class SoundUtil
	{
		// NextBGMで前のBGMをフェードアウトさせる秒数
		private const float BGMFadeOutSecond = 0.5f;

		/// <summary>
		/// Unity's == treats a destroyed component as null, so if this GameObject is destroyed, the
		/// next call builds a fresh player.
		/// </summary>
		private static SoundPlayer mSoundPlayer;

		private static SoundPlayer soundPlayer
		{
			get {
				if (mSoundPlayer == null) {
					GameObject obj = new GameObject("SoundPlayer");
					UnityEngine.Object.DontDestroyOnLoad(obj);
					mSoundPlayer = obj.AddComponent<SoundPlayer>();
				}
				return mSoundPlayer;
			}
		}

		/// <summary>
		/// Fades the current BGM out, then loops clip.
		/// </summary>
		public static void NextBGM(AudioClip clip)
		{
			soundPlayer.NextBGM(clip, true, BGMFadeOutSecond);
		}

		public static void StopBGM()
		{
			soundPlayer.StopBGM();
		}

		public static int PlaySE(AudioClip clip)
		{
			return soundPlayer.PlaySE(clip, false);
		}

		public static void StopSEAll()
		{
			soundPlayer.StopSEAll();
		}

		public static int PlayHit(AudioClip clip)
		{
			return soundPlayer.PlayHit(clip, false);
		}

		public static void StopHitAll()
		{
			soundPlayer.StopHitAll();
		}

		public static int PlayVoice(AudioClip clip)
		{
			return soundPlayer.PlayVoice(clip, false);
		}

		public static void StopVoiceAll()
		{
			soundPlayer.StopVoiceAll();
		}

		public static float bgmVolume
		{
			// Reading or setting a volume also creates the player when none exists yet.
			get { return soundPlayer.bgmVolume; }
			set { soundPlayer.bgmVolume = value; }
		}

		public static float seVolume
		{
			get { return soundPlayer.seVolume; }
			set { soundPlayer.seVolume = value; }
		}

		public static float hitVolume
		{
			get { return soundPlayer.hitVolume; }
			set { soundPlayer.hitVolume = value; }
		}

		public static float voiceVolume
		{
			get { return soundPlayer.voiceVolume; }
			set { soundPlayer.voiceVolume = value; }
		}
	}
}
