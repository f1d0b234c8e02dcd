/*
 * Holds one request for WebClientRunner: URL, headers, GET or POST, and either a raw body in Data
 * or form Fields, depending on which constructor is used.
 */
using System;
using System.Net.Security;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Util
{
	public class WebClientRequest
	{
		public enum HttpMethod
		{
			GET = 0,
			POST = 1
		}

		public int id;
		public Dictionary<string,string> Headers;
		public HttpMethod Method;
		public System.Object Data;
		public Dictionary<string,System.Object> Fields;
		/// <summary>
		/// Defaults to the value of WWWRequest.TimeoutDataSizeThreashold (1048576) and is passed
		/// unchanged to the FASWebClient constructor.
		/// </summary>
		public int Timeout = WWWRequest.TimeoutDataSizeThreashold;

		public WebClientRequest(string url, Dictionary<string,string> headers, HttpMethod method)
		{
			Url = url;
			Headers = headers;
			Method = method;
		}

		/// <summary>
		/// WebClientRunner.PostData casts Data back to byte[] when posting.
		/// </summary>
		public WebClientRequest(string url, Dictionary<string,string> headers, HttpMethod method, byte[] data)
		{
			Url = url;
			Headers = headers;
			Method = method;
			Data = data;
		}

		public WebClientRequest(string url, Dictionary<string,string> headers, HttpMethod method, Dictionary<string,System.Object> fields)
		{
			Url = url;
			Headers = headers;
			Method = method;
			Fields = fields;
		}
		
		public string Url {get; protected set;}
	}
}
