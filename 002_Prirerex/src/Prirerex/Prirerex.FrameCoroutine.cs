/*
 * Keeps a per-owner record of enumerators that one static FrameCoroutineUpdateCheck, shared by
 * every instance, steps each update. Start registers an enumerator and returns a serial. Stop and
 * StopFromSerial cancel an entry, and the end callback drops entries that finish by themselves, so
 * isWork turns false once nothing remains.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prirerex
{
	public class FrameCoroutine
	{
		private class CoroutineEntry
		{
			public int						serial;
			public IEnumerator				enumerator;
		}
		/// <summary>
		/// Shared by all instances and created lazily by the first constructor.
		/// </summary>
		private static FrameCoroutineUpdateCheck frameCoroutineUpdateCheck;

		private List<CoroutineEntry>		coroutineList;
		private int							nextSerial;

		public FrameCoroutine()
		{
			if(frameCoroutineUpdateCheck == null)
			{
				frameCoroutineUpdateCheck = new FrameCoroutineUpdateCheck();
			}
			coroutineList = new List<CoroutineEntry>();
			nextSerial = 0;
		}

		public bool isWork
		{
			get
			{
				return coroutineList.Count > 0;
			}
		}

		public void Clear()
		{
			foreach(var _ent in coroutineList)
			{
				frameCoroutineUpdateCheck.StopFrameCoroutine(_ent.enumerator);
			}
			coroutineList.Clear();
		}

		public int Start(IEnumerator enumerator)
		{
			var ent = new CoroutineEntry();
			// Serials count up from 0 per instance and are not reused after a stop.
			ent.serial = nextSerial++;
			ent.enumerator = enumerator;
			coroutineList.Add(ent);
			frameCoroutineUpdateCheck.StartFrameCoroutine(enumerator, OnEndCoroutine);
			return ent.serial;
		}

		public void Stop(IEnumerator enumerator)
		{
			var enumerable = coroutineList.Where(_ent => _ent.enumerator == enumerator);
			var ent = enumerable.FirstOrDefault();
			Log.Assert(ent != null, "管理されていないIEnumerator");
			frameCoroutineUpdateCheck.StopFrameCoroutine(ent.enumerator);
			coroutineList.Remove(ent);
		}

		public void StopFromSerial(int n)
		{
			var enumerable = coroutineList.Where(_ent => _ent.serial == n);
			var ent = enumerable.FirstOrDefault();
			Log.Assert(ent != null, "管理されていないSerial");
			// Resolves the serial to its enumerator and goes through the same removal path.
			Stop(ent.enumerator);
		}

		/// <summary>
		/// Called by the update check after MoveNext returns false.
		/// </summary>
		private void OnEndCoroutine(IEnumerator enumerator)
		{
			var enumerable = coroutineList.Where(_ent => _ent.enumerator == enumerator);
			CoroutineEntry ent = enumerable.FirstOrDefault();
			if(ent == null)
			{
				return;	// すでにFrameCoroutineで停止させられている
			}
			coroutineList.Remove(ent);
		}
	}
}
