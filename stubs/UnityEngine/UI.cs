// Stand-in for Unity's UI, events and event-system packages: the components keep their state and
// raise their events; PlayerLoop shows them on the printed screen and delivers clicks to them.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Keeps UI component state in fields and calls listeners directly. Clicks reach Button, Toggle
    /// and EventTrigger through their pointer handlers, and Button and Toggle first check
    /// IsInteractable. IsInteractable walks the parent chain for a CanvasGroup that is not
    /// interactable. Toggle, Dropdown and InputField raise onValueChanged only when a set changes
    /// the stored value.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
    /// <summary>
    /// The EventSystem argument is ignored here, unlike Unity's BaseEventData, which stores it.
    /// </summary>
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 pressPosition;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    /// <summary>
    /// Only click and down entries ever fire here; Unity's EventTrigger also handles enter, exit,
    /// up, drag and other events.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers) if (e.eventID == id) e.callback.Invoke(data);
        }
        public void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        Sprite overrideSpriteValue;
        public Sprite overrideSprite { get { return overrideSpriteValue != null ? overrideSpriteValue : sprite; } set { overrideSpriteValue = value; } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image { get { return GetComponent<Image>(); } }
        protected bool IsInteractable()
        {
            if (!interactable || !isActiveAndEnabled) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// This stub does not check which pointer button was pressed; Unity's Button reacts only to
        /// a left click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool value;
        public bool isOn
        {
            get { return value; }
            set { if (this.value == value) return; this.value = value; onValueChanged.Invoke(value); }
        }
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        public RectTransform template;
        int selected;
        public int value
        {
            get { return selected; }
            set
            {
                value = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (selected == value) return;
                selected = value;
                onValueChanged.Invoke(value);
            }
        }
        public void AddOptions(List<string> list) { foreach (string s in list) options.Add(new OptionData(s)); }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string value = "";
        public string text
        {
            get { return value; }
            set { value = value ?? ""; if (this.value == value) return; this.value = value; onValueChanged.Invoke(value); }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }

    public class CanvasScaler : MonoBehaviour
    {
        /// <summary>
        /// This stub defaults to 720 by 1280; Unity's CanvasScaler defaults to 800 by 600.
        /// </summary>
        public Vector2 referenceResolution = new Vector2(720, 1280);
    }
}
