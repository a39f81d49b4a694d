// Stand-in for Unity's uGUI (UnityEngine.UI graphics, controls and layout; Canvas, CanvasGroup) (engine stand-in; Unity cannot run here).
// Plain components that hold their values. A click is a call of OnPointerClick (or of onClick.Invoke), which runs the handlers the prefab wires.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		[SerializeField]
		private Camera _worldCamera;

		public Camera worldCamera
		{
			get { return _worldCamera; }
			set { _worldCamera = value; }
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField]
		private float _alpha = 1f;

		public float alpha
		{
			get { return _alpha; }
			set { _alpha = Mathf.Clamp01(value); }
		}
	}
}

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Prelayout,
		Layout,
		PostLayout,
		PreRender,
		LatePreRender,
		MaxUpdateValue
	}

	public abstract class Graphic : MonoBehaviour
	{
		[SerializeField]
		private Color _color = Color.white;
		[SerializeField]
		private Material _material;

		public virtual Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		/// <summary>The graphic's material; as in Unity never null (a blank one of its own when content gives none).</summary>
		public virtual Material material
		{
			get { return _material ?? (_material = (Material)Cloner.CreateOfType(typeof(Material))); }
			set { _material = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite _sprite;

		public Sprite sprite
		{
			get { return _sprite; }
			set { _sprite = value; }
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField]
		private string _text = string.Empty;

		public virtual string text
		{
			get { return _text; }
			set { _text = value ?? string.Empty; }
		}
	}

	public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
	{
		[SerializeField]
		private bool _interactable = true;

		public bool interactable
		{
			get { return _interactable; }
			set { _interactable = value; }
		}

		public bool IsInteractable()
		{
			return _interactable && isActiveAndEnabled;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField]
		private ButtonClickedEvent _onClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return _onClick; }
			set { _onClick = value; }
		}

		/// <summary>A click: runs onClick when the button is active and interactable, as Unity's does.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsInteractable())
			{
				_onClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		private bool _isOn;
		[SerializeField]
		private ToggleGroup _group;
		[SerializeField]
		private ToggleEvent _onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return _group; }
			set { _group = value; }
		}

		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if (_isOn == value)
				{
					return;
				}
				_isOn = value;
				if (value && _group != null)
				{
					_group.NotifyToggleOn(this);
				}
				_onValueChanged.Invoke(value);
			}
		}

		/// <summary>A click flips the toggle when it is active and interactable (a group keeps one on unless it allows all off).</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsInteractable() && !(_isOn && _group != null && !_group.allowSwitchOff))
			{
				isOn = !isOn;
			}
		}
	}

	public class ToggleGroup : MonoBehaviour
	{
		[SerializeField]
		private bool _allowSwitchOff;

		internal bool allowSwitchOff
		{
			get { return _allowSwitchOff; }
		}

		/// <summary>Turns off the other toggles of the group (those under the toggle's hierarchy root that name this group).</summary>
		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in toggle.transform.root.GetComponentsInChildren<Toggle>(true))
			{
				if (other != toggle && other.group == this)
				{
					other.isOn = false;
				}
			}
		}
	}

	public class Slider : Selectable
	{
		[SerializeField]
		private float _value;

		public float value
		{
			get { return _value; }
			set { _value = value; }
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField]
		private string _text = string.Empty;
		[SerializeField]
		private OnChangeEvent _onValueChanged = new OnChangeEvent();

		/// <summary>The text; a change (a player's typing) runs the value-change handlers the prefab wires.</summary>
		public string text
		{
			get { return _text; }
			set
			{
				value = value ?? string.Empty;
				if (_text == value)
				{
					return;
				}
				_text = value;
				_onValueChanged.Invoke(value);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField]
			private string _text;

			public OptionData(string text)
			{
				_text = text;
			}

			public string text
			{
				get { return _text; }
				set { _text = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		private List<OptionData> _options = new List<OptionData>();
		[SerializeField]
		private int _value;
		[SerializeField]
		private DropdownEvent _onValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return _options; }
			set { _options = value; }
		}

		/// <summary>The chosen option's index; a change (the player's pick) raises the wired value-changed event.</summary>
		public int value
		{
			get { return _value; }
			set
			{
				if (_value == value)
				{
					return;
				}
				_value = value;
				_onValueChanged.Invoke(value);
			}
		}

		public void ClearOptions()
		{
			_options.Clear();
			_value = 0;
		}

		public void RefreshShownValue()
		{
		}
	}

	public abstract class LayoutGroup : MonoBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class CanvasScaler : MonoBehaviour
	{
		[SerializeField]
		private Vector2 _referenceResolution = new Vector2(800f, 600f);
		[SerializeField]
		private float _matchWidthOrHeight;

		public Vector2 referenceResolution
		{
			get { return _referenceResolution; }
			set { _referenceResolution = value; }
		}

		public float matchWidthOrHeight
		{
			get { return _matchWidthOrHeight; }
			set { _matchWidthOrHeight = value; }
		}
	}
}
