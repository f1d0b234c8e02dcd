// Unity engine stand-in for Renderer, MeshRenderer and SpriteRenderer: they hold their material and sprite; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_SharedMaterial;
		[NonSerialized] Material m_Material;	// this renderer's own copy, made on first use

		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					if (m_SharedMaterial == null)
						m_SharedMaterial = new Material(new Shader()) { name = "Sprites-Default" };
					m_Material = new Material(m_SharedMaterial.shader);
					m_Material.CopyPropertiesFromMaterial(m_SharedMaterial);
					m_Material.name = m_SharedMaterial.name + " (Instance)";
				}
				return m_Material;
			}
			set { m_SharedMaterial = m_Material = value; }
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
