// Unity engine stand-in: Transform and RectTransform — the hierarchy (parent, children, sibling
// order, Find by path) and positions. World position is the parents' positions plus the scaled local
// position; rotation is kept but does not turn positions (nothing here draws).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentValue;
		readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;

		internal List<Transform> Children() { return children.ToList(); }
		internal void CopyLocalTo(Transform t) { t.localPosition = localPosition; t.localScale = localScale; t.localRotation = localRotation; CopyRectTo(t); }
		internal virtual void CopyRectTo(Transform t) {}
		internal void MoveTo(Transform t)
		{
			CopyLocalTo(t);
			t.parentValue = parentValue;
			if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = t;
			t.children.AddRange(children);
			foreach (Transform c in children) c.parentValue = t;
			children.Clear();
		}

		public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentValue != null) parentValue.children.Remove(this);
			parentValue = p;
			if (p != null) { p.children.Add(this); gameObject.SetSceneRecursive(p.gameObject.SceneName); }
			// Only the world position is kept here, so the world scale changes if the new parent
			// scales differently. Unity also adjusts the local rotation and local scale so that
			// both stay the same in the world.
			if (worldPositionStays) position = world;
			if (wasActive != gameObject.activeInHierarchy) Engine.HierarchyActiveChanged(gameObject, !wasActive);
		}
		public Transform root { get { Transform t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place in this stub. Unity reorders root objects among the
			// roots of their scene.
			if (parentValue == null) return;
			parentValue.children.Remove(this);
			parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public IEnumerator GetEnumerator() { return Children().GetEnumerator(); }

		/// <summary>Finds a child by name, or by a path such as "A/B".</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		public Vector3 lossyScale { get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); } }
		public Vector3 position
		{
			get { return parentValue == null ? localPosition : parentValue.position + Vector3.Scale(parentValue.lossyScale, localPosition); }
			set
			{
				if (parentValue == null) { localPosition = value; return; }
				Vector3 s = parentValue.lossyScale, d = value - parentValue.position;
				localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
			}
		}
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
		internal override void CopyRectTo(Transform t)
		{
			RectTransform r = t as RectTransform;
			if (r == null) return;
			r.pivot = pivot; r.sizeDelta = sizeDelta;
		}
	}
}
