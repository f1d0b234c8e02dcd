/*
 * Holds a user profile and turns JSON into User objects. ParseJson and ParseJsonUserList
 * deserialize the text, detect error payloads and pass each object dictionary to
 * ParseUserDictionary. List parsing is all-or-nothing: one failing entry drops every user. A User
 * can also be converted to a Friend, and its FriendStatus can be set either from an enum value or
 * from a status name matched case-insensitively.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;
using Json = Cyvanix.AppSteroid.Util.Json;

namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// User model class
    /// </summary>
    [Serializable]
    public class User
    {
        /// <summary>
        /// Backing fields; the string ones start empty, so a default-constructed User has empty
        /// rather than null Name, Token, Id and Description. The setters and the parser can still
        /// store null.
        /// </summary>
        private uint launchCount;
        private uint launchTime;
        private string name = string.Empty;
        private string token = string.Empty;
        private string id = string.Empty;
        private string description = string.Empty;

        /// <summary>
        /// Friend status enumeration
        /// </summary>
        public enum FriendStatuses
        {
            /// <summary>
            /// Unknown is the enum default, so a User that is never given a status reads Unknown.
            /// The parser maps a null "friend_status" to None instead.
            /// </summary>
            Unknown = 0,
            None = 1,
            Friend = 2,
            Requesting = 3,
            Requested = 4,
            Hidden = 5
        }

        public User() {
        }

        /// <summary>
        /// Leaves Description empty, Official false and FriendStatus Unknown.
        /// </summary>
        public User(string name, string id, string profileImageUrl, string userCode)
        {
            this.name = name;
            this.id = id;
            this.ProfileImageUrl = profileImageUrl;
            this.UserCode = userCode;
        }
        public User(string name, string id, string profileImageUrl, string userCode, string description, bool official, FriendStatuses friendStatus)
        {
            this.name = name;
            this.id = id;
            this.ProfileImageUrl = profileImageUrl;
            this.UserCode = userCode;
            this.Official = official;
            this.description = description;
            this.FriendStatus = friendStatus;
        }

        public static readonly int NameMaxLength = 255;
        public static readonly int DescriptionMaxLength = 255;

        public string Name { get { return this.name; } set { this.name = value; } }
        public string Token { get { return this.token; } set { this.token = value; } }
        public string ProfileImageUrl { get; protected set; }
        public string UserCode { get; protected set; }
        public string Id { get { return this.id; } set { this.id = value; } }
        public string Description { get { return this.description; } set { this.description = value; } }
        public DateTime CreatedAt { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }
        public List<SnsAccount> SnsAccounts { get; set; }
        public bool Official { get; protected set; }
        public FriendStatuses FriendStatus { get; protected set; }
        public uint LaunchCount { get { return launchCount; } protected set { launchCount = value; } }
        public uint LaunchTime { get { return launchTime; } protected set { launchTime = value; } }
        public uint FriendRequestsCount { get; protected set; }
        public uint VideosCount { get; protected set; }
        public uint FriendsCount { get; protected set; }

        /// <summary>
        /// Parses the json.
        /// </summary>
        /// <returns>The json.</returns>
        /// <param name="json">Json.</param>
        public static User ParseJson(string json, out Error error)
        {
            User user = null;
            try
            {
                // The cast assumes a JSON object at the top level; anything else throws and is
                // reported as InvalidJson.
                IDictionary dict = (IDictionary)Json.Deserialize(json);//レスポンスのJsonの解析

                // Only a present, non-null "error" value is treated as a server error response.
                if (dict["error"] != null)
                {
                    user = null;
                    error = Error.ParseJson(json);
                    return null;
                }
                user = User.ParseUserDictionary(dict, out error);
                if (error != null)
                {
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                    {
                        UnityEngine.Debug.LogError(json);
                    }
                    return null;
                }
                return user;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }

        /// <summary>
        /// Parses the user json list.
        /// </summary>
        /// <returns><c>true</c>, if user json list was parsed, <c>false</c> otherwise.</returns>
        /// <param name="json">Json.</param>
        /// <param name="users">users list.</param>
        public static bool ParseJsonUserList(
			string json,
			out IList<User> users,
			out ListMeta meta,
			out Error error)
		{
			users = new List<User>();
			try
			{
				var res = Json.Deserialize(json);
				IDictionary dict = null;
				IList list = null;
				meta = null;

				// Tells an object holding "meta" and "users" apart from a bare array; a
				// non-generic result throws into the catch.
				Type type = res.GetType().GetGenericTypeDefinition();

				if (type == typeof(Dictionary<,>)) //戻り値がMeta付きの場合
				{
					dict = (IDictionary)res;
					if (dict.Contains("meta"))
					{
						meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
					}

					if (dict.Contains("users"))
					{
						list = (IList)dict["users"];
					}
				}
				else if (type == typeof(List<>)) //戻り値がMeta無しの場合
				{
					list = (IList)res;
				}

				// A missing list makes this enumeration throw, which is reported as InvalidJson.
				foreach (IDictionary userDict in list)
				{
					// An error entry anywhere discards all users parsed so far and builds the
					// error from the whole response.
					if (userDict["error"] != null)
					{
						users.Clear();
						error = Error.ParseJson(json);
						return false;
					}
					User user = ParseUserDictionary(userDict, out error);

					if (error != null)
					{
						users.Clear();
                        // Logs the full response only at the Error log level or below before the
                        // method fails.
                        if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                        {
                            UnityEngine.Debug.LogError(json);
                        }
						return false;
					}
					users.Add(user);
				}
				error = null;
				return true;
			}
			catch (Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				meta = null;
				return false;
			}
		}

        /// <summary>
        /// Parses the user dictionary.
        /// </summary>
        /// <returns>The user dictionary.</returns>
        /// <param name="dict">Dict.</param>
        public static User ParseUserDictionary(IDictionary dict, out Error error)
        {
            // A null dictionary yields a null user with a null error, so callers see neither a
            // user nor a failure.
            if(dict == null) {
                error = null;
                return null;
            }
            User user = new User();
            try
            {
                if (dict.Contains("name"))
                {
                    // Only "\n" is removed, so "Ann\nLee" becomes "AnnLee" while "\r" stays. A
                    // null name makes Replace throw, and the user fails as InvalidJson.
                    user.Name = ((string)dict["name"]).Replace("\n", string.Empty);
                }
                // Indexer checks like this one skip both absent and null values, whereas Contains
                // checks only skip absent keys.
                if (dict["token"] != null)
                {
                    user.Token = (string)dict["token"];
                }
                if (dict["profile_image_url"] != null)
                {
                    // ToString accepts a value of any JSON type, unlike the string casts
                    // elsewhere.
                    user.ProfileImageUrl = dict["profile_image_url"].ToString();
                }
                if (dict["description"] != null)
                {
                    user.Description = dict["description"].ToString();
                }
                // Always assigned: an absent or null "id" gives a null Id, and a non-string value
                // throws.
                user.Id = (string)dict["id"];
                if (dict["created_at"] != null)
                {
                    user.CreatedAt = DateTime.Parse((string)dict["created_at"]);
                }
                if (dict["updated_at"] != null)
                {
                    user.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
                }
                if (dict.Contains("official"))
                {
                    user.Official = (bool)dict["official"];
                }
                if (dict.Contains("user_code"))
                {
                    user.UserCode = (string)dict["user_code"];
                }

                if (dict.Contains("friend_status"))
                {
                    if (dict["friend_status"] == null) {
                        user.FriendStatus = FriendStatuses.None;
                    } else {
                        // Matching ignores case, so "friend" and "FRIEND" both give Friend.
                        // Enum.Parse also accepts numeric strings, so "3" gives Requesting. An
                        // unknown name throws and fails the whole user.
                        user.FriendStatus =
                            (FriendStatuses)
                            Enum.Parse(typeof(FriendStatuses), dict["friend_status"].ToString(), true);
                    }
                }
                if (dict.Contains("launch_count"))
                {
                    // Must be a boxed long, as with the other counts below; the narrowing to uint
                    // is unchecked by default.
                    user.LaunchCount = (uint)((long)dict["launch_count"]);
                }
                if (dict.Contains("launch_time"))
                {
                    user.LaunchTime = (uint)((long)dict["launch_time"]);
                }
                if (dict.Contains("friend_requests_count"))
                {
                    user.FriendRequestsCount = (uint)((long)dict["friend_requests_count"]);
                }
                if (dict.Contains("friends_count"))
                {
                    user.FriendsCount = (uint)((long)dict["friends_count"]);
                }
                if (dict.Contains("videos_count"))
                {
                    user.VideosCount = (uint)((long)dict["videos_count"]);
                }
                error = null;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            return user;
        }

        /// <summary>
        /// Converts to friend.
        /// </summary>
        /// <returns>The friend.</returns>
        public Friend ToFriend()
        {
            // Only identity and profile fields carry over; Token, FriendStatus, the counts and
            // SnsAccounts do not.
            return new Friend(
                Id,
                Name,
                UserCode,
                CreatedAt,
                UpdatedAt,
                Official,
                Description,
                ProfileImageUrl);
        }

        /// <summary>
        /// Unlike the parser, any value Enum.Parse rejects, such as null, empty or an unknown name,
        /// falls back to None instead of failing.
        /// </summary>
        public void SetFriendStatus(string friendStatus)
        {
            try
            {
                FriendStatus = (FriendStatuses)
                    Enum.Parse(typeof(FriendStatuses), friendStatus, true);
            }
            catch
            {
                FriendStatus = FriendStatuses.None;
            }
        }

        public void SetFriendStatus(FriendStatuses friendStatus)
        {
            FriendStatus = friendStatus;
        }

    }
}
