/*
 * Static helpers that pass direct message list, fetch and mark-all-read calls straight to
 * FAS.Instance.Client.DirectMessageService. Results come back through the callback.
 */
using System;
using Cyvanix.AppSteroid.Models;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid
{
	public class FASDirectMessage {

		public static void GetDirectMessageList(uint page, bool unread, Action<IList<DirectMessage>, Models.ListMeta, Models.Error> callback) {
			FAS.Instance.Client.DirectMessageService.GetDirectMessageList(page, unread, callback);
		}

		public static void GetDirectMessage(String id, Action<DirectMessage, Models.Error> callback) {
			FAS.Instance.Client.DirectMessageService.GetDirectMessage(id, callback);
		}

		public static void MarkAsReadAllDirectMessages(Action<Models.Error> callback) {
			FAS.Instance.Client.DirectMessageService.MarkAsReadAllDirectMessages(callback);
		}
	}
}
