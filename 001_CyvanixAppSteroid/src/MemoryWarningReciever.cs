using System;
using UnityEngine;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// Receives the device's low-memory notice by GameObject name and raises it to listeners.
	/// </summary>
	public class MemoryWarningReciever : MonoBehaviour
	{
		public static event Action OnReceiveMemoryWarning;

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Reached by name (SendMessage) from the device side.
		/// </summary>
		public void ReceiveMemoryWarning(string message)
		{
			if (OnReceiveMemoryWarning != null) {
				OnReceiveMemoryWarning();
			}
		}
	}
}
