/*
 * Steps every registered enumerator once per update through UpdateEventComponent. OnUpdate is
 * subscribed when the first entry arrives and unsubscribed when the last leaves. While OnUpdate is
 * iterating (nowUpdate), start and stop requests are queued and only applied after the loop, so
 * the list is never changed mid-foreach. Finished enumerators are gathered in stopEntry, removed,
 * and then their end callbacks run last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prirerex
{
	public class FrameCoroutineUpdateCheck
	{
		private class CoroutineEntry
		{
			/// <summary>
			/// Marks an entry stopped during a pass so the remaining iteration skips it.
			/// </summary>
			public bool						stopped;
			public IEnumerator				enumerator;
			public Action<IEnumerator>		endCallback;
		}

		private List<CoroutineEntry>		coroutineEntry;
		private List<CoroutineEntry>		stopEntry;
		private List<CoroutineEntry>		startEntryNowUpdate;
		private List<CoroutineEntry>		stopEntryNowUpdate;
		private bool						nowUpdate;

		public FrameCoroutineUpdateCheck()
		{
			coroutineEntry = new List<CoroutineEntry>();
			stopEntry = new List<CoroutineEntry>();
			startEntryNowUpdate = new List<CoroutineEntry>();
			stopEntryNowUpdate = new List<CoroutineEntry>();
			nowUpdate = false;
		}

		public void StartFrameCoroutine(IEnumerator enumerator, Action<IEnumerator> endcallback)
		{
			// Checks only running entries, not ones queued during an update.
			Log.Assert(!IsExist(enumerator), "IEnumeratorはすでに登録されている");
			var ent = new CoroutineEntry();
			ent.enumerator = enumerator;
			ent.endCallback = endcallback;
			if(!nowUpdate)
			{
				coroutineEntry.Add(ent);
				// Subscribes only when the count goes from 0 to 1, so OnUpdate is registered once.
				if(coroutineEntry.Count == 1)
				{
					UpdateEventComponent.AddUpdate(OnUpdate);
				}
			}
			else
			{
				// Started during a pass, so it gets its first MoveNext on the next update.
				startEntryNowUpdate.Add(ent);
			}
		}

		public void StopFrameCoroutine(IEnumerator enumerator)
		{
			if(!nowUpdate)
			{
				var ent = coroutineEntry.Find(_ent => _ent.enumerator == enumerator);
				if(ent != null)
				{
					coroutineEntry.Remove(ent);
					if(coroutineEntry.Count == 0)
					{
						UpdateEventComponent.RemoveUpdate(OnUpdate);
					}
				}
			}
			else
			{
				var ent = coroutineEntry.Find(_ent => _ent.enumerator == enumerator);
				if(ent != null)
				{
					// Flagged rather than removed so the ongoing foreach stays valid.
					ent.stopped = true;
					stopEntryNowUpdate.Add(ent);
				}
				else
				{
					// An enumerator started and stopped in the same pass is dropped and never
					// runs.
					ent = startEntryNowUpdate.Find(_ent => _ent.enumerator == enumerator);
					if(ent != null)
					{
						startEntryNowUpdate.Remove(ent);
					}
				}
			}
		}

		public bool IsExist(IEnumerator enumerator)
		{
			var enumerable = coroutineEntry.Where(_ent => _ent.enumerator == enumerator);
			return enumerable.Any();
		}
		
		private void OnUpdate()
		{
			nowUpdate = true;
			foreach(var ent in coroutineEntry)
			{
				if(ent.stopped)
				{
					continue;
				}
				if(!ent.enumerator.MoveNext())
				{
					stopEntry.Add(ent);
				}
			}
			// From here, start and stop calls take the direct, non-queued path.
			nowUpdate = false;
			// 更新中の停止要求
			if(stopEntryNowUpdate.Count > 0)
			{
				// An enumerator that finished and was also stopped explicitly is taken out of
				// stopEntry, so its end callback does not fire.
				stopEntry.RemoveAll(ent => {
					foreach(var _ent in stopEntryNowUpdate)
					{
						if(_ent.enumerator == ent.enumerator)
						{
							return true;
						}
					}
					return false;
				});
				// Now removes directly and may unsubscribe if the list empties.
				stopEntryNowUpdate.ForEach(ent => StopFrameCoroutine(ent.enumerator));
				stopEntryNowUpdate.Clear();
			}
			// 更新中の開始要求
			if(startEntryNowUpdate.Count > 0)
			{
				startEntryNowUpdate.ForEach(ent => StartFrameCoroutine(ent.enumerator, ent.endCallback));
				startEntryNowUpdate.Clear();
			}
			// 終了処理
			if(stopEntry.Count > 0)
			{
				foreach(var ent in stopEntry)
				{
					// Removal happens before the callback, so a callback can restart the same
					// enumerator without hitting the duplicate assert.
					StopFrameCoroutine(ent.enumerator);
					if(ent.endCallback != null)
					{
						ent.endCallback(ent.enumerator);
					}
				}
				stopEntry.Clear();
			}
		}
	}
}
