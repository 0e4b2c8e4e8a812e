// Stand-in for Unity's UI, EventSystems and TextMesh Pro packages: the widgets as data, the events
// the host's taps raise.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		/// <summary>
		/// Listeners can only be added in this stub; Unity's UnityEvent also has RemoveListener and
		/// RemoveAllListeners.
		/// </summary>
		public void AddListener(UnityAction call) => listeners.Add(call);

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}

	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => listeners.Add(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
				call(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public interface IEventSystemHandler { }

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public int pointerId { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject lastPress { get; set; }
		public Vector2 position { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

		private void Awake()
		{
			current = this;
		}
	}

	/// <summary>Simplified: one event for press and one for release, as the scene wires them.</summary>
	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public UnityEngine.Events.UnityEvent pointerDown { get; private set; } = new UnityEngine.Events.UnityEvent();
		public UnityEngine.Events.UnityEvent pointerUp { get; private set; } = new UnityEngine.Events.UnityEvent();

		public void OnPointerDown(PointerEventData eventData) => pointerDown.Invoke();
		public void OnPointerUp(PointerEventData eventData) => pointerUp.Invoke();
	}

	public abstract class BaseInputModule : UIBehaviour { }

	public abstract class PointerInputModule : BaseInputModule
	{
		private readonly Dictionary<int, PointerEventData> pointerData = new Dictionary<int, PointerEventData>();

		protected PointerEventData GetLastPointerEventData(int id) => pointerData.TryGetValue(id, out PointerEventData data) ? data : null;

		/// <summary>The pointer data of a touch, made on its first use (the host's taps).</summary>
		public PointerEventData PointerData(int id)
		{
			if (!pointerData.TryGetValue(id, out PointerEventData data))
				pointerData[id] = data = new PointerEventData { pointerId = id };
			return data;
		}
	}

	public class StandaloneInputModule : PointerInputModule { }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white };
	}

	public class Button : Selectable
	{
		public UnityEvent onClick { get; private set; } = new UnityEvent();
	}

	public class Slider : Selectable
	{
		private float valueField;

		public UnityEvent<float> onValueChanged { get; private set; } = new UnityEvent<float>();
		/// <summary>
		/// In this stub, changing minValue, maxValue or wholeNumbers leaves value as it is; Unity's
		/// slider clamps and rounds its value again when any of them changes.
		/// </summary>
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public bool wholeNumbers { get; set; }

		// Setting a new value calls onValueChanged, as Unity's slider does.
		public float value
		{
			get => valueField;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers)
					v = Mathf.Round(v);
				if (v == valueField)
					return;
				valueField = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		private int valueField;

		public UnityEvent<int> onValueChanged { get; private set; } = new UnityEvent<int>();
		/// <summary>
		/// The options are plain strings here, where Unity's dropdown keeps a list of OptionData
		/// items.
		/// </summary>
		public List<string> options { get; set; } = new List<string>();

		public int value
		{
			get => valueField;
			set
			{
				// Always one of the options, as in Unity.
				value = Mathf.Clamp(value, 0, options.Count - 1);
				if (value == valueField)
					return;
				valueField = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public Vector2 velocity { get; set; }
	}
}

namespace TMPro
{
	using UnityEngine;
	using UnityEngine.UI;

	public enum TextAlignmentOptions { TopLeft = 257, Top = 258, Left = 513, Center = 514, Right = 516, Midline = 4610 }

	public abstract class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
		public float fontSize { get; set; } = 36f;
		public Vector4 margin { get; set; }
		public bool richText { get; set; } = true;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
	}

	public class TextMeshProUGUI : TMP_Text { }

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMeshPro : TMP_Text { }
}
