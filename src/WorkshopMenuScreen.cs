/*
 * Holds only inspector references for the workshop screen: the item prefab and list container, the
 * item list, a spinner, the list's canvas group and the refresh and open buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkshopMenuScreen : MenuScreen
{
    [SerializeField]
    private WorkshopItem m_workshopButtonPrefab;

    [SerializeField]
    private RectTransform m_listContent;

    [SerializeField]
    private WorkshopItemList m_workshopItemList;

    [SerializeField]
    private ImageFader m_spinner;

    [SerializeField]
    private CanvasGroup m_listCanvasGroup;

    [SerializeField]
    private Button m_refreshButton;

    [SerializeField]
    private Button m_openWorkshopButton;
}
