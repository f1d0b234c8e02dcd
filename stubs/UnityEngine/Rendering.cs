// Unity engine stand-in for Renderer, MeshRenderer and SpriteRenderer: they hold their material and sprite; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		[NonSerialized] bool m_Instanced;

		// The first read puts a copy of the shared material in this renderer's slot, so changes to it
		// touch this renderer alone (a clone starts from that copy and makes its own).
		public Material material
		{
			get
			{
				if (!m_Instanced)
				{
					Material shared = m_Material ?? new Material(new Shader()) { name = "Sprites-Default" };
					m_Material = new Material(shared.shader);
					m_Material.CopyPropertiesFromMaterial(shared);
					m_Material.name = shared.name + " (Instance)";
					m_Instanced = true;
				}
				return m_Material;
			}
			set { m_Material = value; m_Instanced = true; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}
}
