using System.Collections.Generic;

namespace Prirerex
{
	/// <summary>
	/// Turns request variables into the bytes sent, and the bytes received into a string
	/// (null when they cannot be read).
	/// </summary>
	public interface IRequestDataConvert
	{
		byte[] VariableToData (Dictionary<string, string> variable);

		string RecvDataToString (byte[] data);
	}
}
