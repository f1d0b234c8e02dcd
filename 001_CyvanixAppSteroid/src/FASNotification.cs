using System;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid {
	/// <summary>
	/// Static wrapper over the client's notification service; needs FAS.Instance.Client to exist.
	/// </summary>
	public class FASNotification {

		/// <summary>
		/// Register remote notification.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="callback">Callback.</param>
		public static void RegisterRemoteNotification (Action<Error> callback) {
			FAS.Instance.Client.NotificationService.Register (callback);
		}

		/// <summary>
		/// Register remote notification.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="callback">Callback.</param>
		public static void RegisterRemoteNotification (Action<NotificationRegistryInformation, Error> callback) {
			FAS.Instance.Client.NotificationService.Register (callback);
		}

		/// <summary>
		/// Unregister remote notification.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="callback">Callback.</param>
		public static void UnregisterRemoteNotification (Action<Error> callback) {
			FAS.Instance.Client.NotificationService.Unregister (callback);
		}
	}
}
