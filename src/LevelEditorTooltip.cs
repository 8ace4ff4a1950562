/*
 * Fills a shared Tooltip with this object's localisation term and, when a ButtonShortcutKey sits
 * on the same object, that key's name; Show(false) clears it. Hover shows and hides it only when
 * m_showOnHover is set, and LevelEditorToolButton calls Show(true) on selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelEditorTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	private string m_tooltipTerm;

	[SerializeField]
	private Tooltip m_tooltip;

	[SerializeField]
	private bool m_showOnHover;

	private ButtonShortcutKey m_shortcut;

	public void Show(bool show)
	{
		if (show)
		{
			string keyString = m_shortcut != null ? m_shortcut.ShortcutKey.ToString() : null;
			m_tooltip.Set(m_tooltipTerm, keyString);
		}
		else
		{
			m_tooltip.Set(null, null);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (m_showOnHover)
		{
			Show(true);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (m_showOnHover)
		{
			Show(false);
		}
	}

	private void Awake()
    {
		m_shortcut = GetComponent<ButtonShortcutKey>();
	}
}
