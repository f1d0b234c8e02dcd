/*
 * Uses the same moving-average rate tracking as DebugGUIFPS. The box shows only the game-time
 * Update rate, latched once a second by a coroutine so the number stays readable instead of
 * changing every frame.
 */
using System.Collections;
using UnityEngine;

namespace Prirerex
{
	public class DebugGUIFPS2 : MonoBehaviour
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

		private float							disp_fps;

		void Awake()
		{
			Util.AddComponentIfNotExist<MeshRenderer>(this.gameObject);
			// The coroutine is started by name, so renaming Tick breaks this lookup.
			StartCoroutine("Tick");
		}

		IEnumerator Tick() {
			while(true) {
				// WaitForSeconds uses scaled time, so with timeScale 0 the displayed value stops
				// refreshing.
				yield return new WaitForSeconds(1.0f);
				// Copies the current average; the fields in between keep updating every frame.
				disp_fps = updatePerTimeSecond;
			}
		}

		void Update()
		{
			float fps;
			// Same averaging as DebugGUIFPS: a gap under 1 ms gives a sample of 0, and updateAlpha
			// weights the newest sample.
			var diff_realtime = Time.realtimeSinceStartup - lastUpdateRealTime;
			if(diff_realtime > 0.001f)
			{
				fps = 1f / diff_realtime;
			}
			else
			{
				fps = 0f;
			}
			updatePerRealtimeSecond = updateAlpha * fps + (1f - updateAlpha) * updatePerRealtimeSecond;
			lastUpdateRealTime = Time.realtimeSinceStartup;

			// Scaled deltaTime feeds the value that Tick copies for display.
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

			// Game-time spacing of fixed steps; a gap under 1 ms counts as 0.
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
			// Only the latched value is drawn; the other public rates can be read in the
			// inspector.
			text += string.Format("fps:{0}", Mathf.Round(disp_fps));
			GUI.Box(drawRect, text);
		}
	}
}
