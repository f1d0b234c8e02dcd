/*
 * Clipboard.SetText copies text through an Android Java class and does nothing on any other
 * platform.
 */
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
    public class Clipboard
    {
        public Clipboard() { }

        public static void SetText(string text)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject clipBoard = new AndroidJavaObject("com.cyvanix.sdk.unity.ClipBoard");
                clipBoard.Call("setText", text);
                clipBoard.Dispose();
            }
        }
    }
}
