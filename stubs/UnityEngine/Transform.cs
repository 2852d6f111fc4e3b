// Stand-in for UnityEngine.Transform (Unity engine): parent/child tree with local and world position, rotation and scale.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform m_Parent;

		internal List<Transform> children = new List<Transform>();

		internal Vector3 m_LocalPosition;

		Quaternion m_LocalRotation = Quaternion.identity;

		Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

		internal Transform()
		{
		}

		public virtual Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		Vector3 LossyScale
		{
			get { return m_Parent == null ? m_LocalScale : Mul(m_Parent.LossyScale, m_LocalScale); }
		}

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent))
				return;
			for (Transform t = parent; t != null; t = t.m_Parent)
				if (ReferenceEquals(t, this))
					throw new InvalidOperationException("Cannot make a transform a child of itself.");
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = LossyScale;
			if (m_Parent != null)
				m_Parent.children.Remove(this);
			m_Parent = parent;
			if (parent != null)
				parent.children.Add(this);
			if (worldPositionStays)
			{
				rotation = worldRotation;
				position = worldPosition;
				m_LocalScale = parent == null ? worldScale : Div(worldScale, parent.LossyScale);
			}
			gameObject.RefreshActive();
		}

		public int GetSiblingIndex()
		{
			// Root transforms always report 0 here; Unity gives their index among the scene's
			// roots.
			return m_Parent == null ? 0 : m_Parent.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// Root transforms are not reordered here; Unity reorders them among the scene's roots.
			if (m_Parent == null)
				return;
			List<Transform> list = m_Parent.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 local = m_LocalRotation * Mul(m_LocalScale, point) + localPosition;
			return m_Parent == null ? local : m_Parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
			return Div(Quaternion.Inverse(m_LocalRotation) * (local - localPosition), m_LocalScale);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Vector3 n = axis.normalized;
			double half = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			m_LocalRotation = m_LocalRotation * new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		internal virtual void CopyLocal(Transform source)
		{
			m_LocalPosition = source.m_LocalPosition;
			m_LocalRotation = source.m_LocalRotation;
			m_LocalScale = source.m_LocalScale;
		}

		internal void AttachTo(Transform parent)
		{
			m_Parent = parent;
			parent.children.Add(this);
		}

		internal void TakeOver(Transform old)
		{
			m_Parent = old.m_Parent;
			if (m_Parent != null)
				m_Parent.children[m_Parent.children.IndexOf(old)] = this;
			children = old.children;
			foreach (Transform child in children)
				child.m_Parent = this;
			m_LocalRotation = old.m_LocalRotation;
			m_LocalScale = old.m_LocalScale;
			localPosition = old.m_LocalPosition;
			old.destroyed = true;
		}

		static Vector3 Mul(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		static Vector3 Div(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}
}
