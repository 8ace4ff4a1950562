// Stand-in for UnityEngine.EventSystems (no Unity on this machine): selection with select/deselect
// events, ExecuteEvents dispatch to the handler interfaces, and a standalone input module that turns the
// Horizontal/Vertical axes into move events, Submit/Cancel into submit/cancel events, and the pointer
// (Input.mousePosition, mouse button 0) into enter/exit/down/up/click events on the topmost UI graphic
// under it. UI world units are screen pixels here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Process runs from the Update of the first enabled EventSystem. Submit, Cancel and axis
    /// events go straight to the current selection through Execute. Pointer events go through
    /// ExecuteHierarchy to the nearest ancestor that handles them. The pressed object is stored,
    /// and a click fires only if the release lands over that same click handler.
    /// </summary>
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public abstract class AbstractEventData
    {
        public bool used { get; private set; }

        public void Use() { used = true; }
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

        public EventSystem eventSystem { get; }

        public GameObject selectedObject
        {
            get { return eventSystem.currentSelectedGameObject; }
            set { eventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public MoveDirection moveDir { get; set; }
        public Vector2 moveVector { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public int clickCount { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove((AxisEventData)d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        private static IEnumerable<T> Handlers<T>(GameObject target)
        {
            return target == null || !target.activeInHierarchy ? Enumerable.Empty<T>()
                : target.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>();
        }

        /// <summary>Calls the handlers of type T on the object; true when there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target).ToList();
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>The object itself or the nearest parent that handles T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root?.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any())
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null)
            {
                Execute(handler, eventData, callbackFunction);
            }
            return handler;
        }
    }

    /// <summary>
    /// Only the five pointer events exist here, and EventTrigger handles only those. Unity's
    /// EventTriggerType and EventTrigger also cover drag, drop, scroll, select, move, submit and
    /// cancel.
    /// </summary>
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    /// <summary>Calls the scene's handlers for the pointer events it lists.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get { return m_Delegates; } set { m_Delegates = value; } }

        private void Raise(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in m_Delegates.Where(e => e.eventID == id))
            {
                entry.callback.Invoke(eventData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData) { Raise(EventTriggerType.PointerEnter, eventData); }
        public void OnPointerExit(PointerEventData eventData) { Raise(EventTriggerType.PointerExit, eventData); }
        public void OnPointerDown(PointerEventData eventData) { Raise(EventTriggerType.PointerDown, eventData); }
        public void OnPointerUp(PointerEventData eventData) { Raise(EventTriggerType.PointerUp, eventData); }
        public void OnPointerClick(PointerEventData eventData) { Raise(EventTriggerType.PointerClick, eventData); }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();
        /// <summary>
        /// Nothing in this stub ever selects this object. In Unity, activating the standalone input
        /// module selects firstSelectedGameObject when nothing is selected.
        /// </summary>
        [SerializeField] private GameObject m_FirstSelected;
        private GameObject m_currentSelected;
        private bool m_selecting;

        public static EventSystem current { get { return s_systems.FirstOrDefault(); } }

        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }

        public GameObject currentSelectedGameObject { get { return m_currentSelected; } }

        public bool alreadySelecting { get { return m_selecting; } }

        public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_currentSelected)
            {
                return;
            }
            m_selecting = true;
            ExecuteEvents.Execute(m_currentSelected, pointer, ExecuteEvents.deselectHandler);
            m_currentSelected = selected;
            ExecuteEvents.Execute(m_currentSelected, pointer, ExecuteEvents.selectHandler);
            m_selecting = false;
        }

        protected override void OnEnable() { s_systems.Add(this); }

        protected override void OnDisable() { s_systems.Remove(this); }

        protected virtual void Update()
        {
            if (m_currentSelected != null && !m_currentSelected.activeInHierarchy)
            {
                m_currentSelected = null;
            }
            if (current == this)
            {
                currentInputModule?.Process();
            }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
    }

    public abstract class PointerInputModule : BaseInputModule { }

    public class StandaloneInputModule : PointerInputModule
    {
        private Vector2 m_lastMove;
        private float m_nextMoveTime;
        private PointerEventData m_pointer;

        public override void Process()
        {
            EventSystem system = eventSystem;
            GameObject selected = system.currentSelectedGameObject;
            if (selected != null)
            {
                var data = new BaseEventData(system);
                if (Input.GetButtonDown("Submit"))
                {
                    ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
                }
                if (Input.GetButtonDown("Cancel"))
                {
                    ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
                }
                SendMove(system, selected);
            }
            ProcessPointer(system);
        }

        /// <summary>A move on the first press of an axis, then repeated after 0.5 s every 0.1 s while held.</summary>
        private void SendMove(EventSystem system, GameObject selected)
        {
            var move = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
            if (move == Vector2.zero)
            {
                m_lastMove = Vector2.zero;
                return;
            }
            bool fresh = move != m_lastMove;
            if (!fresh && Time.time < m_nextMoveTime)
            {
                return;
            }
            m_nextMoveTime = Time.time + (fresh ? 0.5f : 0.1f);
            m_lastMove = move;
            var data = new AxisEventData(system) { moveVector = move };
            data.moveDir = Mathf.Abs(move.x) > Mathf.Abs(move.y) ? (move.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (move.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
        }

        private void ProcessPointer(EventSystem system)
        {
            m_pointer = m_pointer ?? new PointerEventData(system);
            m_pointer.position = Input.mousePosition;
            GameObject hit = RaycastTop(m_pointer.position);
            if (hit != m_pointer.pointerEnter)
            {
                // Exit and enter reach only the nearest handling ancestor here. Unity sends them
                // to every object on the hierarchy chain that the pointer leaves or enters, up to
                // the common parent.
                ExecuteEvents.ExecuteHierarchy(m_pointer.pointerEnter, m_pointer, ExecuteEvents.pointerExitHandler);
                m_pointer.pointerEnter = hit;
                ExecuteEvents.ExecuteHierarchy(hit, m_pointer, ExecuteEvents.pointerEnterHandler);
            }
            // Only mouse button 0 is read. Unity's standalone module also processes the right and
            // middle buttons, and it has no drag or drop events here either.
            if (Input.GetMouseButtonDown(0))
            {
                m_pointer.pressPosition = m_pointer.position;
                GameObject pressed = ExecuteEvents.ExecuteHierarchy(hit, m_pointer, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                m_pointer.pointerPress = pressed;
                // Deselects only when nothing under the press handles select. Unity deselects
                // whenever the select handler under the press differs from the current selection.
                if (ExecuteEvents.GetEventHandler<ISelectHandler>(hit) == null && system.currentSelectedGameObject != null)
                {
                    system.SetSelectedGameObject(null, m_pointer);
                }
            }
            if (Input.GetMouseButtonUp(0) && m_pointer.pointerPress != null)
            {
                GameObject pressed = m_pointer.pointerPress;
                ExecuteEvents.Execute(pressed, m_pointer, ExecuteEvents.pointerUpHandler);
                if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit) == pressed)
                {
                    // Always 1 here. Unity raises clickCount for presses that follow each other
                    // within a short interval, so double clicks show as 2.
                    m_pointer.clickCount = 1;
                    ExecuteEvents.Execute(pressed, m_pointer, ExecuteEvents.pointerClickHandler);
                }
                m_pointer.pointerPress = null;
            }
        }

        /// <summary>The topmost raycast-target graphic under the point: the highest canvas sorting order,
        /// then the one drawn last (later in the hierarchy); groups that block no raycasts are skipped.</summary>
        public static GameObject RaycastTop(Vector2 screenPoint)
        {
            Graphic best = null;
            int bestOrder = int.MinValue;
            int index = 0, bestIndex = -1;
            foreach (GameObject root in Engine.SceneObjects.Where(g => g.transform.parent == null && g.activeInHierarchy))
            {
                foreach (Graphic graphic in root.GetComponentsInChildren<Graphic>())
                {
                    index++;
                    if (!graphic.enabled || !graphic.raycastTarget || !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, screenPoint)
                        || graphic.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts))
                    {
                        continue;
                    }
                    Canvas canvas = graphic.GetComponentsInParent<Canvas>().LastOrDefault();
                    int order = canvas != null ? canvas.sortingOrder : 0;
                    if (order > bestOrder || order == bestOrder && index > bestIndex)
                    {
                        best = graphic;
                        bestOrder = order;
                        bestIndex = index;
                    }
                }
            }
            return best?.gameObject;
        }
    }
}
