/*
 * Forwards stats requests, for a list of user ids or for the account, to the client's play stats
 * service; the callback gets the stats, list metadata and an error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid {

	public class FASPlayStats : MonoBehaviour {

		public static void GetStatList (string[] userIds, Action<IList<Stat>, ListMeta, Error> callback) {
			FAS.Instance.Client.PlayStatsService.GetStatList (userIds, callback);
		}

		public static void GetAccountStat (Action<IList<Stat>, ListMeta, Error> callback) {
			FAS.Instance.Client.PlayStatsService.GetAccountStat (callback);
		}
	}
}
