// Stand-in for UnityEngine.UI.Dropdown (Unity UI): a list of options and the chosen index; no popup is shown.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField]
			string m_Text;

			[SerializeField]
			Sprite m_Image;

			public OptionData(string text, Sprite image)
			{
				m_Text = text;
				m_Image = image;
			}

			public string text
			{
				get { return m_Text; }
				set { m_Text = value; }
			}

			public Sprite image
			{
				get { return m_Image; }
				set { m_Image = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		List<OptionData> m_Options = new List<OptionData>();

		[SerializeField]
		int m_Value;

		[SerializeField]
		DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				// No caption is refreshed here, unlike Unity, which updates the caption text and
				// image when the value is set.
				if (value == m_Value || m_Options.Count == 0)
					return;
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				m_OnValueChanged.Invoke(m_Value);
			}
		}
	}
}
