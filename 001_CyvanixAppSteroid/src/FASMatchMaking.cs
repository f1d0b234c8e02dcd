/*
 * Exposes match-making as static calls that forward each request, with its callback, to the
 * match-making service on FAS.Instance.Client, so results and errors reach the caller only through
 * those callbacks. Overloads of CreateMatchMakingRequest and UpdateGameContext fill the arguments
 * they do not take with null, and those that use the seven-argument request form also pass a
 * recipient. The class holds static values shared across the app: the current match, the latest
 * game context, how incoming invitations are to be handled and the scene to return to after an
 * accepted invitation. Here these values are only stored and read back. The timeout pair calls
 * static methods on MatchMakingService rather than the client instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;

namespace Cyvanix.AppSteroid {

	public class FASMatchMaking {
	
		/// <summary>
		/// The minimum and maximum defaults are equal, so together they describe a match of exactly
		/// two players.
		/// </summary>
		public static readonly uint DefaultMinNumberOfPlayers = 2;
		public static readonly uint DefaultMaxNumberOfPlayers = 2;

		/// <summary>
		/// These are plain static fields: they start null and keep whatever any caller last
		/// assigned, for as long as the app runs.
		/// </summary>
		public static Match currentMatch;
		public static GameContext latestGameContext;
		/// <summary>
		/// Names a way to handle an incoming invitation; this class only stores the chosen value
		/// and does not act on it.
		/// </summary>
		public enum IncomingMatchMakingInvitationBehavior{ 
				Ask,
				AutoAccept,
				DoNothing
		}		
		/// <summary>
		/// Never initialized, so it holds the enum default Ask (value 0) until
		/// SetIncomingMatchMakingInvitationBehavior is called.
		/// </summary>
		private static IncomingMatchMakingInvitationBehavior incomingMatchMakingInvitationBehavior;
		/// <summary>
		/// Starts null, so the getter returns null until a scene name is set.
		/// </summary>
		private static string returnSceneNameAfterAcceptedMatchMaking;
		
		/// <summary>
		/// Who may receive a request; overloads that do not take a recipient pass Everyone.
		/// </summary>
		public enum Recipient{
				Everyone,
				FriendOnly
		}
		public static IncomingMatchMakingInvitationBehavior GetIncomingMatchMakingInvitationBehavior() {
			return incomingMatchMakingInvitationBehavior;
		}
	
		/// <summary>
		/// Assigns through the class name because the parameter shadows the static field; a bare
		/// name would assign the parameter to itself.
		/// </summary>
		public static void SetIncomingMatchMakingInvitationBehavior(IncomingMatchMakingInvitationBehavior incomingMatchMakingInvitationBehavior) {
			FASMatchMaking.incomingMatchMakingInvitationBehavior = incomingMatchMakingInvitationBehavior;
		}
		
		public static void SetReturnSceneNameAfterIncomingMatchMakingAccepted (string sceneName) {
			returnSceneNameAfterAcceptedMatchMaking = sceneName;
		}
		
		public static string GetReturnSceneNameAfterIncomingMatchMakingAccepted () {
			return returnSceneNameAfterAcceptedMatchMaking;
		}

		/// <summary>
		/// Shortest form: every request option is left to the service's own overload.
		/// </summary>
		public static void CreateMatchMakingRequest (Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(callback);
		}
		/// <summary>
		/// Only the minimum is given; maximum, invitees, message and segment go as null, and the
		/// recipient goes as Everyone.
		/// </summary>
		public static void CreateMatchMakingRequest (uint? minNumberOfPlaysers, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(minNumberOfPlaysers, null, null, null, null, FASMatchMaking.Recipient.Everyone, callback);
		}

		/// <summary>
		/// A bare null first argument is ambiguous between this overload, the string one and the
		/// uint? one, and does not compile; pass a typed value.
		/// </summary>
		public static void CreateMatchMakingRequest (string[] inviteUsers, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(inviteUsers, callback);
		}
		/// <summary>
		/// Segment is passed as null; use the three-argument form to set it.
		/// </summary>
		public static void CreateMatchMakingRequest (string invitationMessage, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(invitationMessage, null, callback);
		}
		public static void CreateMatchMakingRequest (string invitationMessage, string segment, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(invitationMessage, segment, callback);
		}
		/// <summary>
		/// Same as the message-only form but with invitees; segment is passed as null.
		/// </summary>
		public static void CreateMatchMakingRequest (string[] inviteUsers, string invitationMessage, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(inviteUsers, invitationMessage, null, callback);
		}
		public static void CreateMatchMakingRequest (string[] inviteUsers, string invitationMessage, string segment, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(inviteUsers, invitationMessage, segment, callback);
		}
		/// <summary>
		/// Maximum is passed as null and recipient as Everyone.
		/// </summary>
		public static void CreateMatchMakingRequest (uint? minNumberOfPlaysers, string[] inviteUsers, string invitationMessage, string segment, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(minNumberOfPlaysers, null, inviteUsers, invitationMessage, segment, FASMatchMaking.Recipient.Everyone, callback);
		}
		public static void CreateMatchMakingRequest (uint? minNumberOfPlaysers, uint? maxNumberOfPlaysers, string[] inviteUsers, string invitationMessage, string segment, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(minNumberOfPlaysers, maxNumberOfPlaysers, inviteUsers, invitationMessage, segment, FASMatchMaking.Recipient.Everyone, callback);
		}
		/// <summary>
		/// The only overload that lets the caller choose the recipient; the other overloads that
		/// reach this service form fix it to Everyone.
		/// </summary>
		public static void CreateMatchMakingRequest (uint? minNumberOfPlaysers, uint? maxNumberOfPlaysers, string[] inviteUsers, string invitationMessage, string segment, FASMatchMaking.Recipient recipent, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.CreateMatchMakingRequest(minNumberOfPlaysers, maxNumberOfPlaysers, inviteUsers, invitationMessage, segment, recipent, callback);
		}
		
		/// <summary>
		/// Request, invitation and match operations below take ids as strings and pass them on
		/// unchanged.
		/// </summary>
		public static void CancelMatchMakingRequest (string requestId, Action<Error> callback) {
			FAS.Instance.Client.MatchMakingService.CancelMatchMakingRequest(requestId, callback);
		}
		
		public static void GetMatchMakingRequest (Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.GetMatchMakingRequest(callback);
		}
		
		/// <summary>
		/// Accepting returns the request through the callback, while declining or cancelling an
		/// invitation reports only an error value.
		/// </summary>
		public static void AcceptMatchMakingInvitation (string requestId, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.AcceptMatchMakingInvitation(requestId, callback);
		}
		
		public static void DeclineMatchMakingInvitation (string requestId, Action<Error> callback) {
			FAS.Instance.Client.MatchMakingService.DeclineMatchMakingInvitation(requestId, callback);
		}
		
		public static void CancelMatchMakingInvitation (string requestId, Action<Error> callback) {
			FAS.Instance.Client.MatchMakingService.CancelMatchMakingInvitation(requestId, callback);
		}
		
		public static void GetMatch (string matchId, Action<Match, Error> callback) {
			FAS.Instance.Client.MatchMakingService.GetMatch(matchId, callback);
		}

		public static void GetMatchList (Action<IList<Match>, Error> callback) {
			FAS.Instance.Client.MatchMakingService.GetMatchList(callback);
		}

		/// <summary>
		/// Paged variant; the unpaged form leaves paging to the service.
		/// </summary>
		public static void GetMatchList (uint page, Action<IList<Match>, Error> callback) {
			FAS.Instance.Client.MatchMakingService.GetMatchList(page, callback);
		}

		public static void JoinMatch (string matchId, Action<MatchMakingRequest, Error> callback) {
			FAS.Instance.Client.MatchMakingService.JoinMatch(matchId, callback);
		}
		
		public static void GetGameContext (string matchId, Action<GameContext, Error> callback) {
			FAS.Instance.Client.MatchMakingService.GetGameContext(matchId, callback);
		}
		
		/// <summary>
		/// Sends the JSON with an update count; nextPlayerId is passed as null.
		/// </summary>
		public static void UpdateGameContext (string matchId, string json, uint updatedCount, Action<GameContext, Error> callback) {
			FAS.Instance.Client.MatchMakingService.UpdateGameContext(matchId, json, null, updatedCount, callback);
		}
		
		/// <summary>
		/// Sets the next player but passes no update count.
		/// </summary>
		public static void UpdateGameContext (string matchId, string json, string nextPlayerId, Action<GameContext, Error> callback) {
			FAS.Instance.Client.MatchMakingService.UpdateGameContext(matchId, json, nextPlayerId, null, callback);
		}
		
		/// <summary>
		/// Sends only the JSON; next player and count both go as null.
		/// </summary>
		public static void UpdateGameContext (string matchId, string json, Action<GameContext, Error> callback) {
			FAS.Instance.Client.MatchMakingService.UpdateGameContext(matchId, json, null, null, callback);
		}

		/// <summary>
		/// Full form; either optional argument may be given as null.
		/// </summary>
		public static void UpdateGameContext (string matchId, string json, string nextPlayerId, uint? updatedCount, Action<GameContext, Error> callback) {
			FAS.Instance.Client.MatchMakingService.UpdateGameContext(matchId, json, nextPlayerId, updatedCount, callback);
		}

		/// <summary>
		/// Dispose and force-complete both return the resulting Match through the callback.
		/// </summary>
		public static void DisposeMatch (string matchId, Action<Match, Error> callback) {
			FAS.Instance.Client.MatchMakingService.DisposeMatch(matchId, callback);
		}

		public static void ForceCompleteMatch (string matchId, Action<Match, Error> callback) {
			FAS.Instance.Client.MatchMakingService.ForceCompleteMatch(matchId, callback);
		}
		#region MatchMakingListener
		/// <summary>
		/// Goes to a static setter on MatchMakingService, so the value applies to the service type
		/// as a whole, not to FAS.Instance.Client.
		/// </summary>
		public static void SetMatchMakingTimeOutSeconds(float timeoutSeconds) {
			MatchMakingService.SetTimeoutSeconds(timeoutSeconds);
		}
		
		public static float GetMatchMakingTimeOutSeconds() {
			return MatchMakingService.GetTimeoutSeconds();
		}
		#endregion
	}
}
