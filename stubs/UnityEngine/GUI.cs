// Unity engine stand-in for the immediate-mode GUI (GUI, GUIStyle). Nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
	public class GUI
	{
		public static bool enabled = true;

		public static void Box(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}

	public class GUIStyle
	{
		public FontStyle fontStyle = FontStyle.Normal;
	}
}
