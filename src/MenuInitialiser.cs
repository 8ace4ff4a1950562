using UnityEngine;
using System.Collections;

/// Initialise each menu, add it to the MenuManager and set it active
public class MenuInitialiser : MonoBehaviour
{
    [SerializeField] private MenuScreen[] m_menuScreens;
    [SerializeField] private MenuScreen m_defaultMenuScreen;
	[SerializeField] private Canvas     m_parentCanvas;
	[SerializeField] private bool		m_mainMenu;

    void Awake()
    {
        // Deactivate all the child menus
        for (int i = 0; i < m_menuScreens.Length; ++i)
        {
            m_menuScreens[i].gameObject.SetActive(false);
        }

        Boot.Instance.AddSystemInitialisedCallback(OnSystemInitialised);
    }

    void OnSystemInitialised()
    {
        MenuManager menuManager = MenuManager.Instance;

        // Assign each menu to the manager
        for (int i = 0; i < m_menuScreens.Length; ++i)
        {
			menuManager.RegisterMenuScreen(m_menuScreens[i], m_parentCanvas);
        }

        // Load the default menu
        Singleton<CoroutineManager>.Instance.StartCoroutine(ChangeMenu());
    }

    private IEnumerator ChangeMenu()
    {
        // Wait for I2 Localization to initialise
        yield return null;

        string prevMenu = GameStateManager.Instance.ReturnMenu;
        string defaultMenu = m_defaultMenuScreen ? m_defaultMenuScreen.name : null;
        // A return menu recorded by GameStateManager takes priority over this scene's default. If
        // both are empty, no menu change happens.
        string nextMenu = string.IsNullOrEmpty(prevMenu) ? defaultMenu : prevMenu;
        if (!string.IsNullOrEmpty(nextMenu))
        {
            MenuManager.Instance.ChangeMenu(nextMenu);
        }

		// Notify the event manager that we are at the main menu.
		if (m_mainMenu) 
		{
			Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.MainMenuLoaded);
		}
    }

    void OnDestroy()
    {
        for (int i = 0; i < m_menuScreens.Length; ++i)
        {
            // Deregisters every screen so the manager keeps no references to destroyed menus.
            MenuManager.Instance.DeregisterMenuScreen(m_menuScreens[i]);
        }
    }
}
