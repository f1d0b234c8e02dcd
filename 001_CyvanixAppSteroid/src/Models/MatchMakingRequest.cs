/*
 * Models a match-making request and parses it from JSON. ParseJson handles the top-level text and
 * any error entry, and ParseMatchMakingRequestDictionary fills the fields. The nested user, match
 * and invitations go to the User, Match and MatchMakingInvitation parsers. The first of these to
 * report an error aborts the whole request with that error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
    public class MatchMakingRequest
    {
		public enum Statuses {
			None = 0,
			Matching = 1,
			Matched = 2
		};
        /// <summary>
        /// A public field parsed case-insensitively from the status string; unknown strings become
        /// None.
        /// </summary>
        public Statuses Status;

		public static readonly int InvitationMessageMaxLength = 255;
        public static readonly int SegmentMaxLength = 255;

		private string id = string.Empty;

        public string Id
		{
			get {return id;}
			set {id = value;}
		}

		public DateTime CreatedAt { get; protected set; }
		public DateTime UpdatedAt { get; protected set; }
        public string Segment { get; protected set; }
        public User User { get; protected set; }
		public Match Match { get; protected set; }
        public System.Collections.Generic.List<MatchMakingInvitation> Invitations { get; protected set; }
		public uint MinNumberOfPlayers { get; protected set; }
		public uint MaxNumberOfPlayers { get; protected set; }

		public static MatchMakingRequest ParseJson(string json, out Error error) {
			MatchMakingRequest mr = null;
			try {
                var dict = (IDictionary)Util.Json.Deserialize(json);
				if (dict["error"] != null) {
					mr = null;
					error = Error.ParseJson(json);
					return null;
				}
				mr = ParseMatchMakingRequestDictionary(dict, out error);
				if (error != null) {
					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Warning) {
						Debug.LogError(json);
                    }
					return null;
                }
			} catch (Exception e) {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
			return mr;
        }

		/// <summary>
		/// There is no null check: a null dictionary throws on Contains and returns null with
		/// InvalidJson.
		/// </summary>
		public static MatchMakingRequest ParseMatchMakingRequestDictionary(IDictionary dict, out Error error) {
			var matchmakingRequest = new MatchMakingRequest();
			try {
				if (dict.Contains("id")) {
					matchmakingRequest.Id = (string)dict["id"];
				}
				if (dict.Contains("status")) {
					try {
						matchmakingRequest.Status = (Statuses)Enum.Parse(typeof(Statuses), (string)dict["status"], true);
					} catch {
						matchmakingRequest.Status = Statuses.None;
					}
				}
				if (dict.Contains("created_at")) {
					matchmakingRequest.CreatedAt = DateTime.Parse((string)dict["created_at"]);
				}
				if (dict.Contains("updated_at")) {
					matchmakingRequest.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
				}
				if (dict.Contains("segment")) {
					matchmakingRequest.Segment = (string)dict["segment"];
				}
				if (dict.Contains("user")) {
					matchmakingRequest.User = Models.User.ParseUserDictionary((IDictionary)dict["user"], out error);
					if (error != null) {
						return null;
					}
				}
				if (dict.Contains("match")) {
					// A null match value parses to a null Match with no error, so Match may be
					// null even on success.
					matchmakingRequest.Match = Models.Match.ParseMatchDictionary((IDictionary)dict["match"], out error);
					if (error != null) {
						return null;
					}
				}
				if (dict.Contains("min_number_of_players")) {
					// Unchecked casts: the value must be a boxed Int64, and a negative value wraps
					// to a large uint.
					matchmakingRequest.MinNumberOfPlayers = (uint)(Int64)dict["min_number_of_players"];
				}
				if (dict.Contains("max_number_of_players")) {
					matchmakingRequest.MaxNumberOfPlayers = (uint)(Int64)dict["max_number_of_players"];
				}
                if (dict.Contains("invitations")) {
                    var list = (IList)dict["invitations"];
                    List<MatchMakingInvitation> invitations = null;
                    // The list parser empties invitations on failure, and the field is assigned
                    // before the error is checked, so it holds an empty list then.
                    MatchMakingInvitation.ParseMatchMakingInvitationList(list, out invitations, out error);
                    matchmakingRequest.Invitations = invitations;
                    if (error != null) {
                        return null;
                    }
				} else {
                    // Keeps Invitations non-null when the key is absent.
                    matchmakingRequest.Invitations = new List<MatchMakingInvitation>();
				}
				// Clears error only after every nested parser has succeeded. The out parameter is
				// still unassigned at this point if none of user, match or invitations appeared.
				error = null;
			} catch (Exception e) {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
			return matchmakingRequest;
        }

		// デバッグ用
		public string LogInfo()
        {
			string str = string.Empty;
			str += "Id        : " + Id + "\n";
            str += "Status    : " + Status + "\n";
            str += "CreatedAt : " + CreatedAt + "\n";
            str += "UpdatedAt : " + UpdatedAt + "\n";
            str += "Segment   : " + Segment + "\n";
            // Needs User and Match to be non-null; a request without them throws here.
            str += "User      : " + User.Name + " " + User.Id + "\n";
            str += "Match     : " + Match.Status + " " + Match.Id + "\n";
            foreach (var invitation in Invitations) {
                str += "Invitation : " + invitation.Status + " " + invitation.InvitationMessage + "\n";
            }
            return str;
        }
    }
}
