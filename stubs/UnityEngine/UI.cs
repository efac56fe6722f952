// Stand-in for Unity's UGUI (UnityEngine.UI), EventSystems, Events and Video: components that hold their state; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public class PointerEventData {
		public Vector2 position { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent {
		readonly List<UnityAction> m_Calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_Calls.Add(call); }
		public void Invoke() { foreach (UnityAction a in m_Calls.ToArray()) a(); }
	}
}

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get => m_Color; set => m_Color = value; }
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic {
		[SerializeField] string m_Text = "";
		[SerializeField] FontStyle m_FontStyle;
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
	}

	public class Image : MaskableGraphic {
		[SerializeField] Sprite m_Sprite = Sprite.blank;
		[SerializeField] float m_FillAmount = 1;
		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic {
		[SerializeField] Texture m_Texture;
		public Texture texture { get => m_Texture; set => m_Texture = value; }
	}

	public struct ColorBlock {
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
		public float colorMultiplier, fadeDuration;
		public static ColorBlock defaultColorBlock => new ColorBlock {
			normalColor = new Color(1, 1, 1, 1), highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1),
			pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1), disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
			colorMultiplier = 1, fadeDuration = 0.1f
		};
	}

	public class Selectable : UIBehaviour {
		[SerializeField] Image m_TargetGraphic;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] bool m_Interactable = true;
		public Image image { get => m_TargetGraphic; set => m_TargetGraphic = value; }
		public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
	}

	public class Button : Selectable { }

	public class InputField : Selectable {
		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected Text m_Placeholder;
		[SerializeField] protected string m_Text = "";
		protected TouchScreenKeyboard m_Keyboard;
		bool m_Focused;
		public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
		/// <summary>
		/// A graphic that is not a Text is stored as null here, while Unity's InputField keeps any
		/// Graphic.
		/// </summary>
		public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value as Text; }
		public bool isFocused => m_Focused;
		public string text {
			get => m_Text;
			// Setting text fires no onValueChanged here, unlike Unity's InputField.
			set {
				m_Text = value ?? "";
				if (m_TextComponent != null) m_TextComponent.text = m_Text;
				if (m_Keyboard != null) m_Keyboard.text = m_Text;
			}
		}
		/// <summary>
		/// Focus is given at once here, with no active or interactable check; Unity's InputField
		/// skips inactive or non-interactable fields and gives focus on the next update.
		/// </summary>
		public void ActivateInputField() {
			m_Focused = true;
			m_Keyboard = new TouchScreenKeyboard { text = m_Text };
		}
		public void DeactivateInputField() {
			m_Focused = false;
			if (m_Keyboard != null) m_Keyboard.done = true;
		}
	}

	public class ScrollRect : UIBehaviour {
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
	}

	public class Slider : Selectable {
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] float m_Value;
		public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
		public float value {
			get => m_Value;
			// No onValueChanged fires and wholeNumbers is not applied here, unlike Unity's Slider.
			set => m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
		}
	}

	public class Dropdown : Selectable {
		public class OptionData {
			public string text;
			public OptionData(string text) { this.text = text; }
		}
		[SerializeField] RectTransform m_Template;
		[SerializeField] int m_Value;
		readonly List<OptionData> m_Options = new List<OptionData>();
		public RectTransform template { get => m_Template; set => m_Template = value; }
		public List<OptionData> options => m_Options;
		public int value {
			get => m_Value;
			set => m_Value = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
		}
		public void AddOptions(List<string> options) { foreach (string s in options) m_Options.Add(new OptionData(s)); }
		public void ClearOptions() {
			m_Options.Clear();
			m_Value = 0;
		}
	}
}

namespace UnityEngine.Video {
	public class VideoPlayer : Behaviour {
		bool m_Playing;
		public bool isPlaying => m_Playing;
		/// <summary>
		/// Always true here; in Unity it stays false until preparation finishes.
		/// </summary>
		public bool isPrepared => true;
		public Texture texture { get; } = new Texture2D(1080, 1920);
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}
}
