// Unity engine stand-in for legacy Animation: Animation, AnimationClip and AnimationEvent. Nothing is
// animated: a playing clip only advances its time by Time.deltaTime in the component's Update and sends
// each event, by SendMessage to its GameObject, when the event's time is reached. Clips play once.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName;
		public float time;
		public string stringParameter;
	}

	public sealed class AnimationClip : Object
	{
		readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

		public float length = 1f;
		public AnimationEvent[] events { get { return eventList.ToArray(); } }

		public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }
	}

	public sealed class Animation : MonoBehaviour
	{
		public AnimationClip clip;
		bool playing;
		float clipTime;
		int plays;	// counts Play calls, so an event handler that restarts the clip ends this pass

		public bool isPlaying { get { return playing; } }

		public bool Play()
		{
			if (clip == null) return false;
			playing = true;
			clipTime = 0f;
			plays++;
			return true;
		}

		public void Stop() { playing = false; }

		void OnEnable() { Play(); }
		void OnDisable() { playing = false; }

		void Update()
		{
			if (!playing) return;
			int run = plays;
			float from = clipTime;
			clipTime += Time.deltaTime;
			bool end = clipTime >= clip.length;
			foreach (AnimationEvent e in clip.events)
			{
				if (e.time < from || (e.time >= clipTime && !(end && e.time <= clip.length))) continue;
				gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
				if (run != plays || !playing || !isActiveAndEnabled) return;
			}
			if (end) playing = false;
		}

	}
}
