using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// The SDK's own screens, built as plain GameObjects holding Text and Button components; a
	/// button is found by its GameObject name.
	/// </summary>
	public class FASGui
	{
		public static readonly string CyvanixGUISceneName = "CyvanixGUI";

		/// <summary>
		/// The scene a GUI goes back to when it ends.
		/// </summary>
		public static string ReturnSceneName { get; set; }

		/// <summary>
		/// Shows the leaderboard's ranking, one Text per entry. Closing destroys the view and calls
		/// onClose; a view that is not modal then goes back to returnScene when one is given.
		/// </summary>
		public static void ShowLeaderboard(string leaderboardId, string returnScene, bool modal, Action onClose)
		{
			ReturnSceneName = returnScene;
			GameObject view = new GameObject("FASLeaderboardGUI");
			Text status = AddText(view, "LeaderboardStatus", "Loading...");
			AddButton(view, "LeaderboardCloseButton", FASText.Get("Close"), () => {
				UnityEngine.Object.Destroy(view);
				if (onClose != null) {
					onClose();
				}
				if (!modal && !string.IsNullOrEmpty(ReturnSceneName)) {
					SceneManager.LoadScene(ReturnSceneName);
				}
			});
			FASLeaderboard.GetRanking(leaderboardId, (IList<Score> ranking, ListMeta meta, Error error) => {
				if (view == null) {
					return;
				}
				if (error != null) {
					status.text = error.Detail;
					return;
				}
				status.text = string.Empty;
				for (int i = 0; i < ranking.Count; i++) {
					AddText(view, "LeaderboardEntry" + (i + 1), (i + 1) + ". " + ranking[i].User.Name + " : " + ranking[i].Value);
				}
			});
		}

		/// <summary>
		/// Shows an incoming match invitation that MatchMakingInvitationObserver has already accepted:
		/// accept goes on to returnScene when one is given, decline leaves the match.
		/// </summary>
		public static void ShowInvitedMatchMakingGui(MatchMakingInvitation invitation, Match match, string returnScene)
		{
			ReturnSceneName = returnScene;
			GameObject view = new GameObject("FASMatchMakingInvitationGUI");
			AddText(view, "InvitationMessage", invitation.InvitingUser.Name + " : " + invitation.InvitationMessage);
			AddButton(view, "InvitationAcceptButton", FASText.Get("Accept"), () => {
				UnityEngine.Object.Destroy(view);
				if (!string.IsNullOrEmpty(ReturnSceneName)) {
					SceneManager.LoadScene(ReturnSceneName);
				}
			});
			AddButton(view, "InvitationDeclineButton", FASText.Get("Decline"), () => {
				UnityEngine.Object.Destroy(view);
				FASMatchMaking.DeclineMatchMakingInvitation(invitation.Id, (Error error) => {
					if (error != null) {
						Debug.LogError(error.ToString());
					}
				});
			});
		}

		internal static Text AddText(GameObject parent, string name, string text)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			Text label = go.AddComponent<Text>();
			label.text = text;
			return label;
		}

		internal static void AddButton(GameObject parent, string name, string label, UnityAction onClick)
		{
			AddText(parent, name, label).gameObject.AddComponent<Button>().onClick.AddListener(onClick);
		}
	}
}
