/*
 * Keeps one persistent, hidden object that listens for incoming match-making invitations and turns
 * each into an accept, decline or error dialog. Framework events arrive at the one-argument
 * handlers, which pass the invitation to the two-argument handler with a flag saying whether the
 * user tapped the notification. That handler first makes sure a user is logged in, logging in and
 * calling itself again once the login succeeds. It then reads the configured behavior, fetches the
 * invited match and acts only while that match is still waiting or inviting. Accepting goes
 * through AcceceptAndShowGui, which opens the invited-match GUI only after the server confirms.
 */
using UnityEngine;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

public class MatchMakingInvitationObserver : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake. Any later copy destroys its own game object in Awake, so only
    /// one set of event subscriptions survives scene loads.
    /// </summary>
    private static MatchMakingInvitationObserver instance;
	/// <summary>
	/// The last invitation received from either event. The untapped handler compares Ids against it
	/// to skip repeats.
	/// </summary>
	private MatchMakingInvitation latestMatchMakingInvitaiton;

    private void Awake()
    {
        if (instance != null) {
            Destroy(this.gameObject);
        } else {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        // Hides the object from the hierarchy and keeps it out of saved scenes.
        this.gameObject.hideFlags = HideFlags.HideAndDontSave;
    }

    private void OnEnable()
    {
        // These subscriptions are paired with the removals in OnDisable, so a disabled or
        // destroyed observer stops receiving the static events.
        FASEvent.OnMatchMakingInvitationCreated += OnMatchMakingInvitationCreated;
        FASEvent.OnTapMatchMakingInvitationCreated += OnTapMatchMakingInvitationCreated;
    }

    private void OnDisable()
    {
        FASEvent.OnMatchMakingInvitationCreated -= OnMatchMakingInvitationCreated;
        FASEvent.OnTapMatchMakingInvitationCreated -= OnTapMatchMakingInvitationCreated;
    }

    private void AcceceptAndShowGui(MatchMakingInvitation invitation, Match match)
    {
        // The GUI opens only in the success branch. On failure the user sees the canceled message,
        // and the accept is not retried.
        FASMatchMaking.AcceptMatchMakingInvitation(invitation.Id, (request, error) =>
        {
            if (error == null) {
                FASGui.ShowInvitedMatchMakingGui(invitation, match, FASMatchMaking.GetReturnSceneNameAfterIncomingMatchMakingAccepted());
            } else {
                Debug.LogError("Error : AcceptMatchMakingInvitation");
                DialogManager.Instance.ShowSubmitDialog(FASText.Get("MatchMakingCanceled"), FASText.Get("Close"), FASText.Get("Close"), FASText.Get("Close"), (del) => {});
            }
        });
    }

    private void OnMatchMakingInvitationCreated(MatchMakingInvitation invitation)
    {
		// The invitation is handled only when none was seen yet or its Id differs, so a second
		// notification with the same Id does not open a second dialog.
		if (latestMatchMakingInvitaiton == null) {
			OnMatchMakingInvitationCreated(invitation, false);
		} else if (invitation.Id != latestMatchMakingInvitaiton.Id) {
			OnMatchMakingInvitationCreated(invitation, false);
		}
		// Recorded even when skipped, so the next comparison is always against the most recent
		// event.
		latestMatchMakingInvitaiton = invitation;
    }

    private void OnTapMatchMakingInvitationCreated(MatchMakingInvitation invitation)
    {
        // No duplicate check here, so tapping a notification for an invitation that was already
        // handled shows it again.
        OnMatchMakingInvitationCreated(invitation, true);
		latestMatchMakingInvitaiton = invitation;
    }

    private void OnMatchMakingInvitationCreated(MatchMakingInvitation invitation, bool tapped)
    {
        // A null invitation is ignored silently unless it came from a tap, in which case the user
        // gets the canceled dialog.
        if (invitation == null) {
            if (tapped) {
                Debug.LogError("Error : Match making invitation does not exist.");
                DialogManager.Instance.ShowSubmitDialog(FASText.Get("MatchMakingCanceled"), FASText.Get("Close"), FASText.Get("Close"), FASText.Get("Close"), (del) => {});
            }
            return;
        }
        
        // With no current user, the user stored last in the signed-up list is logged in and the
        // whole handler reruns. With no stored users, or a failed login, the invitation is
        // dropped.
        if (FAS.CurrentUser == null) {
            var saveUsers = FASUser.LoadSignedUpUsers();
            if (saveUsers.Count > 0) {
                var latestUser = saveUsers[saveUsers.Count - 1];
                FASUser.LogIn(latestUser.Id, latestUser.Token, (error) => {
                    if (error == null) {
                        OnMatchMakingInvitationCreated(invitation, tapped);
                    }
                    return; 
                });
            }
            // Returning here stops the flow until the asynchronous login finishes; the login
            // callback resumes it.
            return;
        }

        var behavior = FASMatchMaking.GetIncomingMatchMakingInvitationBehavior();
        // DoNothing ends handling before any network call is made.
        if (behavior != FASMatchMaking.IncomingMatchMakingInvitationBehavior.DoNothing) {
            if (FASUser.IsLoggedIn()) {
                FASMatchMaking.GetMatch(invitation.Match.Id, (match, error) => {
                    if (error == null) {
                        // Matches in any other status, such as Complete or Disposed, are ignored
                        // without a message.
                        if (match.Status == Match.Statuses.Waiting || match.Status == Match.Statuses.Inviting) {
                            if (behavior == FASMatchMaking.IncomingMatchMakingInvitationBehavior.Ask) {
                                DialogManager.Instance.SetLabel(FASText.Get("Accept"), FASText.Get("Decline"), FASText.Get("Close"));
                                // Fills the localized template's %gametitle and %username
                                // placeholders with the configured title and the inviting user's
                                // name.
                                string message = FASText.Get("MatchInvitation").Replace("%gametitle", FASConfig.Instance.Title).Replace("%username", invitation.InvitingUser.Name).Replace("%gametitle", FASConfig.Instance.Title);
                                // del is true for Accept and false for Decline. A failed decline
                                // is only logged.
                                DialogManager.Instance.ShowSelectDialog(message, (del) => {
                                    if (del) {
                                        AcceceptAndShowGui(invitation, match);
                                    } else {
                                        FASMatchMaking.DeclineMatchMakingInvitation(invitation.Id, (e) => {
                                            if (e != null) {
                                                Debug.LogError(e.ToString());
                                            }
                                        });
                                    }
                                });
                            } else if (behavior ==FASMatchMaking.IncomingMatchMakingInvitationBehavior.AutoAccept) {
                                AcceceptAndShowGui(invitation, match);
                            }
                        }
                    } else {
                        // Failing to fetch the match is reported to the user only when the
                        // invitation was tapped.
                        if (tapped) {
                            Debug.LogError("Error : Match making invitation does not exist.");
                            DialogManager.Instance.ShowSubmitDialog(FASText.Get("MatchMakingCanceled"), FASText.Get("Close"), FASText.Get("Close"), FASText.Get("Close"), (del) => {});
                        }
                    }
                });
            } else {
                // A current user exists but is not logged in. It logs in again with its stored id
                // and token, then reruns the handler with the same tapped flag.
                FASUser.LogIn(FAS.CurrentUser.Id, FAS.CurrentUser.Token, (error) => {
                    if (error == null) {
                        OnMatchMakingInvitationCreated(invitation, tapped);
                    }      
                    return;
                });
            }
        }
    }
}
