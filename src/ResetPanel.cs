/*
 * Snaps m_screens to the end of the return-from-right animation while the panel is active.
 */
using UnityEngine;

public class ResetPanel : MonoBehaviour
{
    [SerializeField]
    Animator m_screens;
    public void ResetPanelState()
    {
        if (gameObject.activeInHierarchy)
        {
            m_screens.Play("UI_returnFromRight_Full", 0, 1f);
        }
    }
}
