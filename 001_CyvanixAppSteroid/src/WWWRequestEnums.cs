/*
 * Defines the HTTP method choices for WWWRequest and an error enum.
 */
namespace Cyvanix.AppSteroid
{
	public enum Method
	{
		GET = 0,
		POST = 1
	}

	public enum WWWError : long
	{
		Unspecified = 0
	}
}
