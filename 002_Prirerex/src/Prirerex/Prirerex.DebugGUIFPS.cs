/*
 * Estimates how often Update and FixedUpdate run, in real time and in game time. Each estimate is
 * an exponential moving average that gives updateAlpha weight to the newest sample. Only the
 * rounded game-time values are shown in a box. The last-time fields start at zero, so the first
 * samples are measured from startup.
 */
using UnityEngine;

namespace Prirerex
{
	public class DebugGUIFPS : MonoBehaviour
	{
		public Rect								drawRect = new Rect(0, 0, 100, 40);
		[Range(0f, 1f)] public float			updateAlpha = 0.05f;
		public float							updatePerRealtimeSecond;
		public float							updatePerTimeSecond;
		public float							fixedUpdatePerRealtimeSecond;
		public float							fixedUpdatePerTimeSecond;

		private float							lastUpdateRealTime;
		private float							lastFixedUpdateRealTime;
		private float							lastFixedUpdateTime;

		void Awake()
		{
			Util.AddComponentIfNotExist<MeshRenderer>(this.gameObject);
		}

		void Update()
		{
			float fps;
			var diff_realtime = Time.realtimeSinceStartup - lastUpdateRealTime;
			// Intervals under 1 ms count as a 0 sample instead of a huge rate, which pulls the
			// average down.
			if(diff_realtime > 0.001f)
			{
				fps = 1f / diff_realtime;
			}
			else
			{
				fps = 0f;
			}
			// With alpha 0.05, average 60 and sample 30, the result is 1.5 + 57 = 58.5.
			updatePerRealtimeSecond = updateAlpha * fps + (1f - updateAlpha) * updatePerRealtimeSecond;
			lastUpdateRealTime = Time.realtimeSinceStartup;

			// deltaTime is scaled, so while timeScale is 0 the samples are 0 and the average
			// decays toward 0.
			if(Time.deltaTime > 0.001f)
			{
				fps = 1f / Time.deltaTime;
			}
			else
			{
				fps = 0f;
			}
			updatePerTimeSecond = updateAlpha * fps + (1f - updateAlpha) * updatePerTimeSecond;
		}

		void FixedUpdate()
		{
			float fps;
			var diff_realtime = Time.realtimeSinceStartup - lastFixedUpdateRealTime;
			if(diff_realtime > 0.001f)
			{
				fps = 1f / diff_realtime;
			}
			else
			{
				fps = 0f;
			}
			fixedUpdatePerRealtimeSecond = updateAlpha * fps + (1f - updateAlpha) * fixedUpdatePerRealtimeSecond;
			lastFixedUpdateRealTime = Time.realtimeSinceStartup;

			// Game-time spacing between fixed steps, which is independent of the real-time jitter
			// measured above.
			var diff_time = Time.time - lastFixedUpdateTime;
			if(diff_time > 0.001f)
			{
				fps = 1f / diff_time;
			}
			else
			{
				fps = 0f;
			}
			fixedUpdatePerTimeSecond = updateAlpha * fps + (1f - updateAlpha) * fixedUpdatePerTimeSecond;
			lastFixedUpdateTime = Time.time;
		}

		void OnGUI()
		{
			string text = string.Empty;
			text += string.Format("update:{0}\n", Mathf.Round(updatePerTimeSecond));
			text += string.Format("fixed:{0}\n", Mathf.Round(fixedUpdatePerTimeSecond));
			GUI.Box(drawRect, text);
		}
	}
}
