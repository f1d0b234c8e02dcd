using UnityEngine;

namespace Prirerex
{
	/// <summary>
	/// Real time since startup: runs on while Time.timeScale is 0 and never pauses.
	/// </summary>
	public class TimeRealTimeStartup : ITime
	{
		public float time
		{
			get { return Time.realtimeSinceStartup; }
		}

		public bool isPause
		{
			get { return false; }
		}
	}
}
