/*
 * Static helpers that forward custom message calls to FAS.Instance.Client.CustomMessageService.
 * The shorter overloads fill in defaults before forwarding. FAS.Instance must be set before any
 * call, because each helper reads its Client directly.
 */
using System;
using Cyvanix.AppSteroid.Models;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid
{
	public class FASCustomMessage {
		public static readonly uint DefaultPageNumber = 1;
		/// <summary>
		/// Passes null for channel params, parameters, subject and sound, and enables both APNS and
		/// GCM delivery.
		/// </summary>
		public static void SendCustomMessage(String channelName, String action, Action<CustomMessage, Models.Error> callback) {
			FAS.Instance.Client.CustomMessageService.SendCustomMessage(channelName, action, null, null, null, null, true, true, callback);
		}

		public static void SendCustomMessage(String channelName, String action, String channelParams, String parameters, String subject, String sound, bool apnsEnabled, bool gcmEnabled, Action<CustomMessage, Models.Error> callback) {
			FAS.Instance.Client.CustomMessageService.SendCustomMessage(channelName, action, channelParams, parameters, subject, sound, apnsEnabled, gcmEnabled, callback);
		}

		public static void GetCustomMessageList(Action<IList<CustomMessage>, Models.ListMeta, Models.Error> callback) {
			// Requests page 1 and uses DateTime.MinValue, the earliest representable date, as the
			// start time.
			FAS.Instance.Client.CustomMessageService.GetCustomMessageList(DefaultPageNumber, DateTime.MinValue, callback);
		}

		public static void GetCustomMessageList(UInt32? page, DateTime startTime, Action<IList<CustomMessage>, Models.ListMeta, Models.Error> callback) {
			FAS.Instance.Client.CustomMessageService.GetCustomMessageList(page, startTime, callback);
		}
	}
}
