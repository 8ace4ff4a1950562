/*
 * A selectable bar of child Toggles that stands for one integer: toggles with an index up to Value
 * are on and the rest are off, like a level meter. Clicking a toggle sets Value to that toggle's
 * index. Left and right navigation step Value by submitting the neighbouring toggle, which routes
 * back through OnToggleChanged. Setting Value raises ValueChanged and then redraws the toggles,
 * with toggle callbacks muted during the redraw.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonBar : ButtonEx
{
    public event Action<int> ValueChanged;

    [SerializeField]
    private bool m_allowEmpty;

    /// <summary>
    /// Index of the last lit toggle. Left navigation can take it down to -1, meaning none lit, only
    /// when m_allowEmpty is set.
    /// </summary>
    private int m_value;
    private Toggle[] m_toggles;
    private bool m_ignoreCallbacks = false;

    public int Value
    {
        get
        {
            return m_value;
        }

        set
        {
            // ValueChanged is raised on every assignment, even when the value is unchanged.
            m_value = value;
            if (ValueChanged != null)
            {
                ValueChanged(m_value);
            }
            RefreshBar();
        }
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (eventData.moveDir == MoveDirection.Left)
        {
            int minVal = m_allowEmpty ? -1 : 0;
            int prevVal = Value;
            int val = Mathf.Clamp(Value - 1, minVal, m_toggles.Length - 1);
            // The clamp left the value where it was, so the bar is at its end and blocked feedback
            // plays instead.
            if (prevVal == val)
            {
                MenuManager.Instance.PlayBlocked(Vector2I.left);
            }
            else if (val < 0)
            {
                // -1 has no toggle to submit, so it is assigned directly.
                Value = val;
            }
            else
            {
                // Submitting the neighbouring toggle flips it, and its listener then sets Value to
                // that toggle's index.
                EventSystem.current.SubmitGameObject(m_toggles[val].gameObject);
            }
        }
        else if (eventData.moveDir == MoveDirection.Right)
        {
            int minVal = m_allowEmpty ? -1 : 0;
            int prevVal = Value;
            int val = Mathf.Clamp(Value + 1, minVal, m_toggles.Length - 1);
            if (prevVal == val)
            {
                MenuManager.Instance.PlayBlocked(Vector2I.right);
            }
            else
            {
                EventSystem.current.SubmitGameObject(m_toggles[val].gameObject);
            }
        }
        else
        {
            base.OnMove(eventData);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        
        // Includes inactive toggles. Their order in the hierarchy sets each toggle's index.
        m_toggles = GetComponentsInChildren<Toggle>(true);

        for(int i = 0; i < m_toggles.Length; ++i)
        {
            // A fresh copy per iteration, so each listener captures its own index rather than the
            // final loop value.
            int index = i;
            m_toggles[i].onValueChanged.AddListener(_ => OnToggleChanged(index));
        }
    }

    private void OnToggleChanged(int index)
    {
        if (m_ignoreCallbacks)
        {
            return;
        }

        if (EventSystem.current)
        {
            // Keeps selection on the bar itself, so later navigation reaches OnMove here rather
            // than an individual toggle.
            EventSystem.current.SetSelectedGameObjectNoAudio(gameObject);
        }
        Value = index;
    }


    private void RefreshBar()
    {
        // Setting isOn fires onValueChanged. This flag stops OnToggleChanged from setting Value
        // again while the bar is being redrawn.
        m_ignoreCallbacks = true;
        for (int i = 0; i < m_toggles.Length; ++i)
        {
            Toggle t = m_toggles[i];
            // For example, with Value 2 and five toggles, toggles 0 to 2 are on and 3 to 4 are
            // off. Value -1 turns all of them off.
            bool isOn = i <= Value;
            if (t.isOn != isOn)
            {
                t.isOn = isOn;
            }
        }
        m_ignoreCallbacks = false;
    }
}
