/*
 * Models a match-making invitation and parses it from JSON. ParseJson checks the text and any
 * top-level error entry, then passes the dictionary to ParseMatchMakingInvitationDictonary. That
 * method fills the fields and hands the inviting user and the match to the User and Match parsers.
 * ParseMatchMakingInvitationList applies the same dictionary parser to each element of a list.
 * Failures return null or false with an InvalidJson or server error, and caught exceptions become
 * InvalidJson without keeping the cause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
    public class MatchMakingInvitation
    {
        public enum Statuses
        {
            None = 0,
            Invited = 1,
            Accepted = 2,
            Matched = 3,
            Declined = 4,
            Expired = 5
        };
        /// <summary>
        /// A public field, so any caller can write it, unlike the protected-set properties.
        /// </summary>
        public Statuses Status;

        private string id = string.Empty;

        public string Id
        {
            get {return id;}
            set {id = value;}
        }

        public User InvitingUser { get; protected set; }
        public string InvitationMessage { get; protected set; }
        public DateTime CreatedAt { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }
        public Match Match {
            get;
            protected set;
        }

        public static MatchMakingInvitation ParseJson(string json, out Error error)
        {
            MatchMakingInvitation invitation = null;
            try {
                // Null or empty text is rejected before deserializing.
                if (string.IsNullOrEmpty(json)) {
                    error = new Error(Error.ErrorCode.InvalidJson);
                    return null;
                }
                var dict = (IDictionary)Util.Json.Deserialize(json);
                // A non-null error entry means the server sent an error, which is parsed into
                // Error.
                if (dict["error"] != null || dict == null) {
                    invitation = null;
                    error = Error.ParseJson(json);
                    return null;
                }
                invitation = ParseMatchMakingInvitationDictonary(dict, out error);
                if (error != null) {
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Warning) {
                        UnityEngine.Debug.LogError(json);
                    }
                    return null;
                }
            } catch {
                error = new Error(Error.ErrorCode.InvalidJson);
                return null;
            }
            return invitation;
        }

        public static MatchMakingInvitation ParseMatchMakingInvitationDictonary(IDictionary dict, out Error error)
        {
            // Unlike Match.ParseMatchDictionary, a null dictionary counts as an error here.
            if (dict == null) {
                error = new Error(Error.ErrorCode.InvalidJson);
                return null;
            }
            var invitation = new MatchMakingInvitation();
            try {
                error = null;
                if (dict.Contains("id")) {
                    invitation.Id = (string)dict["id"];
                }
                if (dict.Contains("inviting_user")) {
                    // A null inviting_user leaves InvitingUser null and error null, so the
                    // invitation still parses.
                    if (dict["inviting_user"] != null) {
                        invitation.InvitingUser = User.ParseUserDictionary((IDictionary)dict["inviting_user"], out error);
                    }
                    if (error != null) {
                        return null;
                    }
                }
                if (dict.Contains("created_at")) {
                    invitation.CreatedAt = DateTime.Parse((string)dict["created_at"]);
                }
                if (dict.Contains("updated_at")) {
                    invitation.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
                }
                if (dict.Contains("invitation_message")) {
                    invitation.InvitationMessage = (string)dict["invitation_message"];
                }
                // A null status maps to None, as does a string that matches no Statuses name; the
                // match ignores case.
                if (dict.Contains("status")) {
                    try {
                        if (dict["status"] == null) {
                            invitation.Status = Statuses.None;
                        } else {
                            invitation.Status = (Statuses)Enum.Parse(typeof(Statuses), (string)dict["status"], true);
                        }
                    } catch {
                        invitation.Status = Statuses.None;
                    }
                }
                if (dict.Contains("match")) {
                    if (dict["match"] == null) {
                        invitation.Match = null;
                    } else {
                        // A nested match error is passed through unchanged, and the invitation is
                        // discarded.
                        invitation.Match = Models.Match.ParseMatchDictionary((IDictionary)dict["match"], out error);
                    }
                    if (error != null) {
                        return null;
                    }
                }
            } catch {
                error = new Error(Error.ErrorCode.InvalidJson);
                return null;
            }
            return invitation;
        }

        public static bool ParseMatchMakingInvitationList(IList list, out List<MatchMakingInvitation> invitations, out Error error)
        {
            // The out list is always non-null and is emptied on any failure.
            invitations = new List<MatchMakingInvitation>();
            try {
                foreach (IDictionary v in list) {
                    // An element with an error entry fails the whole list with InvalidJson rather
                    // than the server's error details, and nothing parsed so far is kept.
                    if (v["error"] != null) {
                        invitations.Clear();
                        error = new Error(Error.ErrorCode.InvalidJson);
                        return false;
                    }
                    var invitation = ParseMatchMakingInvitationDictonary(v, out error);
                    if (error != null) {
                        invitations.Clear();
                        return false;
                    }
                    invitations.Add(invitation);
                }
                error = null;
                return true;
            } catch {
                // A null list, or an element that is not a dictionary, throws and ends here.
                error = new Error(Error.ErrorCode.InvalidJson);
                return false;
            }
        }
    }
}
