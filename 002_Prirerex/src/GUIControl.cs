using UnityEngine;

/// <summary>
/// The in-game GUI on "mainObject", found the same way as CharactorControl.get. The debug restart
/// button resets it with the other controls.
/// </summary>
public class GUIControl : MonoBehaviour
{
	protected static GUIControl instance = null;

	public void Reset()
	{
		// The GUI keeps no state of its own: the score, timer and gauges are redrawn by their
		// controls when MainControl restarts the round.
	}

	public static GUIControl get()
	{
		if(instance == null) {
			GameObject obj = GameObject.Find("mainObject");

			if(obj != null)
				instance = obj.GetComponent<GUIControl>();
			else
				Debug.LogError("Can't find game object \"mainObject\".");
		}
		return instance;
	}
}
