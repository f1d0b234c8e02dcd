// Stand-in for iTween (the tweening plugin): a plain component that the static calls add to the
// target. It runs ShakePosition, ShakeScale and ValueTo over "time" seconds in the frame loop
// (Update, Time.deltaTime, so a disabled component or Time.timeScale 0 pauses it), and removes
// itself when done. Callbacks go by method name through SendMessage, as in the plugin.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	// easeOutExpo is the only curve the game names, and the plugin's default.
	public enum EaseType
	{
		easeOutExpo,
	}

	string method;
	Hashtable args;
	float time;
	float runningTime;
	bool running;
	// shakes: the transform's value before the shake and the largest offset per axis
	Vector3 start;
	Vector3 amount;
	// ValueTo
	float from;
	float to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length; i += 2)
		{
			hash.Add(args[i], args[i + 1]);
		}
		return hash;
	}

	public static void ShakePosition(GameObject target, Hashtable args)
	{
		Launch(target, "shakeposition", args);
	}

	public static void ShakeScale(GameObject target, Hashtable args)
	{
		Launch(target, "shakescale", args);
	}

	// Calls "onupdate" with the current float each frame, then "oncomplete" with "oncompleteparams".
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, "value", args);
	}

	static void Launch(GameObject target, string method, Hashtable args)
	{
		// A new tween of the same kind replaces a running one (a shake puts its transform back
		// first), so overlapping shakes never leave the transform off its place.
		foreach (iTween other in target.GetComponents<iTween>())
		{
			if (other.running && other.method == method)
			{
				other.Cancel();
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.method = method;
		tween.args = args;
		tween.time = args.Contains("time") ? Arg(args, "time") : 1f;
		tween.start = method == "shakescale" ? target.transform.localScale : target.transform.position;
		tween.amount = new Vector3(Arg(args, "x"), Arg(args, "y"), Arg(args, "z"));
		tween.from = Arg(args, "from");
		tween.to = Arg(args, "to");
		tween.running = true;
	}

	static float Arg(Hashtable args, string key)
	{
		return args.Contains(key) ? System.Convert.ToSingle(args[key]) : 0f;
	}

	void Update()
	{
		if (!running)
		{
			return;
		}
		runningTime += Time.deltaTime;
		float percentage = runningTime >= time ? 1f : runningTime / time;
		Apply(percentage);
		if (percentage >= 1f)
		{
			running = false;
			Destroy(this);
			Send("oncomplete", args["oncompleteparams"]);
		}
	}

	void Apply(float percentage)
	{
		if (method == "value")
		{
			float eased = percentage >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * percentage);
			Send("onupdate", from + (to - from) * eased);
			return;
		}
		// The shake dies down over the time and ends on the starting value.
		float left = 1f - percentage;
		Vector3 shaken = start + new Vector3(
			UnityEngine.Random.Range(-amount.x, amount.x) * left,
			UnityEngine.Random.Range(-amount.y, amount.y) * left,
			UnityEngine.Random.Range(-amount.z, amount.z) * left);
		if (method == "shakescale")
		{
			transform.localScale = shaken;
		}
		else
		{
			transform.position = shaken;
		}
	}

	void Cancel()
	{
		if (method != "value")
		{
			Apply(1f);
		}
		running = false;
		Destroy(this);
	}

	// The callback goes to the tween's own object unless "<callback>target" names another.
	void Send(string callback, object value)
	{
		if (!args.Contains(callback))
		{
			return;
		}
		GameObject target = args.Contains(callback + "target") ? (GameObject)args[callback + "target"] : gameObject;
		target.SendMessage((string)args[callback], value, SendMessageOptions.DontRequireReceiver);
	}
}
