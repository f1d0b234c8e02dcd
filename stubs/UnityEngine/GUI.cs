// Unity engine stand-in for the immediate-mode GUI (GUI, GUIStyle). Nothing is drawn: the texts of the latest
// frame's boxes and labels are kept for the host to show; a button is pressed by a mouse press inside its
// rectangle (GUI rectangles count y from the top of the screen).
namespace UnityEngine
{
	public class GUI
	{
		public static bool enabled = true;

		static readonly System.Collections.Generic.List<string> drawn = new System.Collections.Generic.List<string>();
		static int drawnFrame = -1;

		/// <summary>The texts of the boxes and labels drawn in the latest frame.</summary>
		public static string[] Drawn() { return drawnFrame == Time.frameCount ? drawn.ToArray() : new string[0]; }

		static void Draw(string text)
		{
			if (drawnFrame != Time.frameCount) { drawn.Clear(); drawnFrame = Time.frameCount; }
			drawn.Add(text);
		}

		public static void Box(Rect position, string text)
		{
			Draw(text);
		}

		public static void Label(Rect position, string text)
		{
			Draw(text);
		}

		public static bool Button(Rect position, string text)
		{
			Vector3 m = Input.mousePosition;
			return enabled && Input.GetMouseButtonDown(0) && position.Contains(new Vector3(m.x, Screen.height - m.y, 0f));
		}
	}

	public class GUIStyle
	{
		public FontStyle fontStyle = FontStyle.Normal;
	}
}
