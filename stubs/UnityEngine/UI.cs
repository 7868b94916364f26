// Plain stand-in of the engine's UI (UnityEngine.UI, EventSystems, TextMeshPro): components keep
// their values and fire their events when a value changes, as the engine's do. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// A canvas with an Image of its own covers the screen: while it is shown, what lies on
    /// canvases of a lower sortingOrder takes no pointer input.
    /// </summary>
    public class Canvas : Behaviour
    {
        public int sortingOrder;
        internal override string Describe() => "Canvas enabled=" + enabled;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position => Input.mousePosition;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, BeginDrag = 13, Drag = 5, EndDrag = 14 }

    /// <summary>Hooks per pointer event; the typed input raises them on the object it names.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        internal void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers.ToList()) if (e.eventID == id) e.callback.Invoke(data);
        }

        /// <summary>
        /// The engine's EventTrigger implements the handler interface of every trigger type; this
        /// one implements only enter and exit, so the other types fire only when the typed input
        /// calls these methods directly.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);

        internal override void Cloned(Dictionary<Object, Object> map)
        {
            base.Cloned(map);
            triggers = triggers.Select(e => new Entry { eventID = e.eventID, callback = (TriggerEvent)e.callback.Copy(map) }).ToList();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
        internal override string Describe() => GetType().Name + " enabled=" + enabled + " color=" + color;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        internal override string Describe() => base.Describe() + " sprite=" + (sprite == null ? "None" : sprite.name + " " + sprite.texture.width + "x" + sprite.texture.height);
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        internal override string Describe() => base.Describe() + " texture=" + (texture == null ? "None" : texture.width + "x" + texture.height + (texture is Texture2D t ? " #" + t.Digest() : ""));
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        internal override string Describe() => base.Describe() + " text=\"" + text + "\"";
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = Color.black;
        internal override string Describe() => "Outline enabled=" + enabled + " effectColor=" + effectColor;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>A child the engine's template holds (a caption, a placeholder), made on first use.</summary>
        protected T Child<T>(ref T field, string name) where T : Component
        {
            // In the engine the caption, image and placeholder are references set on the component
            // and stay null when left empty; here the first read creates a child object with that
            // name and component.
            if (field == null)
            {
                var go = new GameObject(name);
                go.transform.SetParent(transform, false);
                field = go.AddComponent<T>();
            }
            return field;
        }
        internal override string Describe() => GetType().Name + " interactable=" + interactable + (enabled ? "" : " enabled=False");
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool isOnField;
        public bool isOn
        {
            get => isOnField;
            set { if (isOnField == value) return; isOnField = value; onValueChanged.Invoke(value); }
        }
        internal override string Describe() => base.Describe() + " isOn=" + isOn;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float valueField, min, max = 1;
        bool whole;

        public float minValue { get => min; set { min = value; Set(valueField); } }
        public float maxValue { get => max; set { max = value; Set(valueField); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(valueField); } }
        public float value { get => valueField; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == valueField) return;
            valueField = v;
            onValueChanged.Invoke(v);
        }
        internal override string Describe() => base.Describe() + " value=" + value + " min=" + min + " max=" + max;
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string textField = "";
        public string text
        {
            get => textField;
            // The engine's setter also trims the text to the character limit and line type; this
            // stub stores it as given.
            set { value = value ?? ""; if (textField == value) return; textField = value; onValueChanged.Invoke(value); }
        }
        internal override string Describe() => base.Describe() + " text=\"" + text + "\"";
    }

    /// <summary>The option list and value rules that Dropdown and TMP_Dropdown share.</summary>
    public abstract class DropdownBase<TOption> : Selectable where TOption : DropdownOption
    {
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<TOption> options = new List<TOption>();
        int valueField;

        /// <summary>Setting the value clamps it to the options and fires the event when it changes.</summary>
        public int value
        {
            get => valueField;
            set
            {
                if (value == valueField || options.Count == 0) return;
                valueField = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(valueField);
            }
        }

        public void ClearOptions() { options.Clear(); valueField = 0; RefreshShownValue(); }
        public void AddOptions(List<TOption> list) { options.AddRange(list); RefreshShownValue(); }
        public void RefreshShownValue()
        {
            TOption shown = valueField < options.Count ? options[valueField] : null;
            ShowCaption(shown?.text ?? "", shown?.image);
        }
        protected abstract void ShowCaption(string text, Sprite image);

        internal override void Cloned(Dictionary<Object, Object> map) { base.Cloned(map); options = options.ToList(); }
        internal override string Describe() =>
            base.Describe() + " value=" + value + " options=[" + string.Join(", ", options.Select(o => o.text)) + "]";
    }

    public class DropdownOption
    {
        public string text;
        public Sprite image;
    }

    public class Dropdown : DropdownBase<Dropdown.OptionData>
    {
        public class OptionData : DropdownOption
        {
            public OptionData(string text) { this.text = text; }
        }
        Text caption;
        protected override void ShowCaption(string text, Sprite image) => Child(ref caption, "Label").text = text;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        internal override string Describe() => base.Describe() + " text=\"" + text + "\"";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : DropdownBase<TMP_Dropdown.OptionData>
    {
        public class OptionData : DropdownOption
        {
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        TMP_Text caption;
        Image captionImageField;
        /// <summary>The list shown on a click: a copy of the template with one copy of its Toggle item per option.</summary>
        public RectTransform template;
        GameObject list;
        public TMP_Text captionText => Child(ref caption, "Label");
        public Image captionImage => Child(ref captionImageField, "Image");
        public void AddOptions(List<string> list) => AddOptions(list.Select(s => new OptionData(s)).ToList());

        protected override void ShowCaption(string text, Sprite image)
        {
            captionText.text = text;
            captionImage.sprite = image;
        }

        internal override string Describe() => base.Describe() + " caption=\"" + captionText.text + "\"";

        /// <summary>Opens the list: items named "Item i: text", as the engine names them; picking one closes it.</summary>
        public void Show()
        {
            // The engine also returns here when the dropdown is inactive or not interactable, adds
            // a blocker behind the list and turns on the item of the current value; this stub does
            // none of these.
            if (template == null || list != null) return;
            list = Object.Instantiate(template.gameObject);
            list.name = "Dropdown List";
            list.transform.SetParent(transform, false);
            list.SetActive(true);
            Toggle item = list.GetComponentsInChildren<Toggle>(true)[0];
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                Toggle copy = Object.Instantiate(item);
                copy.name = "Item " + i + ": " + options[i].text;
                copy.transform.SetParent(item.transform.parent, false);
                copy.gameObject.SetActive(true);
                copy.GetComponentInChildren<TMP_Text>().text = options[i].text;
                copy.onValueChanged.AddListener(_ => { value = index; Hide(); });
            }
            item.gameObject.SetActive(false);
        }

        public void Hide()
        {
            // The engine fades the list out and destroys it after a short delay; here Destroy is
            // called at once.
            if (list != null) Object.Destroy(list);
            list = null;
        }
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        TextMeshProUGUI placeholderField;
        public Graphic placeholder => Child(ref placeholderField, "Placeholder");
        string textField = "";
        public string text
        {
            get => textField;
            set { value = value ?? ""; if (textField == value) return; textField = value; onValueChanged.Invoke(value); }
        }
        internal override string Describe() => base.Describe() + " text=\"" + text + "\"";
    }
}
