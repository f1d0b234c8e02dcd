/*
 * Holds a web call's outcome: a WebExceptionStatus, the body text and the raw bytes, all set by
 * the constructor.
 */
using System.Net;

namespace Cyvanix.AppSteroid.Util
{
	public class WebClientResponse
	{
		public WebClientResponse(WebExceptionStatus status, string text, byte[] data)
		{
			this.Status = status;
			this.Text = text;
			this.Data = data;
		}

		public WebExceptionStatus Status;
		public string Text;
		public byte[] Data;
	}
}
