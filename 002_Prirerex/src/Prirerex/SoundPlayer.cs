/*
 * Routes game audio into four SoundChannel instances on one GameObject: background music, sound
 * effects, hit sounds and voices. Each kind has its own play, stop and volume calls. Each channel
 * starts its serials at a different base, so a serial returned by a Play method belongs to one
 * channel, and the serial-based calls can simply try every channel. For music, the class records
 * what was last requested, either a single clip or an intro/loop pair, so that state can be
 * captured as a snapshot and replayed later. Fading transitions pass a callback to the music
 * channel's fade-out, and that callback starts the next track once the fade ends.
 */
using UnityEngine;
using Prirerex;

namespace Prirerex
{
	/// <summary>
	/// Captured music state: either a single clip with its loop flag, or an intro clip and a loop
	/// clip.
	/// </summary>
	public class SoundBGMSnapShot
	{
		public AudioClip lastPlayBGM = null;
		public bool lastPlayBGMLoop = false;
		public AudioClip lastPlaySeparatedBGM1 = null;
		public AudioClip lastPlaySeparatedBGM2 = null;
		/// <summary>
		/// Returns true when the loop flags match and all three clip slots match under
		/// CompareAudioClip; same_instance chooses object identity over the name-and-format
		/// comparison, and a null argument never matches.
		/// </summary>
		public bool Equal( SoundBGMSnapShot c, bool same_instance)
		{
			if( c == null)
				return false;
			return 
				lastPlayBGMLoop == c.lastPlayBGMLoop && 
				SoundChannel.CompareAudioClip( lastPlayBGM, c.lastPlayBGM, same_instance) &&
				SoundChannel.CompareAudioClip( lastPlaySeparatedBGM1, c.lastPlaySeparatedBGM1, same_instance) && 
				SoundChannel.CompareAudioClip( lastPlaySeparatedBGM2, c.lastPlaySeparatedBGM2, same_instance);
		}
	}
	
	public class SoundPlayer : MonoBehaviour
	{
		/// <summary>
		/// These counts cap how many sounds of each kind can overlap; when all of a kind's sources
		/// are busy, the one started longest ago is cut off.
		/// </summary>
		const int SEAudioSourceNum = 4;
		const int HitAudioSourceNum = 1;
		const int VoiceAudioSourceNum = 3;

		SoundChannel soundChannelBGM;
		SoundChannel soundChannelSE;
		SoundChannel soundChannelHit;
		SoundChannel soundChannelVoice;

		//<! 最後にNextBGMで再生したBGM
		public AudioClip lastPlayBGM = null;
		public bool lastPlayBGMLoop = false;
		public AudioClip lastPlaySeparatedBGM1 = null; // 最後にNextSeparatedBGMで再生したBGMのイントロ部分
		public AudioClip lastPlaySeparatedBGM2 = null; // 最後にNextSeparatedBGMで再生したBGMのメインループ部分

		void Awake()
		{
			// Adds a listener to this object only when the scene has none, so that a second
			// listener is never added.
			if( FindObjectOfType( typeof( AudioListener)) == null) {
				Util.AddComponentIfNotExist<AudioListener>( this.gameObject);
			}
			soundChannelBGM = this.gameObject.AddComponent<SoundChannel>();
			// Two music sources hold an intro and its loop back to back. Serial bases 100000000
			// apart keep the channels' ranges separate until one channel has issued that many
			// sounds.
			soundChannelBGM.Initialize( 2, 100000000);

			soundChannelSE = this.gameObject.AddComponent<SoundChannel>();
			soundChannelSE.Initialize( SEAudioSourceNum, 200000000);

			soundChannelHit = this.gameObject.AddComponent<SoundChannel>();
			soundChannelHit.Initialize( HitAudioSourceNum, 300000000);

			soundChannelVoice = this.gameObject.AddComponent<SoundChannel>();
			soundChannelVoice.Initialize( VoiceAudioSourceNum, 400000000);
		}

		public int PlaySE( AudioClip clip, bool loop, float delay = 0.0f)
		{
			return soundChannelSE.PlaySound( clip, loop, delay);
		}
		public void StopSEAll()
		{
			soundChannelSE.StopSoundAll();
		}
		public float seVolume{get{return soundChannelSE.channelVolume;} set{soundChannelSE.channelVolume = value;}}

		public int PlayHit( AudioClip clip, bool loop, float delay = 0.0f)
		{
			return soundChannelHit.PlaySound( clip, loop, delay);
		}
		public void StopHitAll()
		{
			soundChannelHit.StopSoundAll();
		}
		public float hitVolume{get{return soundChannelHit.channelVolume;} set{soundChannelHit.channelVolume = value;}}

