/*
 * Manages a fixed pool of AudioSource components on one GameObject, hands out an increasing serial
 * for each sound it starts, and lets callers stop, query or re-volume a sound by that serial.
 * Initialize must run before any other member, since it creates the pool and the list that the
 * rest iterate. Each source's output volume is the channel volume times that sound's own volume
 * factor, and pitch is shared across the channel. A fade-out lowers the channel volume over real
 * time, then stops every source, restores the earlier volume and runs a callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prirerex;

namespace Prirerex
{
	public class SoundChannel : MonoBehaviour
	{
		/// <summary>
		/// Kept ordered so the most recently started entry is last; PlayFromAudioSourceList relies
		/// on this order when every source is busy.
		/// </summary>
		private List<Entry> entryList;
		private FrameCoroutine channelFadeOutCoroutine;
		private float mChannelVolume;
		private float mChannelPitch;
		
		/// <summary>
		/// Volume to put back when a fade-out finishes or is cancelled.
		/// </summary>
		private float channelVolumeBeforeFadeOut;
		private bool isInitialized = false;

		/// <summary>
		/// Pairs a pooled source with the serial of the sound it last started and that sound's own
		/// volume factor; serial -1 means the source has not been used yet.
		/// </summary>
		private class Entry
		{
			public AudioSource audioSource = null;
			public int serial = -1;
			public float volume = 1.0f;
		}
		private	int	nextSerial;
		
		public void Initialize( int channel, int firstserial)
		{
			if( isInitialized)
			{
				Log.Warning("すでに初期化済み channel:{0} hierarchy:{1}", channel, Util.GetHierarchyPath( this.gameObject));
				return;
			}
			// Serials count up from firstserial, so channels given distinct starting values hand
			// out separate ranges.
			this.nextSerial = firstserial;
			isInitialized = true;
			this.entryList = new List<Entry>();
			this.channelFadeOutCoroutine = new FrameCoroutine();
			this.mChannelVolume = 1.0f;
			this.mChannelPitch = 1.0f;
			this.channelVolumeBeforeFadeOut = 1.0f;
			for( int i = 0; i < channel; i++)
			{
				Entry e = new Entry();
				e.audioSource = this.gameObject.AddComponent<AudioSource>();
				e.audioSource.volume = this.mChannelVolume * e.volume;
				e.audioSource.pitch = this.mChannelPitch;
				this.entryList.Add( e);
			}
		}
		public float channelVolume
		{
			get{return this.mChannelVolume;}
			// Clamped to 0..1, then pushed to every source; for example, setting 1.5 stores 1.0,
			// and an entry with volume 0.5 then plays at 0.5.
			set{this.mChannelVolume = Mathf.Clamp01(value);
				this.entryList.ForEach( (Entry _e) => {_e.audioSource.volume = this.mChannelVolume * _e.volume;});}
		}
		public float channelPitch
		{
			get{return this.mChannelPitch;}
			set{this.mChannelPitch = Mathf.Max(0.0f, value);
				this.entryList.ForEach( (Entry _e) => {_e.audioSource.pitch = this.mChannelPitch;});}
		}
		
		//再生する
		public int PlaySound( AudioClip clip, bool loop, float delay = 0.0f)
		{
			if( clip == null)
				return -1;
			// Post-increment: the first call after Initialize(…, 200000000) returns 200000000 and
			// leaves 200000001 for the next call.
			int retval = nextSerial++;
			PlayFromAudioSourceList( retval, clip, loop, delay);
			return retval;
		}
		//停止する
		public void StopSound( int serial)
		{
			if( serial < 0)
				return;
			// Matches on serial alone, without requiring the source to be playing.
			Entry e = this.entryList.Find( (Entry _e) => {return _e.serial == serial;});
			if( e == null)
				return;
			e.audioSource.loop = false;
			e.audioSource.Stop();
		}
		//全停止する
		public void StopSoundAll()
		{
			this.entryList.ForEach( (Entry _e) => {_e.audioSource.Stop();});
			// Also cancels a running fade-out, which puts back the channel volume saved when it
			// began.
			this.ClearChannelFadeOut();
			this.ClearUnusedAudioSource();
		}

		public void ChannelVolumeFadeOut( float duration, System.Action endfadeout)
		{
			ClearChannelFadeOut();
			this.channelVolumeBeforeFadeOut = channelVolume;
			channelFadeOutCoroutine.Start( this.ChannelVolumeFadeOutCoroutine( duration, endfadeout));
		}
		public void ClearChannelFadeOut()
		{
			// There is nothing to undo unless the fade runner reports work in progress, and in
			// that case the channel volume is left as it is.
			if( !this.channelFadeOutCoroutine.isWork)
				return;
			this.channelFadeOutCoroutine.Clear();
			this.StopSoundAll();
			// Because the volume is restored after stopping, the next sound starts at the pre-fade
			// level rather than the faded one.
			this.channelVolume = this.channelVolumeBeforeFadeOut;
		}
		
		//再生中かどうか
		public bool IsPlaying( int serial)
		{
			return GetPlayingEntryFromSerial( serial) != null;
		}
		//いずれかのサウンドが再生中かどうか
		public bool IsPlayingAnySound()
		{
			return this.entryList.Exists( (Entry _e) => {return _e.audioSource.isPlaying;});
		}
		public float GetVolume( int serial)
		{
			Entry e = GetPlayingEntryFromSerial( serial);
			if( e == null)
				return 0.0f;
			return e.volume;
		}
		public void SetVolume( int serial, float volume)
		{
			Entry e = GetPlayingEntryFromSerial( serial);
			if( e == null)
				return;
			e.volume = volume;
			// The value is stored as given and multiplied by the channel volume; for example, 0.5
			// × channel 0.8 gives 0.4.
			e.audioSource.volume = e.volume * channelVolume;
		}
		public bool IsPlayingAudioClip( AudioClip clip, bool same_instance)
		{
			if( clip == null)
				return false;
			return this.entryList.Exists( (Entry _e) => {return _e.audioSource.isPlaying && SoundChannel.CompareAudioClip( _e.audioSource.clip, clip, same_instance);});
		}
		////////////////////////////////////////////////////////////////////////
		private Entry GetPlayingEntryFromSerial( int serial)
		{
			// Requires the source to still be playing, so once a sound ends its serial is no
			// longer found, and GetVolume returns 0 for it.
			Entry e = this.entryList.Find( (Entry _e) => { bool flag = true; return _e.serial == serial && _e.audioSource.isPlaying == flag;});
			return e;
		}
		private void PlayFromAudioSourceList( int serial, AudioClip clip, bool loop, float delay)
		{
			this.ClearUnusedAudioSource();
			int idx = -1;
			// Take the first idle source.
			for( int i = 0; i < this.entryList.Count; i++)
			{
				if( !this.entryList[i].audioSource.isPlaying)
				{
					idx = i;
					break;
				}
			}
			if( idx == -1)
			{
				// 全部使用中なので0番を止めて使う
				idx = 0;
			}
			
			// Stopping first means the reused source drops whatever it was playing before it takes
			// the new clip.
			this.entryList[idx].audioSource.Stop();
			this.entryList[idx].serial = serial;
			// A new sound always starts at volume factor 1, so any SetVolume applied to the
			// source's previous sound does not carry over.
			this.entryList[idx].volume = 1.0f;
			
			Entry e = this.entryList[idx];
			e.audioSource.clip = clip;
			e.audioSource.loop = loop;
			e.audioSource.volume = this.mChannelVolume * e.volume;
			e.audioSource.PlayDelayed( delay);
			
			// Moving the entry to the end keeps the list in start order, so index 0 is the source
			// started longest ago; with A, B and C playing in that order, a fourth sound replaces
			// A and the order becomes B, C, A.
			this.entryList.RemoveAt(idx);
			this.entryList.Add(e);
		}
		private void ClearUnusedAudioSource()
		{
			// Drops the clip reference from every idle source.
			this.entryList.ForEach( (Entry _e) => {if( !_e.audioSource.isPlaying) _e.audioSource.clip = null;});
		}

		private IEnumerator ChannelVolumeFadeOutCoroutine( float duration, System.Action endfadeout)
		{
			// The 0.001 s floor keeps the division below from dividing by zero.
			duration = Mathf.Max( 0.001f, duration);
			// Measures real time since startup, so Time.timeScale does not stretch or freeze the
			// fade.
			float st_time = Time.realtimeSinceStartup;
			float v = this.channelVolumeBeforeFadeOut;
			// Linear slope from the saved volume down to zero: with v 0.8 and duration 2 s, alpha
			// is -0.4, so after 1 s the channel volume is 0.4.
			float alpha = -v / duration;
			while( ((Time.realtimeSinceStartup - st_time) < duration))
			{
				this.channelVolume = alpha * (Time.realtimeSinceStartup - st_time) + v;
				yield return 0;
			}
			// Stops the sources and restores the saved volume before the callback runs, so a
			// callback that starts new music plays it at the pre-fade level.
			ClearChannelFadeOut();
			if( endfadeout != null)
				endfadeout();
			yield break;
		}
		public static bool CompareAudioClip( AudioClip c1, AudioClip c2, bool same_instance)
		{
			if( same_instance)
				return c1 == c2;
			return SimilarAudioClip( c1, c2);
		}
		/// <summary>
		/// Two clips count as alike when they are the same object, or when they share name, length,
		/// frequency and sample count; two nulls match, but a single null does not.
		/// </summary>
		public static bool SimilarAudioClip( AudioClip c1, AudioClip c2)
		{
			if( c1 == null || c2 == null)
				return c1 == c2;
			if( c1 == c2)
				return true;
			return c1.name == c2.name && c1.length == c2.length &&
				c1.frequency == c2.frequency && c1.samples == c2.samples;
		}
	}
}
