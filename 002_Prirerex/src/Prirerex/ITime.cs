namespace Prirerex
{
	/// <summary>
	/// A clock for the timers: the time now in seconds, and whether waiting is paused.
	/// </summary>
	public interface ITime
	{
		float time { get; }

		bool isPause { get; }
	}
}
