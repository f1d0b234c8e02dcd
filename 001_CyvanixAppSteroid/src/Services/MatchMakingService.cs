/*
 * Wraps a match-making web API: creating and cancelling match-making requests, answering
 * invitations, listing, joining, completing and disposing matches, and reading or writing a
 * match's game context. Every network method first checks the client's access token. If the token
 * is invalid it calls ReLogIn and, on success, runs itself again with the same arguments;
 * otherwise it reports NotLogIn through the callback. Requests carry the same four headers and go
 * either through Util.WebClientRunner, where a Status of 0 means success, or through
 * FAS.Instance.WWWRunner, where HTTP 200 (or 201 for writes) means success. A successful create
 * can start a timeout coroutine on the client's MonoBehaviour that later force-completes the match
 * or cancels the request, and a separate polling coroutine watches a match until it completes or a
 * fetch fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.AppSteroid.Services
{
	public class MatchMakingService
	{
		protected FASClient client;
		/// <summary>
		/// Holds the GameObject made in the constructor, which carries a
		/// MatchMakingInvitationObserver component.
		/// </summary>
		private GameObject matchMakingInvitationObserver;

		/// <summary>
		/// Each construction creates a new GameObject with the observer component attached, so
		/// constructing the service twice yields two observer objects.
		/// </summary>
		public MatchMakingService(FASClient client)
		{
			this.client = client;
			this.matchMakingInvitationObserver = new GameObject("MatchMakingInvitationObserver");
			this.matchMakingInvitationObserver.AddComponent<MatchMakingInvitationObserver>();
		}
		/// <summary>
		/// Static, so it is shared by every instance. Each successful CreateMatchMakingRequest
		/// overwrites it, so CancelMatchMakingRequest stops only the most recently started timeout
		/// coroutine, and the timeout coroutine only tests it for null.
		/// </summary>
		private static System.Collections.IEnumerator timeoutWork;

		/// <summary>
		/// Per-instance handle to the running polling coroutine, kept so MatchmakingPolling and
		/// CancelMatchmakigPolling can stop it.
		/// </summary>
		private System.Collections.IEnumerator matchmakingPollingWork;

		/// <summary>
		/// Page requested by the GetMatchList overload that takes no page.
		/// </summary>
		private static readonly uint DefaultPageNumber = 1;
		/// <summary>
		/// Inclusive bounds that player counts are clamped to before they are sent; a requested 1
		/// becomes 2 and a requested 20 becomes 16.
		/// </summary>
		private static readonly int MinNumberOfPlayers = 2;
		private static readonly int MaxNumberOfPlayers = 16;

		/// <summary>
		/// Static, so one value applies to requests from every instance. It is read when a create
		/// response succeeds, and float.MaxValue disables the timeout coroutine entirely.
		/// </summary>
		private static float MatchMakingTimeoutSeconds = 30;

		/// <summary>
		/// Affects only creates whose response arrives after this call; a timeout coroutine that is
		/// already waiting keeps the value it was started with, because the value is passed in as
		/// an argument.
		/// </summary>
		public static void SetTimeoutSeconds (float timeout)
		{
			MatchMakingTimeoutSeconds = timeout;
		}

		public static float GetTimeoutSeconds ()
		{
			return MatchMakingTimeoutSeconds;
		}

		public void CreateMatchMakingRequest (Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			// Passes null for both player counts, so neither count field is sent. With no
			// invitees, empty message and segment, and Everyone as recipient, the form ends up
			// holding only the placeholder field.
			CreateMatchMakingRequest (null, null, null, string.Empty, string.Empty, FASMatchMaking.Recipient.Everyone, callback);
		}

		public void CreateMatchMakingRequest (string[] inviteUsers, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			// Unlike the parameterless overload, this overload and those below send the
			// FASMatchMaking default counts, which still go through the clamp and swap in the full
			// overload.
			CreateMatchMakingRequest ((uint?)FASMatchMaking.DefaultMinNumberOfPlayers, (uint?)FASMatchMaking.DefaultMaxNumberOfPlayers, inviteUsers, string.Empty, string.Empty, FASMatchMaking.Recipient.Everyone, callback);
		}

		public void CreateMatchMakingRequest (string invitationMessage, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			CreateMatchMakingRequest ((uint?)FASMatchMaking.DefaultMinNumberOfPlayers, (uint?)FASMatchMaking.DefaultMaxNumberOfPlayers, null, invitationMessage, null, FASMatchMaking.Recipient.Everyone, callback);
		}

		public void CreateMatchMakingRequest (string invitationMessage, string segment, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			CreateMatchMakingRequest ((uint?)FASMatchMaking.DefaultMinNumberOfPlayers, (uint?)FASMatchMaking.DefaultMaxNumberOfPlayers, null, invitationMessage, segment, FASMatchMaking.Recipient.Everyone, callback);
		}

		public void CreateMatchMakingRequest (string[] inviteUsers, string invitationMessage, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			CreateMatchMakingRequest ((uint?)FASMatchMaking.DefaultMinNumberOfPlayers, (uint?)FASMatchMaking.DefaultMaxNumberOfPlayers, inviteUsers, invitationMessage, null, FASMatchMaking.Recipient.Everyone, callback);
		}

		public void CreateMatchMakingRequest (string[] inviteUsers, string invitationMessage, string segment, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			//default min max
			CreateMatchMakingRequest ((uint?)FASMatchMaking.DefaultMinNumberOfPlayers, (uint?)FASMatchMaking.DefaultMaxNumberOfPlayers, inviteUsers, invitationMessage, segment, FASMatchMaking.Recipient.Everyone, callback);
		}

		/// <summary>
		/// Length checks run before the token check, so oversized text fails at once with
		/// TextTooLong even when the user is not logged in. A null or empty message or segment
		/// skips both its length check and its form field.
		/// </summary>
		public void CreateMatchMakingRequest (uint? minNumberOfPlaysers, uint? maxNumberOfPlayers, string[] inviteUsers, string invitationMessage, string segment, FASMatchMaking.Recipient recipent, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			if (!string.IsNullOrEmpty (invitationMessage) && invitationMessage.Length > Models.MatchMakingRequest.InvitationMessageMaxLength)
			{
				callback (null, new Models.Error (Models.Error.ErrorCode.TextTooLong));
				return;
			}

			if (!string.IsNullOrEmpty (segment) && segment.Length > Models.MatchMakingRequest.SegmentMaxLength)
			{
				callback (null, new Models.Error (Models.Error.ErrorCode.TextTooLong));
				return;
			}

			// The retry runs the whole method again, length checks included, with the original
			// arguments; only a failed login reports NotLogIn, and the login error itself is not
			// passed on.
			if (!client.AccessToken.IsValid ())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError)
				{
					if (loginError == null)
					{
						this.CreateMatchMakingRequest (minNumberOfPlaysers, maxNumberOfPlayers, inviteUsers, invitationMessage, segment, recipent, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.MatchMakingRequest matchMakingRequest = null;
			Models.Error error = null;

			// The four headers set here are the same in every request method of this class; the
			// SDK version header always names the Android platform.
			Util.WebClientRequest request = new Util.WebClientRequest ();
			request.Headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add (FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			//
			bool hasQuery = false;
			// hasQuery records whether any real field was added, which decides below whether the
			// placeholder field is needed.
			WWWForm form = new WWWForm ();

			if (minNumberOfPlaysers.HasValue && maxNumberOfPlayers.HasValue)
			{
				// When both counts are given, each is clamped into 2..16 on its own before they
				// are compared.
				int newMinNumberOfPlaysers = Mathf.Clamp ((int)minNumberOfPlaysers, MinNumberOfPlayers, MaxNumberOfPlayers);
				int newMaxNumberOfPlayers  = Mathf.Clamp ((int)maxNumberOfPlayers, MinNumberOfPlayers, MaxNumberOfPlayers);

				// An inverted pair is swapped rather than rejected: min 20 and max 1 clamp to 16
				// and 2, and are then sent as min 2 and max 16.
				if (newMaxNumberOfPlayers < newMinNumberOfPlaysers)
				{
					int wkint = newMaxNumberOfPlayers;
					newMaxNumberOfPlayers = newMinNumberOfPlaysers;
					newMinNumberOfPlaysers = wkint;
				}

				form.AddField ("min_number_of_players", newMinNumberOfPlaysers.ToString ());
				form.AddField ("max_number_of_players", newMaxNumberOfPlayers.ToString ());
				hasQuery = true;
			} else if (minNumberOfPlaysers.HasValue)
			{
				// With only one count given it is clamped, but there is nothing to compare it
				// with.
				int newMinNumberOfPlaysers = Mathf.Clamp ((int)minNumberOfPlaysers, MinNumberOfPlayers, MaxNumberOfPlayers);

				form.AddField ("min_number_of_players", newMinNumberOfPlaysers.ToString ());
				hasQuery = true;
			} else if (maxNumberOfPlayers.HasValue)
			{
				int newMaxNumberOfPlayers  = Mathf.Clamp ((int)maxNumberOfPlayers, MinNumberOfPlayers, MaxNumberOfPlayers);

				form.AddField ("max_number_of_players", newMaxNumberOfPlayers.ToString ());
				hasQuery = true;
			}

			// A non-null but empty array adds no invite_users[] entries, yet it still sets
			// hasQuery, so the placeholder field is not added.
			if (inviteUsers != null)
			{
				foreach (string uid in inviteUsers)
				{
					// Every id goes under the same bracketed key, one form entry per user, so
					// duplicate ids in the array are sent as duplicates.
					form.AddField ("invite_users[]", uid);
				}

				hasQuery = true;
			}

			if (!string.IsNullOrEmpty(invitationMessage))
			{
				form.AddField ("invitation_message", invitationMessage);

				hasQuery = true;
			}

			if (!string.IsNullOrEmpty (segment))
			{
				form.AddField ("segment", segment);

				hasQuery = true;
			}

			// Only FriendOnly adds a field; Everyone sends nothing for the recipient choice.
			if (recipent == FASMatchMaking.Recipient.FriendOnly)
			{
				form.AddField ("cancel_on_decline", "false");

				hasQuery = true;
			}
			// An otherwise empty form gets a placeholder field so the POST always carries at least
			// one field; JoinMatch adds the same field unconditionally.
			if (!hasQuery)
			{
				form.AddField ("Unity", "dummy");
			}

			request.Data = form.data;
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/match_making/requests";

			// On success the callback gets whatever ParseJson returned along with its parse error,
			// and only after that is the timeout coroutine started on the client's MonoBehaviour
			// with the current timeout value.
			Util.WebClientRunner.Post (request, delegate (Util.WebClientResponse response)
			{
				if (response.Status == 0) //Succeed
				{
					matchMakingRequest = Models.MatchMakingRequest.ParseJson (response.Text, out error);

					callback (matchMakingRequest, error);

					if (MatchMakingTimeoutSeconds != float.MaxValue)
					{
						timeoutWork = MatchMakingTimeoutCoroutine (matchMakingRequest, MatchMakingTimeoutSeconds);
						client.GetMono().StartCoroutine (timeoutWork);
					}
				}
				else
				{
					// Failures build the Error from the whole response object, whereas the
					// WWWRunner methods build it from status and text.
					error = new Models.Error (response);

					callback (null, error);
				}
			});
		}

		/// <summary>
		/// Waits the configured time, then fetches the match named in the request returned by the
		/// create call. Only a match still Waiting or Inviting is force-completed, and if
		/// force-complete fails the code falls back to cancelling the match-making request; any
		/// other status leaves things alone. Results are only logged and never reach the original
		/// caller.
		/// </summary>
		private System.Collections.IEnumerator MatchMakingTimeoutCoroutine (Models.MatchMakingRequest matchMakingRequest, float timeoutSeconds)
		{
			yield return new WaitForSeconds (timeoutSeconds);

			// Tests the shared static handle, not this coroutine's own, so any non-null value lets
			// it go on.
			if (timeoutWork == null)
			{
				yield break;
			}

			GetMatch (matchMakingRequest.Match.Id, delegate(Models.Match match, Models.Error error) {
				if (error == null) { //Succeed get match

					// check match state is 'inviting' or 'waiting'
					if (match.Status == Models.Match.Statuses.Waiting || match.Status == Models.Match.Statuses.Inviting)
					{
						ForceCompleteMatch(match.Id, delegate(Models.Match _match, Models.Error _error) {
							// The handle is tested again because the force-complete response
							// arrives asynchronously, after further time has passed.
							if (timeoutWork == null)
							{
								return;
							}
							// A successful force-complete ends the sequence without a log entry.
							if (_error != null)
							{
								//try cancelmatchmaking
								CancelMatchMakingRequest(matchMakingRequest.Id, delegate(Models.Error e) {
									if (e != null)
									{
										Debug.LogError("MatchMakingTimeoutCoroutine OnMatchMakingCancelledByTimeout Error : " + e.ToString());
									}
									else
									{
										Debug.Log("Matchmaking CancelMatchMakingRequest done");
									}
								});
							}
						});
					}

				} else {
					Debug.LogError("MatchMakingTimeoutCoroutine GetMatch Error : " + error.ToString());
				}
			});
		}

		/// <summary>
		/// On success the callback runs first, and then the shared timeout coroutine is stopped so
		/// the request is not force-completed later; a failed cancel leaves the timeout running.
		/// </summary>
		public void CancelMatchMakingRequest (string requestId, Action<Models.Error> callback)
		{
			if (!client.AccessToken.IsValid ())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError)
				{
					if (loginError == null)
					{
						this.CancelMatchMakingRequest (requestId, callback);
					} else
					{
						callback (new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}
			Util.WebClientRequest request = new Util.WebClientRequest ();
			request.Headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add (FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// The delete is sent as a POST carrying a _method field rather than as an HTTP DELETE.
			request.Fields.Add ("_method", "delete");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/match_making/requests/" + requestId;

			Util.WebClientRunner.Post(request, delegate (Util.WebClientResponse response)
			{
				if (response.Status == 0) //Succeed
				{
					callback (null);

					// Stops whatever coroutine timeoutWork holds at that moment, which is the one
					// started by the latest successful create on any instance and not necessarily
					// the one for requestId.
					if (timeoutWork != null)
					{
						client.GetMono().StopCoroutine(timeoutWork);
					}
				}
				else
				{
					callback (new Models.Error(response));
				}
			});
		}

		/// <summary>
		/// Takes no id: the URL is fixed and only the session-token header differs between users.
		/// </summary>
		public void GetMatchMakingRequest (Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.GetMatchMakingRequest (callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/requests/matching", headers, Method.GET);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				// Only 200 counts as success for this read; any other code, 201 included, becomes
				// an Error built from status and text.
				if (response.Status == 200)
				{
					Models.MatchMakingRequest matchMakingRequest = Models.MatchMakingRequest.ParseJson (response.Text, out error);
					callback (matchMakingRequest, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);
					callback (null, error);
				}
			});
		}

		// Get match
		public void GetMatch (string matchId, Action<Models.Match, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.GetMatch (matchId, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			// The timeout coroutine uses this fetch to check a match's status before it
			// force-completes the match.
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/matches/" + matchId, headers, Method.GET);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200)
				{
					Models.Match match = Models.Match.ParseJson (response.Text, out error);

					callback (match, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);

					callback (null, error);
				}
			});
		}

		/// <summary>
		/// Accepting is a PUT sent as a POST with a _method=put field through WWWRunner. Both 200
		/// and 201 count as success, and the reply is parsed as a match-making request.
		/// </summary>
		public void AcceptMatchMakingInvitation (string requestId, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.AcceptMatchMakingInvitation (requestId, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/invitations/" + requestId + "/accept", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200 || response.Status == 201)
				{
					Models.MatchMakingRequest matchMakingRequest = Models.MatchMakingRequest.ParseJson (response.Text, out error);
					callback (matchMakingRequest, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);
					callback (null, error);
				}
			});
		}

		/// <summary>
		/// Uses WebClientRunner, so success is Status 0, and only null or an Error is returned; the
		/// response body is not parsed.
		/// </summary>
		public void DeclineMatchMakingInvitation (string requestId, Action<Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.DeclineMatchMakingInvitation (requestId, callback);
					} else
					{
						callback (new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Util.WebClientRequest request = new Util.WebClientRequest ();
			request.Headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add (FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			request.Fields.Add ("_method", "put");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/match_making/invitations/" + requestId + "/decline";

			Util.WebClientRunner.Post(request, delegate (Util.WebClientResponse response)
			{
				if (response.Status == 0) //Succeed
				{
					callback (null);
				}
				else
				{
					callback (new Models.Error(response));
				}
			});
		}

		/// <summary>
		/// Deletes the invitation through a _method=delete field. On failure the raw response text
		/// is logged before the Error is built and passed on.
		/// </summary>
		public void CancelMatchMakingInvitation (string requestId, Action<Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.CancelMatchMakingInvitation (requestId, callback);
					} else
					{
						callback (new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.Error error = null;

			Util.WebClientRequest request = new Util.WebClientRequest ();
			request.Headers.Add (FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			request.Headers.Add (FAS.HeaderSessionToken, client.AccessToken.Token);
			request.Headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			request.Headers.Add (FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			request.Fields.Add ("_method", "delete");
			request.Url = FAS.SchemeHttps + "://" + FAS.Host + "/match_making/invitations/" + requestId;

			Util.WebClientRunner.Post(request, delegate (Util.WebClientResponse response)
			{
				if (response.Status == 0) //Succeed
				{
					callback (null);
				}
				else
				{
					Debug.LogError(response.Text);

					error = new Models.Error(response);

					callback (error);
				}
			});
		}

		public void GetMatchList (Action<IList<Models.Match>, Models.Error> callback)
		{
			GetMatchList (DefaultPageNumber, callback);
		}

		/// <summary>
		/// The page argument is passed to the retry and added to the request URL.
		/// </summary>
		public void GetMatchList (uint page, Action<IList<Models.Match>, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.GetMatchList (page, callback);
					} else
					{
						// A failed relogin hands the callback an empty list, while an HTTP failure
						// below hands it null, so callers must handle both shapes.
						callback (new List<Models.Match> (), new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			IList<Models.Match> matches;
			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/matches?page=" + page.ToString (), headers, Method.GET);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200)
				{
					// The list and any parse error both come back through out parameters and go to
					// the callback as they are.
					Models.Match.ParseJsonMatchList (response.Text, out matches, out error);
					callback (matches, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);
					callback (null, error);
				}
			});
		}
		// join
		public void JoinMatch (string matchId, Action<Models.MatchMakingRequest, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.JoinMatch (matchId, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.MatchMakingRequest matchMakingRequest = null;
			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			WWWForm form = new WWWForm ();
			// The form carries only a placeholder field so the join POST has a body.
			form.AddField ("Unity", "dummy");
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/matches/" + matchId + "/join", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200 || response.Status == 201)
				{
					matchMakingRequest = Models.MatchMakingRequest.ParseJson (response.Text, out error);

					callback (matchMakingRequest, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);

					callback (null, error);
				}
			});
		}

		public void GetGameContext (string matchId, Action<Models.GameContext, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.GetGameContext (matchId, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.GameContext gameContext = null;
			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			// Reads the context from the same URL that UpdateGameContext posts to.
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/matches/" + matchId + "/context", headers, Method.GET);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200)
				{
					gameContext = Models.GameContext.ParseJson (response.Text, out error);

					callback (gameContext, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);

					callback (null, error);
				}
			});
		}
		// updade game context
		public void UpdateGameContext (string matchId, string json, uint updatedCount, Action<Models.GameContext, Models.Error> callback)
		{
			// The uint converts to uint?, so this overload sends updatedCount but no
			// next_player_id.
			UpdateGameContext (matchId, json, null, updatedCount, callback);
		}

		public void UpdateGameContext (string matchId, string json, string nextPlayerId, Action<Models.GameContext, Models.Error> callback)
		{
			// Sends next_player_id when non-empty, and no updatedCount.
			UpdateGameContext (matchId, json, nextPlayerId, null, callback);
		}

		public void UpdateGameContext (string matchId, string json, Action<Models.GameContext, Models.Error> callback)
		{
			UpdateGameContext (matchId, json, null, null, callback);
		}

		/// <summary>
		/// The json string goes into the value field as it is, without any check here.
		/// next_player_id is added only when it is non-empty, and updatedCount only when it is
		/// non-null, so a count of 0 is still sent as "0".
		/// </summary>
		public void UpdateGameContext (string matchId, string json, string nextPlayerId, uint? updatedCount, Action<Models.GameContext, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.UpdateGameContext (matchId, json, nextPlayerId, updatedCount, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.GameContext gameContext = null;
			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			WWWForm form = new WWWForm ();
			form.AddField ("value", json);
			if (!string.IsNullOrEmpty (nextPlayerId))
			{
				form.AddField ("next_player_id", nextPlayerId);
			}
			if (updatedCount != null)
			{
				form.AddField ("updatedCount", updatedCount.ToString ());
			}
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/matches/" + matchId + "/context", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200 || response.Status == 201)
				{
					gameContext = Models.GameContext.ParseJson (response.Text, out error);

					callback (gameContext, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);

					callback (null, error);
				}
			});
		}

		public void DisposeMatch (string matchId, Action<Models.Match, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.DisposeMatch (matchId, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/matches/" + matchId + "/dispose", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200 || response.Status == 201)
				{
					Models.Match match = Models.Match.ParseJson (response.Text, out error);
					// Clears the shared FASMatchMaking.currentMatch before the callback runs, even
					// when parsing the reply returned an error.
					FASMatchMaking.currentMatch = null;

					callback (match, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);

					callback (null, error);
				}
			});
		}

		public void ForceCompleteMatch (string matchId, Action<Models.Match, Models.Error> callback)
		{
			if(!client.AccessToken.IsValid())
			{
				client.UserServece.ReLogIn (delegate(Models.Error loginError) {
					if (loginError == null)
					{
						this.ForceCompleteMatch (matchId, callback);
					} else
					{
						callback (null, new Models.Error (Models.Error.ErrorCode.NotLogIn));
					}
				});
				return;
			}

			Models.Error error = null;

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			WWWForm form = new WWWForm ();
			form.AddField ("_method", "put");
			// Besides direct callers, the timeout coroutine calls this for matches still Waiting
			// or Inviting after the timeout.
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/match_making/matches/" + matchId + "/complete", headers, Method.POST, form.data);
			FAS.Instance.WWWRunner.DoRequest (request, delegate (WWWRequest response)
			{
				if (response.Status == 200 || response.Status == 201)
				{
					Models.Match match = Models.Match.ParseJson (response.Text, out error);

					callback (match, error);
				}
				else
				{
					error = new Models.Error (response.Status, response.Text);

					callback (null, error);
				}
			});
		}

		/// <summary>
		/// Any previous polling coroutine of this instance is stopped first, so at most one runs
		/// per instance, and the new one runs on the client's MonoBehaviour.
		/// </summary>
		public void MatchmakingPolling (string matchId, float pollingInterval)
		{
			if (matchmakingPollingWork != null)
			{
				//stop current matchmakingpolling
				client.GetMono().StopCoroutine(matchmakingPollingWork);
			}

			this.matchmakingPollingWork = MatchMakingPollingCoroutine (matchId, pollingInterval);
			client.GetMono().StartCoroutine(this.matchmakingPollingWork);
		}

		/// <summary>
		/// Does nothing if polling was never started; the field keeps its value after stopping.
		/// </summary>
		public void CancelMatchmakigPolling ()
		{
			if (matchmakingPollingWork != null)
			{
				//stop current matchmakingpolling
				client.GetMono().StopCoroutine(matchmakingPollingWork);
			}
		}

		/// <summary>
		/// Fetches the match once per interval until it is Complete, which raises
		/// OnMatchMakingCompleteByPolling, or until a fetch fails. polling is a local captured by
		/// the callback, and the callback may fire during the wait, so the loop sees the change
		/// only when it wakes. If a response arrives after the wait that follows it, one more fetch
		/// is sent. A null match with no error keeps the loop polling.
		/// </summary>
		private System.Collections.IEnumerator MatchMakingPollingCoroutine (string matchId, float pollingInterval)
		{
			bool polling = true;

			while (polling)
			{
				if (polling == false)
				{
					yield break;
				}

				// Goes through FASMatchMaking.GetMatch rather than this instance's GetMatch.
				FASMatchMaking.GetMatch (matchId, delegate (Models.Match match, Models.Error error)
				{
					if (error == null && match != null)
					{
						if (match.Status == Models.Match.Statuses.Complete)
						{
							FASEvent.OnMatchMakingCompleteByPolling (match);

							polling = false;
						}
					} else if (error != null)
					{
						polling = false;
					}
				});

				// The wait comes after each fetch, so the first fetch is sent right away when
				// polling starts.
				yield return new WaitForSeconds(pollingInterval);
			}
		}
	}
}
