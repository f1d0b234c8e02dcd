namespace Prirerex
{
	/// <summary>
	/// Why an HTTP request failed.
	/// </summary>
	public enum RequestHttpErrorType
	{
		None,
		Abort,
		Connection,
		Timeout,
		DataConvertError,
	}
}
