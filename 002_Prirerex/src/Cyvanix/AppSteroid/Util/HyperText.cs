/*
 * Colors every occurrence of a chosen substring in a sibling Text and lays clickable buttons over
 * it, as a mesh effect on that Text. SetLink must run first, since the search reads the stored
 * Text. On each mesh rebuild, ModifyMesh passes the vertex stream to SetLinkButtons, which finds
 * each occurrence and asks GetHitRects to recolor those characters and return one rectangle per
 * line they cover. A flag then hands the rectangles to Update, which replaces the old buttons with
 * new ones from a Resources prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace Cyvanix.AppSteroid.Util{
	[RequireComponent(typeof(Text))]
	public class HyperText : BaseMeshEffect
	{
		Text text;
		public string linkedText;
		Color linkTextColor;
		Action<string> onClick;
		bool setButtons = false;
		/// <summary>
		/// Rectangles in the Text's local space, rebuilt on every mesh pass and read by Update.
		/// </summary>
		List<Rect> hitRects;
		Vector2 margin = new Vector2(10,10);

		public void SetLink(Text text, string linkedText, Color linkTextColor, Action<string> onClick)
		{
			this.text = text;
			this.linkedText = linkedText;
			this.linkTextColor = linkTextColor;
			this.onClick=onClick;
		}

		List<Button> buttons = new List<Button>();
		
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
			{
				return;
			}
			List<UIVertex> verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
			SetLinkButtons(verts, linkedText);

			// The helper is emptied and refilled so the recolored stream replaces the original
			// mesh.
			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}

		void Update(){
			if(setButtons){
				if(buttons.Count > 0)
				{
					foreach(Button b in buttons)
					{
						Destroy(b.gameObject);
					}
					buttons.Clear();
				}
				foreach(var rect in hitRects){
					Button button = (Instantiate(Resources.Load("AUILinkButton") as GameObject)).GetComponent<Button>();
					button.transform.SetParent(transform, false);
					// Each button is padded by margin on every side, so a 50-wide rect gives a
					// 70-wide button.
					button.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(rect.x - margin.x, rect.y + margin.y);
					button.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(rect.width + 2*margin.x, rect.height + 2*margin.y);
					// The lambda reads the linkedText field when clicked, not when the button was
					// made.
					button.onClick.AddListener(() => { onClick(linkedText); });
					buttons.Add(button);
				}
				setButtons = false;
			}
		}

		private void SetLinkButtons(List<UIVertex> verts, string linkedText)
		{
			int startIndexOffset = 0;
			hitRects = new List<Rect>();
			while (!string.IsNullOrEmpty(linkedText))
			{
				// Searching from the previous match's end keeps matches from overlapping: "ab" in
				// "abab" is found at 0, then at 2.
				var index = text.text.Substring(startIndexOffset).IndexOf(linkedText);
				if (index < 0)
				{
					break;
				}
				index += startIndexOffset;
				var endIndex = index + linkedText.Length;
				startIndexOffset = endIndex;

				var rects = GetHitRects(verts, index, endIndex);
				foreach (var rect in rects)
				{
					hitRects.Add(rect);
				}
			}
			setButtons = true;
		}
		
		private List<Rect> GetHitRects(List<UIVertex> uiVertices, int startIndex, int endIndex)
		{
			int i = 0;
			var bounds = new List<Rect>();
			var currentRect = new Rect();
			bool isStart = false;
			var beforeX = float.MinValue;
			var xMin = 0f;
			// Each group of six vertices is one character, so character i starts at vertex 6i.
			// Running to x == Count lets a match ending on the last character still close its
			// rect: with 18 vertices, x reaches 18 while i is 3.
			for (int x = 0; x <= uiVertices.Count; x += 6)
			{
				if (i == startIndex && x < uiVertices.Count)
				{
					xMin = beforeX = uiVertices[x].position.x;
					currentRect.x = xMin;
					currentRect.y = uiVertices[x].position.y;
					isStart = true;
				}

				if (isStart)
				{
					if (endIndex == i || x >= uiVertices.Count)
					{
						bounds.Add(currentRect);
						break;
					}
					// A quad left of the previous one means the text wrapped, so the current rect
					// is closed and a new one starts.
					if (uiVertices[x].position.x < beforeX)
					{
						bounds.Add(currentRect);
						currentRect = new Rect();
						xMin = uiVertices[x].position.x;
						currentRect.x = xMin;
						currentRect.y = uiVertices[x].position.y;
					}

					currentRect.width = uiVertices[x + 1].position.x - xMin;
					currentRect.y = Mathf.Max(currentRect.y, uiVertices[x].position.y);
					// Rect y is the top edge; height grows to the largest top-to-third-vertex drop
					// seen.
					currentRect.height = Mathf.Max(currentRect.height, currentRect.y - uiVertices[x + 2].position.y);
					beforeX = uiVertices[x].position.x;
					var i1 = x;
					var i2 = x + 1;
					var i3 = x + 2;
					var i4 = x + 3;
					var i5 = x + 4;
					var i6 = x + 5;
					var uiVertice1 = uiVertices[i1];
					var uiVertice2 = uiVertices[i2];
					var uiVertice3 = uiVertices[i3];
					var uiVertice4 = uiVertices[i4];
					var uiVertice5 = uiVertices[i5];
					var uiVertice6 = uiVertices[i6];
					uiVertice1.color = uiVertice2.color = uiVertice3.color = uiVertice4.color = uiVertice5.color = uiVertice6.color = linkTextColor;
					uiVertices[i1] = uiVertice1;
					uiVertices[i2] = uiVertice2;
					uiVertices[i3] = uiVertice3;
					uiVertices[i4] = uiVertice4;
					uiVertices[i5] = uiVertice5;
					uiVertices[i6] = uiVertice6;
				}
				i++;
			}

			return bounds;
		}
	}
}