		public int PlayVoice( AudioClip clip, bool loop, float delay = 0.0f)
		{
			return soundChannelVoice.PlaySound( clip, loop, delay);
		}
		public void StopVoiceAll()
		{
			soundChannelVoice.StopSoundAll();
		}
		public float voiceVolume{get{return soundChannelVoice.channelVolume;} set{soundChannelVoice.channelVolume = value;}}

		/// <summary>
		/// スナップショットの取得
		/// </summary>
		/// <returns>The sound BGM snap shot.</returns>
		public SoundBGMSnapShot GetSoundBGMSnapShot()
		{
			SoundBGMSnapShot ss = new SoundBGMSnapShot();
			// 最後に明示的にPlayBGMが実行されたものが再生中かどうかを判断する
			if( this.soundChannelBGM.IsPlayingAudioClip( this.lastPlayBGM, true))
			{
				ss.lastPlayBGM = this.lastPlayBGM;
				ss.lastPlayBGMLoop = this.lastPlayBGMLoop;
			}
			else // PlayBGMが実行されていない場合は、Separatedだと判定する。
			{
				// This branch also runs when no music is playing; after StopBGM or FadeOutBGM both
				// fields are null, and replaying such a snapshot stops music.
				ss.lastPlaySeparatedBGM1 = this.lastPlaySeparatedBGM1;
				ss.lastPlaySeparatedBGM2 = this.lastPlaySeparatedBGM2;
			}
			return ss;
		}
		public void PlayBGMSnapShot( SoundBGMSnapShot snapshot)
		{
			// A plain clip takes priority over the pair; the pair is used only when both parts are
			// set, and anything else stops music.
			if( snapshot.lastPlayBGM != null)
			{
				this.PlayBGM( snapshot.lastPlayBGM, snapshot.lastPlayBGMLoop);
			}
			else if( snapshot.lastPlaySeparatedBGM1 != null && snapshot.lastPlaySeparatedBGM2 != null)
			{
				this.PlaySeparatedBGM( snapshot.lastPlaySeparatedBGM1, snapshot.lastPlaySeparatedBGM2);
			}
			else
			{
				this.StopBGM();
			}
		}
		public void PlayBGM( AudioClip clip, bool loop)
		{
			// The reset clears the pair fields before the plain clip is recorded, so both kinds
			// are never recorded at once.
			this.ResetLastPlayBGM();
			this.lastPlayBGM = clip;
			this.lastPlayBGMLoop = loop;
			// Stopping first frees both music sources and cancels any fade in progress, restoring
			// its volume, so the new track does not cut off a pooled source.
			this.soundChannelBGM.StopSoundAll();
			this.soundChannelBGM.PlaySound( clip, loop);
		}
		public void PlaySeparatedBGM( AudioClip clip1, AudioClip clip2)
		{
			this.soundChannelBGM.StopSoundAll();
			this.soundChannelBGM.PlaySound( clip1, false);
			// The loop clip is delayed by the intro's length, so with a 12 s intro the loop starts
			// when the intro ends; clip1 must be non-null because its length is read here.
			this.soundChannelBGM.PlaySound( clip2, true, clip1.length);
			this.ResetLastPlayBGM();
			this.lastPlaySeparatedBGM1 = clip1;
			this.lastPlaySeparatedBGM2 = clip2;
		}
		public void StopBGM()
		{
			this.ResetLastPlayBGM();
			this.soundChannelBGM.StopSoundAll();
		}
		public bool IsPlayingAnyBGM()
		{
			return this.soundChannelBGM.IsPlayingAnySound();
		}
		public bool IsPlayingAudioClipBGM( AudioClip clip, bool same_instance)
		{
			return this.soundChannelBGM.IsPlayingAudioClip( clip, same_instance);
		}
		public void NextBGM( AudioClip clip, bool loop, float duration)
		{
			// Records the incoming track right away, so the record names the next track during the
			// fade; the callback's PlayBGM records it again.
			this.ResetLastPlayBGM();
			this.lastPlayBGM = clip;
			this.lastPlayBGMLoop = loop;
			// The callback runs after the fade has stopped the old track and restored the channel
			// volume, so the new track starts at the pre-fade level.
			this.soundChannelBGM.ChannelVolumeFadeOut( duration, () =>
					{
						PlayBGM( clip, loop);
					});
		}
		public void NextSeparatedBGM( AudioClip clip1, AudioClip clip2, float duration)
		{
			this.ResetLastPlayBGM();
			this.lastPlaySeparatedBGM1 = clip1;
			this.lastPlaySeparatedBGM2 = clip2;
			this.soundChannelBGM.ChannelVolumeFadeOut( duration, () =>
					{
						PlaySeparatedBGM( clip1, clip2);
					});
		}


