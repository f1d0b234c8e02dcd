using System;
using UnityEngine;
using UnityEngine.UI;

namespace Cyvanix.AppSteroid
{
	/// <summary>
	/// Plain dialogs: a GameObject holding the message Text and the buttons, which call back and
	/// close the dialog. The labels set by SetLabel are used by the dialogs shown after it.
	/// </summary>
	public class DialogManager
	{
		public static readonly DialogManager Instance = new DialogManager();

		private static GameObject progressSpinnerDialog;

		private string positiveLabel = "OK";
		private string negativeLabel = "Cancel";

		/// <summary>
		/// The close label is not shown: these plain dialogs have no close button.
		/// </summary>
		public void SetLabel(string positive, string negative, string close)
		{
			positiveLabel = positive;
			negativeLabel = negative;
		}

		public void ShowSubmitDialog(string message, Action<bool> callback)
		{
			ShowSubmitDialog(string.Empty, message, callback);
		}

		public void ShowSubmitDialog(string message, string positive, string negative, string close, Action<bool> callback)
		{
			SetLabel(positive, negative, close);
			ShowSubmitDialog(message, callback);
		}

		/// <summary>
		/// One button, which answers true.
		/// </summary>
		public void ShowSubmitDialog(string title, string message, Action<bool> callback)
		{
			GameObject dialog = CreateDialog(title, message);
			AddAnswer(dialog, "DialogPositiveButton", positiveLabel, true, callback);
		}

		/// <summary>
		/// Two buttons, answering true and false.
		/// </summary>
		public void ShowSelectDialog(string message, Action<bool> callback)
		{
			GameObject dialog = CreateDialog(string.Empty, message);
			AddAnswer(dialog, "DialogPositiveButton", positiveLabel, true, callback);
			AddAnswer(dialog, "DialogNegativeButton", negativeLabel, false, callback);
		}

		public static void ShowProgressSpinnerDialog(string title, string message, bool modal)
		{
			HideProgressSpinnerDialog();
			progressSpinnerDialog = Instance.CreateDialog(title, message);
			progressSpinnerDialog.name = "ProgressSpinnerDialog";
		}

		public static void HideProgressSpinnerDialog()
		{
			if (progressSpinnerDialog != null) {
				UnityEngine.Object.Destroy(progressSpinnerDialog);
				progressSpinnerDialog = null;
			}
		}

		private GameObject CreateDialog(string title, string message)
		{
			GameObject dialog = new GameObject("Dialog");
			FASGui.AddText(dialog, "DialogTitle", title);
			FASGui.AddText(dialog, "DialogMessage", message);
			return dialog;
		}

		private void AddAnswer(GameObject dialog, string name, string label, bool answer, Action<bool> callback)
		{
			FASGui.AddButton(dialog, name, label, () => {
				UnityEngine.Object.Destroy(dialog);
				callback(answer);
			});
		}
	}
}
