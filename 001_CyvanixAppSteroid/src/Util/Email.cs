using UnityEngine;
namespace Cyvanix.AppSteroid.Util
{
    /// <summary>
    /// Holds only a static Send entry point. Instances carry no state.
    /// </summary>
    public class Email
    {
        public Email()
        {
        }
        public static void Send(string title, string message, string to, string callbackObjectName)
        {
            // The system's mail program composes it; nothing answers to callbackObjectName.
            Application.OpenURL("mailto:" + System.Uri.EscapeDataString(to) + "?subject=" + System.Uri.EscapeDataString(title) + "&body=" + System.Uri.EscapeDataString(message));
        }
    }
}
