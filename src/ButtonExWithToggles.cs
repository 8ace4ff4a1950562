using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Registers input from a ToggleGroup that this button is a part of, the navigation collection of toggles acts like a navigation of buttons.
/// This in turn also means that the EventSystemExtensions wrappers have to be used, for all utility needed.
/// </summary>
public class ButtonExWithToggles : ButtonEx {
    /// <summary>
    /// Every Toggle below this button, inactive ones included, in hierarchy order. That order
    /// defines left and right.
    /// </summary>
    Toggle[] m_toggles;

    public event Action<Toggle> ValueChanged;

    /// <summary>
    /// Turns on the toggle with the given name, useful for setting up views for a particular selectable element etc.
    /// </summary>
    /// <param name="name">Name of the toggle to turn on.</param>
    public void SetSelected(string name) {
        // Only the first toggle with a matching name is turned on. An unknown name changes
        // nothing.
        for(int i = 0; i < m_toggles.Length; i++) {
            Toggle t = m_toggles[i];
            if(t.name == name) {
                t.isOn = true;
                return;
            }
        }
    }

    /// <summary>
    /// Handles moving left / right by navigating a group of Toggles.
    /// </summary>
    public override void OnMove(AxisEventData eventData) {
        // handle right and left by a group of toggles, each toggle is treated like selectable items on a navigation screen 
        if(eventData.moveDir == MoveDirection.Left) {
            // With no toggle on, GetCurrentToggleIndex returns Length, so Left picks the last
            // toggle and Right is blocked.
            int idx = GetCurrentToggleIndex() - 1;
            if(idx >= 0) {
                EventSystem.current.SubmitGameObject(m_toggles[idx].gameObject);
            }
            else {
                MenuManager.Instance.PlayBlocked(Vector2I.left);
            }

            // Returning here skips base.OnMove, so left and right never move focus off this
            // button.
            return;
        }
        else if(eventData.moveDir == MoveDirection.Right) {
            int idx = GetCurrentToggleIndex() + 1;
            if(idx < m_toggles.Length) {
                EventSystem.current.SubmitGameObject(m_toggles[idx].gameObject);
            }
            else {
                MenuManager.Instance.PlayBlocked(Vector2I.right);
            }

            return;
        }

        // handle all other directions with super implementation
        base.OnMove(eventData);
    }

    protected override void Awake() {
        base.Awake();

        m_toggles = this.GetComponentsInChildren<Toggle>(true);
        for(int i = 0; i < m_toggles.Length; i++) {
            m_toggles[i].onValueChanged.AddListener(OnToggleChanged);
        }
    }

    void OnToggleChanged(bool state) {
        if(EventSystem.current) {
            // Keeps this button selected after a toggle changes, so arrow input keeps arriving
            // here rather than at the toggle.
            EventSystem.current.SetSelectedGameObjectNoAudio(gameObject);
        }

        if(this.ValueChanged != null) {
            // Reports the toggle that is on now, which need not be the toggle that raised the
            // event; with no toggle on there is none to report.
            int idx = GetCurrentToggleIndex();
            if(idx < m_toggles.Length) {
                this.ValueChanged(m_toggles[idx]);
            }
        }
    }

    int GetCurrentToggleIndex() {

        // Length doubles as the result when no toggle is on.
        int idx = m_toggles.Length;
        for(int i = 0; i < m_toggles.Length; i++) {
            if(m_toggles[i].isOn) {
                idx = i;
                break;
            }
        }

        return idx;
    }
}
