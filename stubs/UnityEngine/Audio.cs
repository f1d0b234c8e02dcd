// Unity engine stand-in for AudioSource and AudioListener. No sound is output: the log tells what plays at
// what volume, and a source counts as playing from PlayDelayed (after its delay) until its clip's length has passed, or until Stop; a looping source plays until Stop.
using System;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] bool playing;
		[NonSerialized] float playStart;	// unscaled time the clip starts, after the delay

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop = false;

		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null)
					return false;
				if (loop)
					return true;
				float rate = pitch > 0f ? pitch : 1f;
				return Time.unscaledTime <= playStart + clip.length / rate;
			}
		}

		public void PlayDelayed(float delay)
		{
			Debug.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[AudioSource stand-in] play {0} at volume {1:0.00}{2}", clip == null ? "nothing" : clip.name, volume, loop ? ", looping" : ""));
			playing = true;
			playStart = Time.unscaledTime + delay;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
