// Stand-in for the UnbiasedTime plugin (a clock that cheating with the device time cannot move):
// here Now() is this machine's clock.
using System;

public class UnbiasedTime
{
	static UnbiasedTime instance = new UnbiasedTime();

	public static UnbiasedTime Instance
	{
		get { return instance; }
	}

	public DateTime Now()
	{
		return DateTime.Now;
	}
}
