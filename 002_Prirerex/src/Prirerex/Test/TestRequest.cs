/*
 * A test request whose URL and post variables the caller sets; it accepts any response and passes
 * the received text to endAction on success.
 */
using System;
using System.Collections.Generic;

namespace Prirerex.Test
{
	public class TestRequest : RequestParam
	{
		public Action<string> endAction{get; set;}
		public string url{get; set;}
		
		private Dictionary<string, string> postVariable;
		private string recvString;
		
		/// <summary>
		/// Reading a key that was never set throws KeyNotFoundException, as Dictionary does.
		/// </summary>
		public string this[string str]{get{return postVariable[str];} set{postVariable[str] = value;}}
		
		public TestRequest()
		{
			postVariable = new Dictionary<string, string>();
			url = string.Empty;
		}
		
		public override string GetURL()
		{
			return url;
		}
		public override Dictionary<string,string> GetVariable()
		{
			return postVariable;
		}
		public override bool Verification( string recvstring)
		{
			// Accepts every response and keeps it for OnSuccess.
			recvString = recvstring;
			return true;
		}
		public override void OnSuccess()
		{
			if( endAction != null)
				endAction( recvString);
		}
	}
}
