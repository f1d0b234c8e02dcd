// The typed commands a person plays with: wait SECONDS, click NAME, slide NAME VALUE, tap X Y, show, quit. The
// game runs only while a command runs: wait runs frames for that long, click, slide and tap run one frame after
// their input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	public sealed class Commands
	{
		public const string Usage = "commands: wait SECONDS | click NAME | slide NAME VALUE | tap X Y | show | quit";
		const float FrameSeconds = 1f / Engine.FrameRate;
		readonly bool realTime;

		/// <summary>realTime: frames follow the wall clock; otherwise each frame is 1/60 s, run at once.</summary>
		public Commands(bool realTime) { this.realTime = realTime; }

		/// <summary>Runs one command line; false when the player is to stop.</summary>
		public bool Run(string line, TextWriter output)
		{
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return true;
			float a, b;
			if (words[0] == "quit") return false;
			if (words[0] == "wait" && words.Length == 2 && Number(words[1], out a)) Wait(a);
			else if (words[0] == "click" && words.Length >= 2) Click(line.Trim().Substring(5).Trim(), output);
			else if (words[0] == "slide" && words.Length == 3 && Number(words[2], out a)) Slide(words[1], a, output);
			else if (words[0] == "tap" && words.Length == 3 && Number(words[1], out a) && Number(words[2], out b)) Tap(a, b);
			else if (words[0] == "show" && words.Length == 1) output.Write(Show());
			else output.WriteLine(Usage);
			return !Engine.QuitRequested;
		}

		static bool Number(string s, out float value)
		{
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		void Frame()
		{
			if (realTime) Engine.Step(); else Engine.Step(FrameSeconds);
		}

		void Wait(float seconds)
		{
			if (realTime) { Engine.Run(seconds); return; }
			for (int i = (int)Math.Round(seconds / FrameSeconds); i > 0 && !Engine.QuitRequested; i--) Frame();
		}

		/// <summary>Presses the Button on the active object of that name, as a touch on it would.</summary>
		void Click(string name, TextWriter output)
		{
			GameObject go = GameObject.Find(name);
			Button button = go == null ? null : go.GetComponent<Button>();
			if (button == null) { output.WriteLine("no active button named " + name); return; }
			if (!button.interactable) { output.WriteLine(name + " is not interactable"); return; }
			if (UnityEngine.Object.FindObjectOfType<EventSystem>() == null) { output.WriteLine("input is off (no active EventSystem)"); return; }
			button.onClick.Invoke();
			Frame();
		}

		/// <summary>Moves the Slider on the active object of that name to the value, as a drag would, then runs one frame.</summary>
		void Slide(string name, float value, TextWriter output)
		{
			GameObject go = GameObject.Find(name);
			Slider slider = go == null ? null : go.GetComponent<Slider>();
			if (slider == null) { output.WriteLine("no active slider named " + name); return; }
			if (UnityEngine.Object.FindObjectOfType<EventSystem>() == null) { output.WriteLine("input is off (no active EventSystem)"); return; }
			slider.value = value;
			Frame();
		}

		/// <summary>A mouse press at a screen point (pixels, origin bottom left) for one frame.</summary>
		void Tap(float x, float y)
		{
			Input.SetMousePress(new Vector3(x, y, 0f));
			Frame();
		}

		/// <summary>
		/// The active objects of the loaded scenes as a tree, with what they show: texts, sprites (a row
		/// of one-letter sprites, such as digits, reads as one value), gauges not full, buttons; then the texts
		/// the immediate-mode GUI drew in the latest frame, and the board.
		/// </summary>
		public string Show()
		{
			List<string> lines = new List<string>();
			for (int i = 0; i < SceneManager.sceneCount; i++)
				foreach (GameObject root in SceneManager.GetSceneAt(i).GetRootGameObjects())
					if (root.activeSelf) Describe(root, 0, lines);
			StringBuilder sb = new StringBuilder();
			foreach (string l in lines) sb.AppendLine(l);
			foreach (string drawn in GUI.Drawn()) sb.AppendLine("GUI: \"" + drawn.Replace("\n", " / ") + "\"");
			Board(sb);
			return sb.ToString();
		}

		static void Describe(GameObject go, int depth, List<string> lines)
		{
			if (go.GetComponent<Block>() != null) return;
			string info = Info(go);
			string glyphs = "";
			List<string> below = new List<string>();
			foreach (Transform child in go.transform)
			{
				if (!child.gameObject.activeSelf) continue;
				if (IsGlyph(child.gameObject)) glyphs += child.GetComponent<Image>().sprite.name;
				else Describe(child.gameObject, depth + 1, below);
			}
			if (glyphs != "") info += " = " + glyphs;
			if (info == "" && below.Count == 0) return;
			lines.Add(new string(' ', depth * 2) + go.name + info);
			lines.AddRange(below);
		}

		static bool IsGlyph(GameObject go)
		{
			Image image = go.GetComponent<Image>();
			return go.transform.childCount == 0 && image != null && image.sprite != null && image.sprite.name.Length == 1;
		}

		static string Info(GameObject go)
		{
			string info = "";
			Text text = go.GetComponent<Text>();
			if (text != null && text.text != "") info += ": \"" + text.text.Replace("\n", " / ") + "\"";
			Image image = go.GetComponent<Image>();
			if (image != null && image.sprite != null && !IsGlyph(go)) info += " <" + image.sprite.name + ">";
			if (image != null && image.fillAmount < 1f) info += string.Format(CultureInfo.InvariantCulture, " fill {0:0.00}", image.fillAmount);
			Slider slider = go.GetComponent<Slider>();
			if (slider != null) info += string.Format(CultureInfo.InvariantCulture, " slider {0:0.00}", slider.value);
			Button button = go.GetComponent<Button>();
			if (button != null) info += button.interactable ? " [button]" : " [button, off]";
			return info;
		}

		/// <summary>The round's score, time and step, and the board's blocks by colour at the screen points to tap.</summary>
		static void Board(StringBuilder sb)
		{
			BlockControl blocks = UnityEngine.Object.FindObjectOfType<BlockControl>();
			MainControl control = UnityEngine.Object.FindObjectOfType<MainControl>();
			TimerControl timer = UnityEngine.Object.FindObjectOfType<TimerControl>();
			Camera camera = Camera.main;
			if (blocks == null || blocks.blocks == null || control == null || timer == null || camera == null) return;
			sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "board: score {0}, time {1:0.0}, step {2}; tap X Y at a block:",
				control.score_control.GetTotalScore(), timer.GetCurrentTime(), control.step));
			sb.Append("   Y \\ X");
			for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) sb.Append(string.Format(" {0,10:0}", camera.WorldToScreenPoint(blocks.CreatePosition(x, 0)).x));
			sb.AppendLine();
			for (int y = GameSetting.BLOCK_NUM_Y - 1; y >= 0; y--)
			{
				sb.Append(string.Format("{0,8:0}", camera.WorldToScreenPoint(blocks.CreatePosition(0, y)).y));
				for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++)
				{
					Block block = blocks.blocks[x, y];
					sb.Append(string.Format(" {0,10}", block == null ? "." : block.GetColorType().ToString()));
				}
				sb.AppendLine();
			}
		}
	}
}
