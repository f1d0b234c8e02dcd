using System;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// Static wrappers that forward to the advertisement service of the running FAS client. Each
	/// call requires FAS.Instance to exist, so Init must run first.
	/// </summary>
	public class FASAdvertisement
	{
		/// <summary>
		/// Generates the session.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GenerateSession(Action<string, Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.GenerateSession (callback);
		}

		/// <summary>
		/// Sets the testing flag on the service call; the overload without it relies on whatever
		/// the service defaults to.
		/// </summary>
		public static void GenerateSession(bool testing, Action<string, Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.GenerateSession (testing, callback);
		}

		/// <summary>
		/// Gets the creatives.
		/// </summary>
		/// <param name="creativeType">Creative type.</param>
		/// <param name="count">Count.</param>
		/// <param name="callback">Callback.</param>
		public static void GetCreatives(Creative.CreativeType creativeType, uint count, Action<IList<Creative>, Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.GetCreatives (creativeType, count, callback);
		}

		/// <summary>
		/// Gets the creatives.
		/// </summary>
		/// <param name="creativeType">Creative type.</param>
		/// <param name="callback">Callback.</param>
		public static void GetCreatives(Creative.CreativeType creativeType, Action<IList<Creative>, Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.GetCreatives (creativeType, callback);
		}

		/// <summary>
		/// Sends the listed.
		/// </summary>
		/// <param name="creativeId">Creative identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void SendListed(string creativeId, Action<Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.SendListed (creativeId, callback);
		}

		/// <summary>
		/// Sends the video playback.
		/// </summary>
		/// <param name="creativeId">Creative identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void SendVideoPlayback(string creativeId, Action<Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.SendVideoPlayback (creativeId, callback);
		}

		/// <summary>
		/// Sends the app detail shown.
		/// </summary>
		/// <param name="creativeId">Creative identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void SendAppDetailShown(string creativeId, Action<Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.SendAppDetailShown (creativeId, callback);
		}

		/// <summary>
		/// Sends the converted.
		/// </summary>
		/// <param name="creativeId">Creative identifier.</param>
		/// <param name="callback">Callback.</param>
		public static void SendConverted(string creativeId, Action<Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.SendConverted (creativeId, callback);
		} 

		/// <summary>
		/// Deprecated
		/// </summary>
		/// <param name="count">Count.</param>
		/// <param name="callback">Callback.</param>
		[System.Obsolete("Please use \"GetCreatives\"")]
		public static void GetAppList(uint count, Action<IList<App>, ListMeta, Error> callback)
		{	
			FAS.Instance.Client.AdvertisementService.GetAppList (count, callback);
		}

		/// <summary>
		/// Deprecated
		/// </summary>
		/// <param name="count">Count.</param>
		/// <param name="callback">Callback.</param>
		[System.Obsolete("Please use \"GetCreatives\"")]
		public static void GetThreadList(uint count, Action<IList<Thread>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.GetThreadList (count, callback);
		}

		/// <summary>
		/// Deprecated
		/// </summary>
		/// <param name="count">Count.</param>
		/// <param name="callback">Callback.</param>
		[System.Obsolete("Please use \"GetCreatives\"")]
		public static void GetVideoList(uint count, Action<IList<Video>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.GetVideoList (count, callback);
		}

		/// <summary>
		/// Deprecated
		/// </summary>
		/// <param name="count">Count.</param>
		/// <param name="callback">Callback.</param>
		[System.Obsolete("Please use \"GetCreatives\"")]
		public static void GetEventList(uint count, Action<IList<GameEvent>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.AdvertisementService.GetEventList (count, callback);
		}

	}
}
