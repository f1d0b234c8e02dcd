/*
 * Turns a string dictionary into a form-encoded request body and decodes response bytes as UTF-8.
 */
using System.Collections.Generic;
using System.Text;

namespace Prirerex
{
	/// <summary>
	/// UTF8でエンコードを行うコンバータ
	/// </summary>
	public class RequestDataConvertUTF8 : IRequestDataConvert
	{
		public RequestDataConvertUTF8 ()
		{
		}

		public byte[] VariableToData (Dictionary<string, string> variable)
		{
			string str = "";
			// "application/x-www-form-urlencoded"の場合
			int count = 0;
			foreach (var fld in variable) {
				string val = System.Uri.EscapeDataString(fld.Value);
				// Every pair but the last gets a trailing '&': {a:"1", b:"x y"} gives
				// "a=1&b=x%20y", and an empty dictionary gives an empty byte array.
				if (count < variable.Count - 1) {
					str += string.Format ("{0}={1}&", fld.Key, val);
				}
				else {
					str += string.Format ("{0}={1}", fld.Key, val);
				}				
				count++;
			}
			return Encoding.ASCII.GetBytes (str);
		}
		
		public string RecvDataToString (byte[] data)
		{
			return Encoding.UTF8.GetString (data);
		}
	}
}
