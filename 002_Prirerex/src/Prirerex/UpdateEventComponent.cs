using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prirerex
{
	/// <summary>
	/// Calls the registered actions on every Update and FixedUpdate. The first Add makes a hidden
	/// GameObject holding this component, kept across scene loads. An action added during a call
	/// runs from the next frame on; an action removed during a call is not called again.
	/// </summary>
	public class UpdateEventComponent : MonoBehaviour
	{
		private static UpdateEventComponent instance;
		private static List<Action> updateList = new List<Action>();
		private static List<Action> fixedUpdateList = new List<Action>();

		public static void AddUpdate(Action action)
		{
			MakeInstance();
			updateList.Add(action);
		}

		public static void RemoveUpdate(Action action)
		{
			updateList.Remove(action);
		}

		public static void AddFixedUpdate(Action action)
		{
			MakeInstance();
			fixedUpdateList.Add(action);
		}

		public static void RemoveFixedUpdate(Action action)
		{
			fixedUpdateList.Remove(action);
		}

		private static void MakeInstance()
		{
			if (instance != null) {
				return;
			}
			GameObject obj = new GameObject("UpdateEventComponent");
			obj.hideFlags = HideFlags.HideInHierarchy;
			DontDestroyOnLoad(obj);
			instance = obj.AddComponent<UpdateEventComponent>();
		}

		void Update()
		{
			CallAll(updateList);
		}

		void FixedUpdate()
		{
			CallAll(fixedUpdateList);
		}

		private static void CallAll(List<Action> list)
		{
			// 呼び出し中の追加・削除に備えて写しで回す
			foreach (Action action in list.ToArray()) {
				if (list.Contains(action)) {
					action();
				}
			}
		}
	}
}
