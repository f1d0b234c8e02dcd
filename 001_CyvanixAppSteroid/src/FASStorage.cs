using System;
using System.Collections.Generic;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid {

	/// <summary>
	/// Static wrapper over the client's key-value storage service; needs FAS.Instance.Client to
	/// exist.
	/// </summary>
	public class FASStorage {

		/// <summary>
		/// Sync local Storage.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="callback">Callback.</param>
		public static void Synchronize (Action<Error> callback) {
			FAS.Instance.Client.KeyValueDataStorageService.Synchronize(callback);
		}

		/// <summary>
		/// Get all KeyValue data of storage.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="callback">Callback.</param>
		public static void GetAllKeyValueData (Action<List<KeyValue>, Error> callback) {
			FAS.Instance.Client.KeyValueDataStorageService.GetAllKeyValueData(callback);
		}

		/// <summary>
		/// Get all matched by prefix KeyValue data of storage.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="prefix">prefix key.</param>
		/// <param name="callback">Callback.</param>
		public static void GetAllKeyValueData (string prefix, Action<List<KeyValue>, Error> callback) {
			FAS.Instance.Client.KeyValueDataStorageService.GetAllKeyValueData(prefix, callback);
		}

		/// <summary>
		/// Get the all keys.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="callback">Callback.</param>
		public static void GetAllKeys (Action<List<string>, Error> callback) {
			FAS.Instance.Client.KeyValueDataStorageService.GetAllKeys(callback);
		}
		
		/// <summary>
		/// Set any type value with key. keyset real time.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="value">value.</param>
		/// <param name="key">key.</param>
		/// <param name="callback">Callback.</param>
		public static void SetObjectForKey(object value, string key, Action<List<KeyValue>, Error> callback) {
			FAS.Instance.Client.KeyValueDataStorageService.SetObjectForKey(value, key, callback);
		}

		/// <summary>
		/// Get any type value with key.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="key">key.</param>
		/// <param name="callback">Callback.</param>
		public static void GetObjectForKey (string key, Action<object, Error> callback) {
			FAS.Instance.Client.KeyValueDataStorageService.GetObjectForKey(key, callback);
		}

		/// <summary>
		/// Remove the value that key matched.
		/// </summary>
		/// <returns>void</returns>
		/// <param name="key">key.</param>
		/// <param name="callback">Callback.</param>
		public static void RemoveObjectForKey (string key, Action<Error> callback) {
			FAS.Instance.Client.KeyValueDataStorageService.RemoveObjectForKey(key, callback);
		}
	}
}