		/// <summary>
		/// Nexts the snap shot BGM.
		/// GetSoundBGMSnapShotで得られるスナップショットオブジェクトを再生し、後で復帰できるようにする
		/// </summary>
		/// <param name="snapshot">Snapshot.</param>
		/// <param name="duration">Duration.</param>
		public void NextSnapShotBGM( SoundBGMSnapShot snapshot, float duration)
		{
			// Copies the snapshot's fields, so an empty snapshot leaves the record empty and the
			// fade ends in StopBGM.
			this.ResetLastPlayBGM();
			this.lastPlayBGM = snapshot.lastPlayBGM;
			this.lastPlayBGMLoop = snapshot.lastPlayBGMLoop;
			this.lastPlaySeparatedBGM1 = snapshot.lastPlaySeparatedBGM1;
			this.lastPlaySeparatedBGM2 = snapshot.lastPlaySeparatedBGM2;
			this.soundChannelBGM.ChannelVolumeFadeOut( duration, () =>
					{
						PlayBGMSnapShot( snapshot);
					});
		}
		/// <summary>
		/// Fadeoutbgm.
		/// BGMをStopではなく、フェードアウトさせ停止させる
		/// </summary>
		/// <param name="duration">Duration.</param>
		public void FadeOutBGM( float duration, System.Action endfadeout)
		{
			// Clears the record at once, so a snapshot taken during or after this fade reports no
			// music.
			this.ResetLastPlayBGM();
			this.soundChannelBGM.ChannelVolumeFadeOut( duration, endfadeout);
		}
		public float bgmPitch
		{
			get{return soundChannelBGM.channelPitch;}
			set{soundChannelBGM.channelPitch = value;}
		}
		public float bgmVolume
		{
			get{return soundChannelBGM.channelVolume;}
			set{soundChannelBGM.channelVolume = value;}
		}

		public bool IsPlayingAudioClip( AudioClip audioclip, bool same_instance)
		{
			// Checks the channels in a fixed order and stops at the first match.
			if( soundChannelBGM.IsPlayingAudioClip( audioclip, same_instance))
				return true;
			if( soundChannelSE.IsPlayingAudioClip( audioclip, same_instance))
				return true;
			if( soundChannelHit.IsPlayingAudioClip( audioclip, same_instance))
				return true;
			if( soundChannelVoice.IsPlayingAudioClip( audioclip, same_instance))
				return true;
			return false;
		}
		
		//再生中かどうか
		public bool IsPlaying( int serial)
		{
			if( soundChannelBGM.IsPlaying( serial))
			{
				return true;
			}
			if( soundChannelSE.IsPlaying( serial))
			{
				return true;
			}
			if( soundChannelHit.IsPlaying( serial))
			{
				return true;
			}
			if( soundChannelVoice.IsPlaying( serial))
			{
				return true;
			}
			return false;
		}

		// 再生中のサウンドの音量を取得
        public float GetVolume(int serial)
        {
            // Calls IsPlaying before GetVolume so that each channel answers only for a serial it
            // is playing; an unmatched serial returns 0.
            if (soundChannelBGM.IsPlaying(serial))
            {
                return soundChannelBGM.GetVolume(serial);
            }
            if (soundChannelSE.IsPlaying(serial))
            {
                return soundChannelSE.GetVolume(serial);
            }
            if (soundChannelHit.IsPlaying(serial))
            {
                return soundChannelHit.GetVolume(serial);
            }
            if (soundChannelVoice.IsPlaying(serial))
            {
                return soundChannelVoice.GetVolume(serial);
            }
            return 0.0f;
        }

        // 再生中のサウンドの音量を設定
        public void SetVolume(int serial, float volume)
        {
            // Sent to every channel; because each channel has its own serial range, only the
            // channel that issued the serial finds a playing match.
            soundChannelBGM.SetVolume(serial, volume);
            soundChannelSE.SetVolume(serial, volume);
            soundChannelHit.SetVolume(serial, volume);
            soundChannelVoice.SetVolume(serial, volume);
        }


		//停止する
		public void Stop( int serial)
		{
			// Each channel ignores negative serials, such as the -1 returned for a null clip.
			soundChannelBGM.StopSound( serial);
			soundChannelSE.StopSound( serial);
			soundChannelHit.StopSound( serial);
			soundChannelVoice.StopSound( serial);
		}
		//全停止する
		public void StopAll()
		{
			soundChannelBGM.StopSoundAll();
			soundChannelSE.StopSoundAll();
			soundChannelHit.StopSoundAll();
			soundChannelVoice.StopSoundAll();
		}

		/// <summary>
		/// Called on every music start, stop and fade, so the record describes only what was last
		/// requested.
		/// </summary>
		void ResetLastPlayBGM() // BGM再生停止した事を記録する
		{
			this.lastPlayBGM = null;
			this.lastPlayBGMLoop = false;
			this.lastPlaySeparatedBGM1 = null;
			this.lastPlaySeparatedBGM2 = null;
		}
	}

}
