// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot, size and position within the parent's rect; a root rect is screen-sized.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);

		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

		Vector2 m_AnchoredPosition;

		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { m_AnchorMin = value; }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { m_AnchorMax = value; }
		}

		public Vector2 anchoredPosition
		{
			get { return m_AnchoredPosition; }
			set { m_AnchoredPosition = value; }
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}

		public Rect rect
		{
			get
			{
				// A root rect here always takes the screen size and ignores sizeDelta; in Unity
				// only a root Canvas driven by the screen gets that size, and any other root keeps
				// its sizeDelta.
				Vector2 size = m_SizeDelta;
				if (m_Parent is RectTransform parentRect)
				{
					Rect p = parentRect.rect;
					size = new Vector2(p.width * (m_AnchorMax.x - m_AnchorMin.x) + size.x, p.height * (m_AnchorMax.y - m_AnchorMin.y) + size.y);
				}
				else if (m_Parent == null)
					size = new Vector2(Screen.width, Screen.height);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				m_AnchoredPosition += new Vector2(offset.x * (1f - m_Pivot.x), offset.y * (1f - m_Pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get { return new Vector2(m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x), m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				m_AnchoredPosition += new Vector2(offset.x * m_Pivot.x, offset.y * m_Pivot.y);
			}
		}

		Vector2 AnchorReference
		{
			get
			{
				if (!(m_Parent is RectTransform parentRect))
					return Vector2.zero;
				Rect p = parentRect.rect;
				return new Vector2(p.x + p.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x), p.y + p.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				Vector2 reference = AnchorReference;
				return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalPosition.z);
			}
			set
			{
				Vector2 reference = AnchorReference;
				m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
				m_LocalPosition.z = value.z;
			}
		}

		internal override void CopyLocal(Transform source)
		{
			base.CopyLocal(source);
			if (source is RectTransform r)
			{
				m_AnchorMin = r.m_AnchorMin;
				m_AnchorMax = r.m_AnchorMax;
				m_AnchoredPosition = r.m_AnchoredPosition;
				m_SizeDelta = r.m_SizeDelta;
				m_Pivot = r.m_Pivot;
			}
		}
	}
}
