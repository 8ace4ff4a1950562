/*
 * One entry of a level list, which shows a name and drives an Animator's Selected flag and hover
 * triggers from pointer events. A pointer click calls Select(true), which sets the flag and then
 * raises ClickHandler. Calling Select with no argument only changes the visual state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelListItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, ScrollableList<LevelListItem>.IListItem {
    [SerializeField]
    Text m_name;

    [SerializeField]
    Animator m_animator;

    [SerializeField]
    GameObject m_selected;

    [SerializeField]
    GameObject m_hover;

    [SerializeField]
    GameObject m_workshopIcon;

    public string LevelPath { get; set; }

    public string Name {
        get {
            return m_name.text;
        }
    }

    public event System.Action<LevelListItem> ClickHandler;

    public void Awake() {
        // Both indicator objects are activated here, and nothing in this class deactivates them.
        m_selected.SetActive(true);
        m_hover.SetActive(true);
    }

    public void RefreshWorkshopIcon() {
        // Nothing in this class ever shows the workshop icon.
        m_workshopIcon.SetActive(false);
    }

    public void Select(bool triggerCallback = false) {
        m_animator.SetBool("Selected", true);

        // With no subscriber, a click only changes the animation state.
        if(triggerCallback && (ClickHandler != null)) {
            ClickHandler(this);
        }
    }

    public void Deselect() {
        m_animator.SetBool("Selected", false);
    }

    public void SetName(string name) {
        m_name.text = name;
    }

    public void OnPointerEnter( PointerEventData eventData ) {
        m_animator.SetTrigger("HoverEnter");
    }

    public void OnPointerExit(PointerEventData eventData) {
        m_animator.SetTrigger("HoverExit");
    }

    public void OnPointerClick( PointerEventData eventData ) {
        Select(true);
    }

    public void OnPointerUp(PointerEventData eventData) {
    }

    public void OnPointerDown(PointerEventData eventData) {
    }
}
