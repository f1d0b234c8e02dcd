namespace Prirerex.Asset
{
	/// <summary>
	/// How a queued container load ended.
	/// </summary>
	public enum LoadEndState
	{
		Success,
		Cancel,
	}
}
