// Stand-in for UnityEngine.UI.Selectable (Unity UI): interactable state, target image, selection on press.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		[SerializeField]
		bool m_Interactable = true;

		[SerializeField]
		ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };

		Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public Image image
		{
			get { return m_TargetGraphic as Image; }
			set { m_TargetGraphic = value; }
		}

		protected override void Awake()
		{
			if (m_TargetGraphic == null)
				m_TargetGraphic = GetComponent<Graphic>();
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		/// <summary>
		/// Only the interactable flag gates selection here, unlike Unity, which also checks the
		/// button, parent canvas groups and navigation mode, and changes the target's colour.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (m_Interactable)
				Select();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}
	}
}
