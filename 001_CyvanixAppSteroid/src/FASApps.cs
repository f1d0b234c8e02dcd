/*
 * Static pass-throughs that forward app lookups and paged thread, video and event listings for an
 * app id to the shared client's apps service. They need FAS.Instance to exist and return results
 * only through the callback.
 */
using System;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid
{
	public class FASApps
	{
		public static void GetApp (string appId, Action<App, Error> callback)
		{
			FAS.Instance.Client.AppsService.GetApp (appId, callback);
		}

		public static void GetThreadList (uint page, uint? perPage, string appId, Action<IList<Thread>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.AppsService.GetThreadList (page, perPage, appId, callback);
		}

		public static void GetVideoList (string appId, uint page, uint? perPage, string query, Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.AppsService.GetVideoList (appId, page, perPage, query, callback);
		}

		public static void GetEventList (uint page, uint? perPage, string appId, Action<IList<GameEvent>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.AppsService.GetEventList (page, perPage, appId, callback);
		}
	}
}
