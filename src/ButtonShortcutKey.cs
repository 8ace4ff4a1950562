/*
 * Raises the sibling Button's onClick listeners when invoked, and exposes the configured KeyCode
 * for matching.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonShortcutKey : MonoBehaviour
{
    [SerializeField]
    KeyCode m_shortcutKey;

	public KeyCode ShortcutKey { get { return m_shortcutKey; } }

    public void OnShortcutKeyUp()
    {
        Button button = GetComponent<Button>();
        button.onClick.Invoke();
    }
}
