// Unity engine stand-in for UnityEngine.UI (Graphic, Text, Image, RawImage, Button, Slider, InputField, Mask,
// LayoutElement, BaseMeshEffect, VertexHelper, UIVertex) and UnityEngine.CanvasGroup.
// The components hold their values and raise their events; there is no layout, mesh or drawing.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable = true;
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultMaterial;

		protected Material m_Material;

		public Color color = Color.white;

		static Material defaultGraphicMaterial
		{
			get
			{
				if (s_DefaultMaterial == null)
				{
					s_DefaultMaterial = new Material(new Shader());
					s_DefaultMaterial.name = "Default UI Material";
				}
				return s_DefaultMaterial;
			}
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
			set { m_Material = value; }
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// A fade is drawn by the renderer; with nothing drawn there is nothing to fade.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1f;

		public Sprite sprite;

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_Value;
		SliderEvent m_OnValueChanged = new SliderEvent();

		public float minValue = 0f;
		public float maxValue = 1f;

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		// Clamped to the range; a change raises onValueChanged.
		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (m_Value == v)
					return;
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public string text = "";
	}

	public class Mask : UIBehaviour
	{
	}

	public class LayoutElement : UIBehaviour
	{
		public float preferredWidth = -1f;
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	// The mesh of a graphic, kept as a triangle stream (three vertices a triangle, in drawing order).
	public class VertexHelper
	{
		readonly List<UIVertex> vertices = new List<UIVertex>();

		public void Clear()
		{
			vertices.Clear();
		}

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			stream.AddRange(vertices);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			vertices.AddRange(verts);
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}
}
