using System.Collections;
using UnityEngine;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid
{
    /// <summary>
    /// Static hub that turns push payloads into events. Subscribers attach to the static events.
    /// OnMessage, OnError, ValidateUserAgreement, GenerateUserBannedEvent and
    /// OnMatchMakingCompleteByPolling are the entry points that raise them.
    /// </summary>
    public class FASEvent
    {
        /// <summary>
        /// fires when push notification error.
        /// </summary>
        public static event System.Action<string> OnNotificationError;

        /// <summary>
        /// fires when new forum comment is created.
        /// </summary>
        public static event System.Action<Comment> OnForumCommentCreated;

        /// <summary>
        /// fires when new forum comment notification is tapped.
        /// </summary>
        public static event System.Action<Comment> OnTapForumCommentCreated;

        /// <summary>
        /// fires when new forum thread is created.
        /// </summary>
        public static event System.Action<Thread> OnForumOfficialThreadCreated;

        /// <summary>
        /// fires when new forum thread notification is tapped.
        /// </summary>
        public static event System.Action<Thread> OnTapForumOfficialThreadCreated;

        /// <summary>
        /// fires when new group message is created.
        /// </summary>
        public static event System.Action<GroupMessage> OnGroupMessageCreated;

        /// <summary>
        /// fires when new group message image is created.
        /// </summary>
        public static event System.Action<GroupMessage> OnGroupMessageImageCreated;

        /// <summary>
        /// fires when new group message image is created AND notification is tapped.
        /// </summary>
        public static event System.Action<GroupMessage> OnTapGroupMessageImageCreated;

        /// <summary>
        /// fires when new group message text is created.
        /// </summary>
        public static event System.Action<GroupMessage> OnGroupMessageTextCreated;

        /// <summary>
        /// fires when new group message text is created AND notification is tapped.
        /// </summary>
        public static event System.Action<GroupMessage> OnTapGroupMessageTextCreated;

        /// <summary>
        /// fires when new group message is created AND notification is tapped.
        /// </summary>
        public static event System.Action<GroupMessage> OnTapGroupMessageCreated;

        /// <summary>
        /// fires when new group message in game is created.
        /// </summary>
        public static event System.Action<GroupMessage> OnGroupMessageInGameCreated;

        /// <summary>
        /// fires when new direct message is created.
        /// </summary>
        public static event System.Action<DirectMessage> OnDirectMessageCreated;

        /// <summary>
        /// fires when new direct message is created AND notification is tapped.
        /// </summary>
        public static event System.Action<DirectMessage> OnTapDirectMessageCreated;

        /// <summary>
        /// fires when new group conference is created.
        /// </summary>
        public static event System.Action<GroupConference> OnGroupConferenceCreated;
        
        /// <summary>
        /// fires when new group conference participant is created.
        /// </summary>
        public static event System.Action<GroupConferenceParticipant> OnGroupConferenceParticipantCreated;
        
        
        /// <summary>
        /// fires when new friendship request is created.
        /// </summary>
        public static event System.Action<User> OnFriendshipRequestCreated;
        
        /// <summary>
        /// fires when new friendship request is created AND notification is tapped.
        /// </summary>
        public static event System.Action<User> OnTapFriendshipRequestCreated;

        /// <summary>
        /// fires when new friendship request is updated.
        /// </summary>
        public static event System.Action<User> OnFriendshipRequestUpdated;
        
        /// <summary>
        /// fires when new friendship request is updated AND notification is tapped.
        /// </summary>
        public static event System.Action<User> OnTapFriendshipRequestUpdated;

        /// <summary>
        /// fires when match is updated (FASMatchMaking only).
        /// </summary>
        public static event System.Action<Match> OnMatchMakingMatchUpdated;

        /// <summary>
        /// fires when match status is Complete status (FASMatchMaking only).
        /// </summary>
        public static event System.Action<Match> OnMatchMakingMatchCompleted;
        
        /// <summary>
        /// fires when game context is created.
        /// </summary>
        public static event System.Action<GameContext> OnMatchMakingGameContextCreated;
        
        /// <summary>
        /// fires when custom message is arrived.
        /// </summary>
        public static event System.Action<CustomMessage> OnCustomMessage;
        
        /// <summary>
        /// fires when new matchMaking is created.
        /// </summary>
        public static event System.Action<MatchMakingInvitation> OnMatchMakingInvitationCreated;
        
        /// <summary>
        /// fires when new matchMaking is created AND notification is tapped.
        /// </summary>
        public static event System.Action<MatchMakingInvitation> OnTapMatchMakingInvitationCreated;

        /// <summary>
        /// fires when updated agreement to the Character License Agreement is needed.
        /// </summary>
        public static event System.Action<UserAgreement> OnUserAgreementRequired;
        
        /// <summary>
        /// fires when banned by the Character License Agreement is needed.
        /// </summary>
        public static event System.Action<string> OnUserBanned;
        
        /// <summary>
        /// handle error by notification. internal use only.
        /// </summary>
        /// <param name="error">error data.</param>
        public static void OnError(string error)
        {
            // A static event with no subscribers is null, so each raise checks first.
            if (OnNotificationError != null)
            {
                OnNotificationError(error);
            }
        }

        /// <summary>
        /// handle message by notification. internal use only.
        /// </summary>
        /// <param name="message">message data.</param>
        /// <param name="tapped">is tappped or not.</param>
        public static void OnMessage(string message, bool tapped)
        {
            // Logged before the empty check, so empty and null messages are also logged at DEBUG
            // level.
            if (FASConfig.Instance.logLevel == FAS.LogLevels.Verbose)
                Debug.Log("=========  Notificatioin  =========\n" + message);

            if (string.IsNullOrEmpty(message))
                return;

            // Every exception is swallowed here. That covers malformed JSON, a missing or
            // non-numeric "meta.version", bad casts, and exceptions thrown by subscriber handlers,
            // since GenerateEventByNotificationMessage invokes them synchronously. A throwing
            // handler stops the later handlers in the same branch.
            try
            {
                IDictionary dict = (IDictionary)Json.Deserialize(message);
                if (dict.Contains("meta"))
                {
                    IDictionary metaDict = (IDictionary)dict["meta"];
                    // The cast needs the JSON number to arrive as a double; any other type throws
                    // and is swallowed below. Only exactly 0.2 is handled. Messages with other
                    // versions, or without "meta", are dropped with no log or error event.
                    double version = (double)metaDict ["version"];
                    if (version == 0.2)
                    {
                        Error err = null;
                        NotificationMessage notificationMessage = NotificationMessage.ParseNotificationMessageDictV02 (dict, out err);
                        if (err == null)
                        {
                            // only running on version 0.2
                            GenerateEventByNotificationMessage(notificationMessage, tapped);
                        }
                        else
                        {
                            // Error logs are written when the level is ERROR or any level ordered
                            // below it, which includes DEBUG. A parse error raises no event, not
                            // even OnNotificationError.
                            if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                                Debug.LogError("FASEvent : " + err.ToString());
                        }	
                    }
                }
            }
            catch {}
        }
        
        /// <summary>
        /// Maps a parsed 0.2 message to events by resource and action. Unknown resource/action
        /// pairs raise nothing. Casts assume the parsed object matches the resource; a mismatch
        /// throws and is swallowed by OnMessage.
        /// </summary>
        private static void GenerateEventByNotificationMessage(NotificationMessage notificationMessage, bool tapped)
        {
            if (notificationMessage.Resource == NotificationMessage.ResourceMatchMakingInvitation &&
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                // Here the tapped event fires before the plain one. Most other branches raise the
                // plain event first.
                if (tapped && OnTapMatchMakingInvitationCreated != null)
                {
                    OnTapMatchMakingInvitationCreated((MatchMakingInvitation)notificationMessage.Object);
                }
                if (OnMatchMakingInvitationCreated != null)
                {
                    OnMatchMakingInvitationCreated((MatchMakingInvitation)notificationMessage.Object);
                }
            }

            // Invitation events are raised above this guard, so they fire even when the payload
            // object is null. Every other resource needs a non-null object. From here on at most
            // one branch runs per message, because the chain is a single if/else.
            if (notificationMessage.Object == null)
                return;

            else if (notificationMessage.Resource == NotificationMessage.ResourceForumComment && 
                notificationMessage.Action == NotificationMessage.ActionCreated){
                if (OnForumCommentCreated != null)
                {
                    OnForumCommentCreated((Comment)notificationMessage.Object);
                }
                if (tapped && OnTapForumCommentCreated != null)
                {
                    OnTapForumCommentCreated((Comment)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceForumThreadOfficial && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                if (OnForumOfficialThreadCreated != null)
                {
                    OnForumOfficialThreadCreated((Thread)notificationMessage.Object);
                }	
                if (tapped && OnTapForumOfficialThreadCreated != null)
                {
                    OnTapForumOfficialThreadCreated((Thread)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceGroupMessageImage && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                // For image messages the generic group-message events fire first, then the
                // image-specific ones. A tapped image message raises all four events.
                if (OnGroupMessageCreated != null)
                {
                    OnGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
                if (tapped && OnTapGroupMessageCreated != null)
                {
                    OnTapGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
                if (OnGroupMessageImageCreated != null)
                {
                    OnGroupMessageImageCreated((GroupMessage)notificationMessage.Object);
                }
                if (tapped && OnTapGroupMessageImageCreated != null)
                {
                    OnTapGroupMessageImageCreated((GroupMessage)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceGroupMessageText && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                // Same order as images: generic events, then text-specific ones.
                if (OnGroupMessageCreated != null)
                {
                    OnGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
                if (tapped && OnTapGroupMessageCreated != null)
                {
                    OnTapGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
                if (OnGroupMessageTextCreated != null)
                {
                    OnGroupMessageTextCreated((GroupMessage)notificationMessage.Object);
                }
                if (tapped && OnTapGroupMessageTextCreated != null)
                {
                    OnTapGroupMessageTextCreated((GroupMessage)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceGroupMessageSticker && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                if (OnGroupMessageCreated != null)
                {
                    OnGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
                if (tapped && OnTapGroupMessageCreated != null)
                {
                    OnTapGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceGroupMessageVideo && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                if (OnGroupMessageCreated != null)
                {
                    OnGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
                if (tapped && OnTapGroupMessageCreated != null)
                {
                    OnTapGroupMessageCreated((GroupMessage)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceGroupMessageInGame && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                if (OnGroupMessageInGameCreated != null)
                {
                    OnGroupMessageInGameCreated((GroupMessage)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceDeveloperDirectMessage && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                // Skipping when nobody listens also avoids the network fetch on the older path.
                if (OnDirectMessageCreated != null || OnTapDirectMessageCreated != null)
                {
                    // The lambda below runs later and captures this copy of tapped, not the
                    // parameter.
                    bool isTapped = tapped; // to avoid "Access to modified closure"
                    // With version 1.0 or higher the payload already carries the full direct
                    // message and is raised at once. Below 1.0 only the Id is used, and the
                    // message is fetched before any event fires.
                    if (FAS.VersionNum >= 1.0f)
                    {
                        DirectMessage dm = (DirectMessage)notificationMessage.Object;
                        if (OnDirectMessageCreated != null)
                        {
                            OnDirectMessageCreated(dm);
                        }
                        if (isTapped && OnTapDirectMessageCreated != null)
                        {
                            OnTapDirectMessageCreated(dm);
                        }
                    }
                    else
                    {
                        // The callback runs asynchronously, so subscribers are re-checked inside
                        // it; they may have changed since the outer check. On failure no event
                        // fires, only an error log.
                        FAS.Instance.Client.DirectMessageService.GetDirectMessage(((DirectMessage)notificationMessage.Object).Id, (dm, e) => {
                            if (e == null)
                            {
                                if (OnDirectMessageCreated != null)
                                {
                                    OnDirectMessageCreated(dm);
                                }
                                if (isTapped && OnTapDirectMessageCreated != null)
                                {
                                    OnTapDirectMessageCreated(dm);
                                }
                                if (FASConfig.Instance.logLevel == FAS.LogLevels.Verbose)
                                    Debug.Log("Direct Message : Subject : " + dm.Subject + ", Text : "+ dm.Text);
                            }
                            else
                            {
                                if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                                    Debug.LogError(e.ToString());
                            }
                        });
                    }
                }
            }

            else if (notificationMessage.Resource == NotificationMessage.ResourceGroupConference && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                if (OnGroupConferenceCreated != null)
                {
                    OnGroupConferenceCreated((GroupConference)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceGroupConferencePaticipant && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                if (OnGroupConferenceParticipantCreated != null)
                {
                    OnGroupConferenceParticipantCreated((GroupConferenceParticipant)notificationMessage.Object);
                }
            }
            
            else if (notificationMessage.Resource == NotificationMessage.ResourceUserFriendshipRequest && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
                if (OnFriendshipRequestCreated != null)
                {
                    OnFriendshipRequestCreated((User)notificationMessage.Object);
                }
                
                if (tapped && OnTapFriendshipRequestCreated != null)
                {
                    OnTapFriendshipRequestCreated((User)notificationMessage.Object);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceUserFriendshipRequest && 
                notificationMessage.Action == NotificationMessage.ActionUpdated)
            {
                if (OnFriendshipRequestUpdated != null)
                {
                    OnFriendshipRequestUpdated((User)notificationMessage.Object);
                }
                if (tapped && OnTapFriendshipRequestUpdated != null)
                {
                    OnTapFriendshipRequestUpdated((User)notificationMessage.Object);
                }
            }
            
            else if (notificationMessage.Resource == NotificationMessage.ResourceMatchMakingMatch && 
                notificationMessage.Action == NotificationMessage.ActionUpdated)
            {
                Match match = (Match)notificationMessage.Object;
	            // Update Cache
	            FASMatchMaking.currentMatch = match;
	            if (OnMatchMakingMatchUpdated != null)
	            {
		            OnMatchMakingMatchUpdated(match);
	            }
	            // A completed match raises both the update event and, when not a repeat of the
	            // last completed Id, the completion event, in that order.
	            if (((Match)notificationMessage.Object).Status == Match.Statuses.Complete)
                {
                    OnMatchMakingCompleteByPolling(match);
                }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceMatchMakingContext && 
                notificationMessage.Action == NotificationMessage.ActionCreated)
            {
	            // Stored before the event so handlers see the new context in
	            // FASMatchMaking.latestGameContext. It is stored even when nobody subscribes.
	            FASMatchMaking.latestGameContext = (GameContext)notificationMessage.Object;
	            if (OnMatchMakingGameContextCreated != null)
	            {
		            OnMatchMakingGameContextCreated((GameContext)notificationMessage.Object);
	            }
            }
            else if (notificationMessage.Resource == NotificationMessage.ResourceCustomMessage)
            {
                if (OnCustomMessage != null)
                {
                    OnCustomMessage((CustomMessage)notificationMessage.Object);
                }
            }
        }

		/// <summary>
		/// Last match that raised OnMatchMakingMatchCompleted. It is used only to suppress repeat
		/// completions for the same match Id.
		/// </summary>
		private static Match completeMatch;
        /// <summary>
        /// handle Match completion by polling. internal use only.
        /// </summary>
        /// <param name="match">Match object.</param>
        public static void OnMatchMakingCompleteByPolling(Match match)
        {
            // Update Cache
            FASMatchMaking.currentMatch = match;

            if (OnMatchMakingMatchCompleted != null)
            {
	            // Completion is raised once per match Id in a row. The same Id twice in a row
	            // fires once. A, B, A fires three times, since only the last completed match is
	            // kept. It is recorded only when a subscriber exists, so a completion seen with no
	            // subscribers is not remembered.
	            if (completeMatch == null)
	            {
		            completeMatch = match;
		            OnMatchMakingMatchCompleted(match);
	            }
	            else if (completeMatch.Id != match.Id)
	            {
		            completeMatch = match;
		            OnMatchMakingMatchCompleted(match);
	            }
            }
        }

        /// <summary>
        /// A null status does nothing.
        /// </summary>
        public static void ValidateUserAgreement(UserAgreementStatus userAgreementState)
        {
            // When the Character License Agreement is updated in the cloud, the UserAgreementStatus will be updated to true (Update Status).
            // When the State of the UserAgreementStatus is null or Declined, FAS will also perform a validation
            // to check whether new agreement is needed.
            if (userAgreementState == null)
                return;

            // Continues only when the agreement was updated, or its state is null, or it is
            // Declined. For example, Updated=false with State=Accepted returns here. Updated=true
            // always proceeds, whatever the state.
            if (!userAgreementState.Updated && userAgreementState.State != null && userAgreementState.State != UserAgreementStatus.Status.Declined)
                return;

            // Without a subscriber the agreement is not fetched at all.
            if (OnUserAgreementRequired != null) 
            {
                FASUtility.GetUserAgreement((userAgreement, error) => {
                    if (error == null)
                    {
                        // Re-checked because the fetch is asynchronous. A null agreement raises
                        // nothing.
                        if(OnUserAgreementRequired != null && userAgreement != null)
                        {
                            OnUserAgreementRequired (userAgreement);
                        }
                    }
                    else 
                    {
                        // Logged regardless of the configured log level, unlike the other error
                        // logs in this class.
                        Debug.LogError(error.ToString());
                    }
                });
            }
        }
        
        /// <summary>
        /// The message is passed through unchanged, and nothing happens without a subscriber.
        /// </summary>
        public static void GenerateUserBannedEvent(string message)
        {
            if (OnUserBanned != null)
            {
                OnUserBanned(message);
            }
        }
    }
}
