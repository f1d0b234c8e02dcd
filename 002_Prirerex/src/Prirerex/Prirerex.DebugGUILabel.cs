/*
 * Draws a box holding multi-line text, also in the editor because of ExecuteInEditMode. The x and
 * y of drawRect are offsets from the corner that pivot selects.
 */
using UnityEngine;

namespace Prirerex
{
	[ExecuteInEditMode]
	public class DebugGUILabel : MonoBehaviour
	{
		[System.Serializable] public enum Pivot
		{
			LeftTop,
			RightTop,
			RightBottom,
			LeftBottom,
		}
		public Pivot							pivot;

		public Rect								drawRect = new Rect(0,0,100,30);
		[Multiline]
		public string							text = "LabelGUI";

		private void OnGUI()
		{
			var draw_rect = CalcDrawRect();
			GUI.Box(draw_rect, string.Empty);
			GUI.Label(draw_rect, text);
		}

		private Rect CalcDrawRect()
		{
			var ret = drawRect;
			if(pivot == Pivot.LeftTop ||
				pivot == Pivot.LeftBottom)
			{
				ret.x = drawRect.x;
			}
			else
			{
				// Width 1920, x 10 and width 100 give 1810, so x becomes the gap from the right
				// edge.
				ret.x = Screen.width - drawRect.x - drawRect.width;
			}
			if(pivot == Pivot.LeftTop ||
				pivot == Pivot.RightTop)
			{
				ret.y = drawRect.y;
			}
			else
			{
				ret.y = Screen.height - drawRect.y - drawRect.height;
			}
			return ret;
		}
	}
}
