/*
 * Draws labels and buttons with IMGUI as a column stuck to the screen corner that pivot picks, in
 * the order they were added. Entries without an action are drawn as plain boxes, and the others
 * run their action when clicked. The list is created in Awake, so Add, Clear and Remove calls made
 * before Awake fail.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Prirerex
{
	/// <summary>
	/// 画面にボタンを表示するだけのコンポーネント
	/// </summary>
	public class DebugGUIButton : MonoBehaviour
	{
		[System.Serializable] public enum Pivot
		{
			LeftTop,
			RightTop,
			RightBottom,
			LeftBottom,
		}
		public Pivot							pivot;

		/// <summary>
		/// Entries with a null action render as labels rather than buttons.
		/// </summary>
		private List<ButtonEntry>				buttonList;
		public float							buttonWRatio = 0.25f;
		public float							buttonHRatio = 0.05f;
		public int								minButtonH = 40;
		public int								minButtonW = 120;
		public int								minMenuH = 20;
		public bool								buttonEnabled = true;
		
		private class ButtonEntry
		{
			public string						caption;
			public System.Action				action;
		}
		private void Awake()
		{
			buttonEnabled = true;
			buttonList = new List<ButtonEntry>();
		}

		public void Clear()
		{
			buttonEnabled = true;
			buttonList.Clear();
		}

		public int buttonCount
		{
			get
			{
				return buttonList.Count;
			}
		}

		public void AddLabel(string caption)
		{
			ButtonEntry	b = new ButtonEntry();
			b.caption = caption;
			buttonList.Add(b);
		}


		/// <summary>
		/// The returned index is a list position, so removing an earlier entry shifts it.
		/// </summary>
		public int AddButton(string caption, System.Action action)
		{
			ButtonEntry	b = new ButtonEntry();
			b.caption = caption;
			b.action = action;
			buttonList.Add(b);
			return buttonList.Count - 1;
		}

		public void SetButtonCaption(int index, string caption)
		{
			buttonList[index].caption = caption;
		}

		public void RemoveButton(int index)
		{
			buttonList.RemoveAt(index);
		}

		void OnGUI()
		{
			int x = ButtonLeftTopX();
			int y = ButtonLeftTopY();
			int w = ButtonWidth();
			int h = ButtonHeight();
			// Applies to every entry at once; false greys out all buttons.
			GUI.enabled = buttonEnabled;
			for(int i = 0; i < buttonList.Count; ++i)
			{
				// Rows that fit on screen before the list wraps into the next column. With height
				// 800 and h 40 that is 20, so entry 25 lands in column 1 (x + w) at row 5 (y +
				// 200).
				int	menu_max = System.Math.Max(Screen.height / h, 1);
				int menu_w = x + w * (i / menu_max);
				int menu_h = y + h * (i % menu_max);
				if(buttonList[i].action == null)
				{
					GUI.Box(new Rect(menu_w, menu_h, w, h), buttonList[i].caption);
				}
				else
				if(GUI.Button(new Rect(menu_w, menu_h, w, h), buttonList[i].caption))
				{
					buttonList[i].action();
				}
			}
		}

		private int ButtonWidth()
		{
			// The larger of the minimum and the screen ratio; at width 1280, 1280 × 0.25 = 320
			// beats 120.
			int w = System.Math.Max(minButtonW, (int)(Screen.width * buttonWRatio));
			return System.Math.Max(w, 1);	// divで0除算しないように最低1
		}

		private int ButtonHeight()
		{
			int h = System.Math.Max(minButtonH, (int)(Screen.height * buttonHRatio));
			return System.Math.Max(h, 1);	// divで0除算しないように最低1
		}

		private int ButtonLeftTopX()
		{
			if(pivot == Pivot.LeftTop ||
				pivot == Pivot.LeftBottom)
			{
				return 0;
			}
			return Screen.width - ButtonWidth();
		}

		private int ButtonLeftTopY()
		{
			if(pivot == Pivot.LeftTop ||
				pivot == Pivot.RightTop)
			{
				return 0;
			}
			// Bottom pivots raise the top by the height of the whole list so that the last entry
			// ends at the screen bottom.
			return Screen.height - ButtonHeight() * buttonList.Count;
		}
	}
}
