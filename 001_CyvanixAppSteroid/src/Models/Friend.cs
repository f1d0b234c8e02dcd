/*
 * Models one user as shown in friend lists and builds such objects from server JSON. ParseJson
 * reads a single JSON object. ParseJsonFriendList reads either an object holding a "friends" or
 * "users" array (plus optional "meta") or a bare array. Both hand each entry to ParseFriendDict,
 * which fills the properties field by field. Failures come back through an out Error, with null or
 * false as the return value, and ToUser copies the profile fields into a User.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
	public class Friend
	{
        /// <summary>
        /// Starts as an empty string, so Name is never null unless a caller or the parser sets it
        /// that way.
        /// </summary>
        string name = string.Empty;

        public Friend()
        {
        }

        public Friend(string id, string name, string userCode, System.DateTime CreatedAt, System.DateTime UpdatedAt, bool official, string description, string profileImageUrl)
        {
            this.id = id;
            this.name = name;
            this.UserCode = userCode;
            this.id = id;
            this.CreatedAt = CreatedAt;
            this.UpdatedAt = UpdatedAt;
            this.Official = official;
            this.Description = description;
            this.ProfileImageUrl = profileImageUrl;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public string UserCode
        {
            get;
            // Only code in this class or a subclass can set it. Here that is the constructor and
            // ParseFriendDict.
            protected set;
        }
        string id = string.Empty;
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public System.DateTime CreatedAt
        {
            get;
            protected set;
        }
        public System.DateTime UpdatedAt
        {
            get;
            protected set;
        }
        public string ProfileImageUrl
        {
            get;
            protected set;
        }

        public bool Official
        {
            get;
            protected set;
        }

        /// <summary>
        /// Unlike the other parsed fields, this one has a public setter, so outside code can update
        /// the status after parsing.
        /// </summary>
        public User.FriendStatuses FriendStatus
        {
            get;
            set;
        }

        public string Description
        {
            get;
            protected set;
        }

        /// <summary>
        /// Builds a User from name, id, image URL, user code, description, official flag and
        /// status. CreatedAt and UpdatedAt are not passed along.
        /// </summary>
        public User ToUser()
        {
            return new User(this.Name, this.Id, this.ProfileImageUrl, this.UserCode, this.Description, this.Official, this.FriendStatus);
        }

        #region parser
        /// <summary>
        /// Parses one friend from a JSON object. A non-null "error" entry sends the whole text to
        /// Error.ParseJson. Any exception thrown while reading the payload, for example because it
        /// is not a JSON object, is reported as InvalidJson.
        /// </summary>
        public static Friend ParseJson(string json, out Error error)
        {
            Friend friend = null;

            try
            {
                IDictionary dict = (IDictionary)Json.Deserialize(json);

                if (dict["error"] != null)
                {
                    friend = null;
                    error = Error.ParseJson(json);
                    return null;
                }

                friend = ParseFriendDict(dict, out error);
                if (error != null)
                {
                    // The raw JSON is logged only when the configured log level compares at or
                    // below Verbose.
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Verbose)
                    {
                        Debug.LogError(json);
                    }
                    return null;
                }

                return friend;
            }
            catch (System.Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }

        /// <summary>
        /// Returns true with every parsed friend, or false with an empty list and an Error. The
        /// result is all-or-nothing, so one bad entry discards the friends parsed before it. An
        /// empty array gives true with an empty list.
        /// </summary>
        public static bool ParseJsonFriendList(string json, out IList<Friend> friends, out ListMeta meta, out Error error)
        {
            // Created before the try, so the out list is non-null on every return path, including
            // the catch.
            friends = new List<Friend>();

            try
            {
                object obj = Json.Deserialize(json);
                IDictionary dict = null;
                IList list = null;

                meta = null;
                // GetGenericTypeDefinition throws for a non-generic type, and a null result throws
                // as well. Both land in the catch as InvalidJson. Only Dictionary<,> and List<>
                // shapes are recognised.
                System.Type type = obj.GetType().GetGenericTypeDefinition();
                if (type == typeof(Dictionary<,>))
                {
                    dict = (IDictionary)obj;
                    if (dict.Contains("meta"))
                    {
                        meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
                    }
                    // "friends" is checked first, so when both keys are present, the "users" array
                    // is ignored.
                    if (dict.Contains("friends"))
                    {
                        list = (IList)dict["friends"];
                    }
                    else if (dict.Contains("users"))
                    {
                        list = (IList)dict["users"];
                    }
                }
                else if (type == typeof(List<>))
                {
                    list = (IList)obj;
                }

                // If the object has neither array key, list is still null here. The loop then
                // throws, and the call reports InvalidJson.
                foreach (IDictionary info in list)
                {
                    if (info["error"] != null)
                    {
                        // An error marker inside any entry clears the partial results, and the
                        // error is parsed from the whole payload, not from the single entry.
                        friends.Clear();
                        error = Error.ParseJson(json);
                        return false;
                    }

                    Friend friend = ParseFriendDict(info, out error);
                    if (error != null)
                    {
                        friends.Clear();
                        return false;
                    }
                    friends.Add(friend);
                }

                error = null;
                return true;
            }
            catch (System.Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);

                meta = null;

                return false;
            }
        }

        /// <summary>
        /// Fills a new Friend from one JSON entry. Any cast, parse or null failure on a field makes
        /// the whole entry fail: it returns null with an InvalidJson error, not a half-filled
        /// object.
        /// </summary>
        public static Friend ParseFriendDict(IDictionary dict, out Error error)
        {
            Friend friend = new Friend();

            try
            {
                if (dict.Contains("name"))
                {
                    // Removes line feeds, so "Al\nice" becomes "Alice". Carriage returns are left
                    // in, and a present-but-null name throws here.
                    friend.Name = ((string)dict["name"]).Replace("\n", string.Empty);
                }
                // Read without a Contains check, unlike the optional fields around it. A
                // non-string value fails the cast.
                friend.Id = (string)dict["id"];

                if (dict.Contains("user_code"))
                {
                    friend.UserCode = (string)dict["user_code"];
                }

                if (dict.Contains("created_at"))
                {
                    // DateTime.Parse follows the current culture. Text it cannot read throws
                    // FormatException and fails the entry.
                    friend.CreatedAt = System.DateTime.Parse((string)dict["created_at"]);
                }

                if (dict.Contains("updated_at"))
                {
                    friend.UpdatedAt = System.DateTime.Parse((string)dict["updated_at"]);
                }

                if (dict.Contains("profile_image_url"))
                {
                    friend.ProfileImageUrl = (string)dict["profile_image_url"];
                }

                if (dict.Contains("description"))
                {
                    friend.Description = (string)dict["description"];
                }

                if (dict.Contains("friend_status"))
                {
                    if (dict["friend_status"] == null)
                    {
                        friend.FriendStatus = User.FriendStatuses.None;
                    }
                    else
                    {
                        try
                        {
                            // Matched case-insensitively against the enum names. A null value or
                            // an unrecognised name becomes None instead of failing the entry.
                            friend.FriendStatus = (User.FriendStatuses)System.Enum.Parse(typeof(User.FriendStatuses), dict["friend_status"].ToString(), true);
                        }
                        catch
                        {
                            friend.FriendStatus = User.FriendStatuses.None;
                        }
                    }
                }

                error = null;
            }
            catch (System.Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }

            return friend;
        }
        #endregion
    }
}
