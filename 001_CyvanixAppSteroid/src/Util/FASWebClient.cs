/*
 * A WebClient that applies its Timeout, in milliseconds, to every WebRequest it creates. The
 * default is 15000 ms, which is 15 seconds.
 */
using System;
using System.Net;

namespace Cyvanix.AppSteroid.Util
{
    public class FASWebClient : WebClient
    {
        public FASWebClient()
        {
            Timeout = DefaultTimeout;
        }

        public FASWebClient(int timeout)
        {
            Timeout = timeout;
        }
            
        /// <summary>
        /// Read only by the parameterless constructor, so changing it affects only clients created
        /// afterwards.
        /// </summary>
        public static int DefaultTimeout = 15000;
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // This is set on each new request before it is returned, so changing Timeout later
            // applies to requests that come after the change.
            request.Timeout = Timeout;

            return request;
        }
    }
}
