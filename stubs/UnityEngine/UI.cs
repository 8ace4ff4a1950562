// Stand-in for UnityEngine.UI (no Unity on this machine): graphics keep their colour, sprite and text;
// selectables have states, selection and automatic navigation by position; buttons click, toggles
// switch (with their group) and raise onValueChanged, input fields keep text and send their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        /// <summary>
        /// With no material set, this creates a new Material and keeps it; Unity returns the shared
        /// defaultMaterial and leaves the field null.
        /// </summary>
        public virtual Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        /// <summary>Fades the rendered colour only (Graphic.color stays); nothing is rendered here.</summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class RectMask2D : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Defaults to 1920×1080 here; Unity's CanvasScaler starts at 800×600.
        /// </summary>
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(1920f, 1080f);

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f,
                };
            }
        }
    }

    /// <summary>How a selectable is reached with the keyboard: automatically by position, or not at all.</summary>
    public struct Navigation
    {
        /// <summary>
        /// Only None and Automatic exist here; their values match Unity's, which also has
        /// Horizontal, Vertical and Explicit.
        /// </summary>
        public enum Mode { None = 0, Automatic = 3 }

        public Mode mode { get; set; }

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> s_all = new List<Selectable>();
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        private bool m_selected, m_pressed, m_hovered;
        private SelectionState m_state;

        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;
                if (!value && m_selected && EventSystem.current != null && !EventSystem.current.alreadySelecting)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                Transition(false);
            }
        }

        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; Transition(true); } }

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        public bool IsInteractable()
        {
            // Every CanvasGroup above is checked; Unity stops at the first group with
            // ignoreParentGroups set.
            return m_Interactable && GetComponentsInParent<CanvasGroup>().All(g => !g.enabled || g.interactable);
        }

        protected override void OnEnable()
        {
            s_all.Add(this);
            Transition(true);
        }

        protected override void OnDisable()
        {
            s_all.Remove(this);
            m_pressed = m_hovered = false;
        }

        private void Transition(bool instant)
        {
            SelectionState state = !IsInteractable() ? SelectionState.Disabled : m_pressed ? SelectionState.Pressed
                : m_selected || m_hovered ? SelectionState.Highlighted : SelectionState.Normal;
            if (state != m_state || instant)
            {
                m_state = state;
                if (isActiveAndEnabled)
                {
                    DoStateTransition(state, instant);
                }
            }
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        /// <summary>Automatic navigation: the interactable selectable most in the direction and nearest.</summary>
        private Selectable FindSelectable(Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.None)
            {
                return null;
            }
            // Distances run between transform positions (the pivots); Unity measures from the
            // point on this rect's edge facing dir to the centre of each other rect, so near or
            // overlapping rects may rank differently.
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (Selectable other in s_all)
            {
                if (other == this || !other.IsInteractable() || !other.isActiveAndEnabled || other.m_Navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector3 offset = other.transform.position - from;
                float dot = Vector3.Dot(dir, offset);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }

        public virtual Selectable FindSelectableOnLeft() { return FindSelectable(Vector3.left); }

        public virtual Selectable FindSelectableOnRight() { return FindSelectable(Vector3.right); }

        public virtual Selectable FindSelectableOnUp() { return FindSelectable(Vector3.up); }

        public virtual Selectable FindSelectableOnDown() { return FindSelectable(Vector3.down); }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_selected = true;
            Transition(false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_selected = false;
            Transition(false);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any pointer button presses and selects here, even with navigation None; Unity reacts
            // only to the left button and selects only when navigation is not None.
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            m_pressed = true;
            Transition(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            // Any button releases here; Unity ignores all but the left button.
            m_pressed = false;
            Transition(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_hovered = true;
            Transition(false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_hovered = false;
            Transition(false);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        private void Press()
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Press();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group?.UnregisterToggle(this);
                m_Group = value;
                if (value != null && isActiveAndEnabled)
                {
                    value.RegisterToggle(this);
                    if (m_IsOn)
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            // Only this toggle's state is checked; Unity also requires the group itself to be
            // active and enabled.
            if (m_Group != null && isActiveAndEnabled)
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // An enabled toggle that is on joins its group without turning the others off; Unity's
            // OnEnable also notifies the group then, switching them off.
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
            }
        }

        protected override void OnDisable()
        {
            m_Group?.UnregisterToggle(this);
            base.OnDisable();
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> m_toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_toggles.Contains(toggle))
            {
                m_toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle) { m_toggles.Remove(toggle); }

        /// <summary>Switches the other toggles of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            // Does not check that toggle belongs to the group, and each toggle switched off raises
            // onValueChanged; Unity throws ArgumentException for a toggle outside the group and
            // can switch the others off silently.
            foreach (Toggle other in m_toggles.ToList())
            {
                if (other != toggle)
                {
                    other.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn() { return m_toggles.Any(t => t.isOn); }

    }

    /// <summary>Text is typed by the host: ActivateInputField, set text, DeactivateInputField (sends onEndEdit).</summary>
    public class InputField : Selectable, ISubmitHandler, ICanvasElement
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                string next = value ?? "";
                if (m_CharacterLimit > 0 && next.Length > m_CharacterLimit)
                {
                    next = next.Substring(0, m_CharacterLimit);
                }
                if (next == m_Text)
                {
                    return;
                }
                m_Text = next;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = next;
                }
                m_OnValueChanged.Invoke(next);
            }
        }

        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = value; } }

        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            // Focus is set at once, with no check for an active, interactable field or a text
            // component; Unity checks those and focuses on the next update.
            Select();
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (isFocused)
            {
                isFocused = false;
                m_OnEndEdit.Invoke(m_Text);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }

        public virtual void Rebuild(CanvasUpdate update) { }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }

        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

        /// <summary>1 shows the top of the content, 0 the bottom (content moves up by the hidden height).</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = HiddenHeight();
                // Reads anchoredPosition.y as the distance scrolled from the top, so this holds
                // only for content whose anchoredPosition.y is 0 at the top; Unity works from the
                // content and viewport bounds, whatever the anchors.
                return hidden <= 0f ? 0f : 1f - m_Content.anchoredPosition.y / hidden;
            }
            set
            {
                float hidden = HiddenHeight();
                Vector2 position = m_Content.anchoredPosition;
                position.y = (1f - Mathf.Clamp01(value)) * Mathf.Max(0f, hidden);
                m_Content.anchoredPosition = position;
            }
        }

        private float HiddenHeight()
        {
            RectTransform view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            return m_Content == null || view == null ? 0f : m_Content.rect.height - view.rect.height;
        }
    }
}
