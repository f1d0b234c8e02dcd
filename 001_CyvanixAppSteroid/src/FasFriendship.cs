/*
 * Static friendship entry points that forward each call to the friendship service on
 * FAS.Instance.Client and report results asynchronously through the supplied callback. Friend-list
 * calls pass the caller's callback straight through and rely on the service's own overloads for
 * the paged and unpaged forms. The requesting-users and requested-users calls instead supply
 * DefaultPageNumber when no page is given. Their two-argument callback variants wrap the callback
 * in a delegate that discards ListMeta.
 */
using System;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid
{
	public class FASFriendship
	{
		/// <summary>
		/// Page sent by the request-list overloads that take no page; the friend-list calls never
		/// use it.
		/// </summary>
		private static readonly uint DefaultPageNumber = 1;

		/// <summary>
		/// No page is supplied here. The callback's type alone picks the matching service overload
		/// at compile time, and the paging choice is left to the service.
		/// </summary>
		public static void GetAccountFriendList(Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetAccountFriendList(
				callback
			);
		}

		/// <summary>
		/// Here the callback's ListMeta parameter selects the service overload that reports paging
		/// data back.
		/// </summary>
		public static void GetAccountFriendList(Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetAccountFriendList(
				callback
			);
		}

		public static void GetAccountFriendList(uint page, Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetAccountFriendList(
				page,
				callback
			);
		}

		public static void GetAccountFriendList(uint page, Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetAccountFriendList(
				page,
				callback
			);
		}

		/// <summary>
		/// Lists another user's friends; as with the account variants, no default page is added.
		/// </summary>
		public static void GetUserFriendList(String userId,
			Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetUserFriendList(
				userId,
				callback
			);
		}

		public static void GetUserFriendList(String userId, uint page,
			Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetUserFriendList(
				userId,
				page,
				callback
			);
		}

		public static void GetUserFriendList(String userId,
			Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetUserFriendList(
				userId,
				callback
			);
		}

		public static void GetUserFriendList(String userId, uint page,
			Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetUserFriendList(
				userId,
				page,
				callback
			);
		}

		/// <summary>
		/// Send, accept and hide each take the other user's id and hand the resulting
		/// FriendshipRequest to the callback.
		/// </summary>
		public static void SendFriendshipRequest(String userId,
			Action<FriendshipRequest, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.SendFriendshipRequest(userId,callback);
		}

		public static void AcceptFriendshipRequest(String userId,
			Action<FriendshipRequest, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.AcceptFriendshipRequest(userId,callback);
		}

		public static void HideFriendshipRequest(String userId,
			Action<FriendshipRequest, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.HideFriendshipRequest(userId,callback);
		}

		/// <summary>
		/// Requests page 1 and strips ListMeta, so only the users and the error reach callback.
		/// </summary>
		public static void GetFriendshipRequestingUsersList(String userId, Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestingUsersList(userId,DefaultPageNumber, 
				delegate (IList<Friend> friends, ListMeta meta, Error error)
				{
					callback(friends, error);
				}
			);
		}

		public static void GetFriendshipRequestingUsersList(String userId, Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestingUsersList(userId,DefaultPageNumber, callback);
		}

		public static void GetFriendshipRequestingUsersList(String userId,
			uint page,
			Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestingUsersList(userId,page,
				delegate (IList<Friend> friends, ListMeta meta, Error error)
				{
					callback(friends, error);
				}
			);
		}

		/// <summary>
		/// includeHidden is forwarded unchanged along with page 1, and the wrapper drops ListMeta.
		/// </summary>
		public static void GetFriendshipRequestedUsersList(String userId, bool includeHidden,
			Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestedUsersList(userId,DefaultPageNumber, includeHidden,
				delegate (IList<Friend> friends, ListMeta meta, Error error)
				{
					callback(friends, error);
				}
			);
		}

		public static void GetFriendshipRequestedUsersList(String userId,
			uint page, bool includeHidden,
			Action<IList<Friend>, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestedUsersList(userId, page, includeHidden,
				delegate (IList<Friend> friends, ListMeta meta, Error error)
				{
					callback(friends, error);
				}
			);
		}

		/// <summary>
		/// Fixes includeHidden to false, so this overload never asks for hidden requests; use an
		/// includeHidden overload to change that.
		/// </summary>
		public static void GetFriendshipRequestedUsersList(String userId,
			Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestedUsersList(userId,DefaultPageNumber, false, callback);
		}

		public static void GetFriendshipRequestedUsersList(String userId, bool includeHidden,
			Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestedUsersList(userId,DefaultPageNumber, includeHidden, callback);
		}

		public static void GetFriendshipRequestedUsersList(String userId,
			uint page, bool includeHidden,
			Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetFriendshipRequestedUsersList(userId, page, includeHidden, callback);
		}

		/// <summary>
		/// Page 1 of the hidden requested-users list. Unlike the other requested-users calls, it
		/// takes no userId.
		/// </summary>
		public static void GetHiddenFriendshipRequestedUsersList(Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetHiddenFriendshipRequestedUsersList(DefaultPageNumber,
				callback);
		}


		public static void GetHiddenFriendshipRequestedUsersList(uint page, Action<IList<Friend>, ListMeta, Error> callback)
		{
			FAS.Instance.Client.FriendshipService.GetHiddenFriendshipRequestedUsersList(
				page,
				callback
			);
		}

		/// <summary>
		/// Ends the friendship with userId; the callback receives only an error.
		/// </summary>
		public static void UnFriend(String userId,
			Action<Error> callback)
		{
			FAS.Instance.Client.FriendshipService.UnFriend(userId,callback);
		}
	}
}
