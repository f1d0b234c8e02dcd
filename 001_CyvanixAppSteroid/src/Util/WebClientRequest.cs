/*
 * A data holder for a web request: URL, GET or POST, body, headers and fields. Timeout copies
 * FASWebClient.DefaultTimeout when each instance is created.
 */
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Util
{
	public class WebClientRequest
	{
		public enum HttpMethod
		{
			GET,
			POST,
		}

		public string Url;
		public HttpMethod Method;
		public byte[] Data;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public Dictionary<string, object> Fields = new Dictionary<string, object>();
        /// <summary>
        /// Later changes to DefaultTimeout do not reach requests that already exist.
        /// </summary>
        public int Timeout = FASWebClient.DefaultTimeout;
	}
}
