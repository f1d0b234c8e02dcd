/*
 * Models a friend request between two users and parses it from server JSON. ParseJson rejects
 * payloads that carry an "error" value and otherwise delegates to ParseFriendshipDictionary. That
 * method reads the status and builds each side's Friend through Friend.ParseFriendDict. Failures
 * are returned through an out Error, with null as the result.
 */
using UnityEngine;
using System.Collections;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
    public class FriendshipRequest
    {
        /// <summary>
        /// The member names are matched against the "status" text exactly. When "status" is absent,
        /// Status keeps the enum default, requesting, because it is the first member and has value
        /// 0.
        /// </summary>
        public enum Statuses
        {
            requesting,
            friend,
            hidden,
            none
        }

        public FriendshipRequest()
        {

        }

        public Statuses Status
        {
            get;
            protected set;
        }
        public Friend InvitingUser
        {
            get;
            protected set;
        }
        public Friend InvitedUser
        {
            get;
            protected set;
        }

        #region parser

        public static FriendshipRequest ParseJson(string json, out Error error)
        {
            FriendshipRequest friendrequest = null;

            try
            {
                IDictionary dict = (IDictionary)Json.Deserialize(json);

                if (dict["error"] != null)
                {
                    friendrequest = null;
                    error = Error.ParseJson(json);
                    return null;
                }

                friendrequest = ParseFriendshipDictionary(dict, out error);
                if (error != null)
                {
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Verbose)
                    {
                        Debug.LogError(json);
                    }
                    return null;
                }

                return friendrequest;
            }
            catch (System.Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }

        public static FriendshipRequest ParseFriendshipDictionary(IDictionary dict, out Error error)
        {
            FriendshipRequest request = new FriendshipRequest();
            try
            {
                if (dict.Contains("status"))
                {
                    try
                    {
                        // This Parse call is case-sensitive, unlike the friend-status parse in
                        // Friend, so "Friend" does not match friend. It falls back to none.
                        request.Status = (FriendshipRequest.Statuses)System.Enum.Parse(typeof(FriendshipRequest.Statuses), ((string)dict["status"]));
                    }
                    catch
                    {
                        request.Status = FriendshipRequest.Statuses.none;
                    }
                }

                // Each user is parsed only when its key exists. A missing key leaves that property
                // null.
                if (dict.Contains("inviting_user"))
                {
                    IDictionary invitingUserinfo = (IDictionary)dict["inviting_user"];
                    request.InvitingUser = Friend.ParseFriendDict(invitingUserinfo, out error);
                }
                if (dict.Contains("invited_user"))
                {
                    IDictionary invitedUserinfo = (IDictionary)dict["invited_user"];
                    request.InvitedUser = Friend.ParseFriendDict(invitedUserinfo, out error);
                }

                error = null;
            }
            catch (System.Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }

            return request;
        }
        #endregion
    }
}
