/*
 * Describes one WWWRunner request and receives its result. A constructor sets the URL, headers,
 * method and an optional raw body in Param, and SetResponse later fills in Status, Text and Data.
 */
using System.Collections.Generic;

namespace Cyvanix.AppSteroid
{
	public class WWWRequest
	{
		/// <summary>
		/// Static and mutable: WWWRunner reads these when each request starts, so a change applies
		/// only to later requests. Bodies larger than TimeoutDataSizeThreashold (1048576 bytes) use
		/// TimeoutSendDataSecound.
		/// </summary>
		public static float TimeoutSecound = 15;
		public static float TimeoutSendDataSecound = 30;
		public static int TimeoutDataSizeThreashold = 1024 * 1024;
		
		/// <summary>
		/// Assigned by WWWRunner when the request starts; it keys the in-flight table.
		/// </summary>
		public int id;
		public Dictionary<string,string> Headers;
		public Method Method;
		public Dictionary<string,string> Fields;

		public WWWRequest(string url, Dictionary<string,string> headers, Method method)
		{
			Url = url;
			Headers = headers;
			this.Method = method;
			this.Param = null;
		}
		
		public WWWRequest(string url, Dictionary<string,string> headers, Method method, byte[] param)
		{
			Url = url;
			Headers = headers;
			this.Method = method;
			this.Param = param;
		}

		/// <summary>
		/// Param stays null, so WWWRunner sends no body and uses the 15-second timeout.
		/// </summary>
		public WWWRequest(string url, Dictionary<string,string> headers, Method method, Dictionary<string,string> fields)
		{
			Url = url;
			Headers = headers;
			this.Method = method;
			Fields = fields;
			this.Param = null;
		}

		public string Url { get; protected set; }

		public byte[] Param {get; protected set;}
		public string Text {get; protected set;}
		public byte[] Data {get; protected set;}

		public int Status {get; protected set;}
		public string ErrorMessage {get; protected set;}

		/// <summary>
		/// Overwrites any earlier result; WWWRunner also uses it for its own offline and timeout
		/// statuses.
		/// </summary>
		public void SetResponse(int status, string text, byte[] data)
		{
			Status = status;
			Text = text;
			Data = data;
		}
	}
}
