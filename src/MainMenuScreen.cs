/*
 * Main menu screen. Init hides a separate Steam set of background and menu items and shows the
 * normal ones instead. Animating in spawns the last played level when no level is loaded yet.
 */
using UnityEngine;

public class MainMenuScreen : MenuScreen
{
    [SerializeField] private RectTransform[]    m_menuItemsSteam;
    [SerializeField] private GameObject         m_bgParentSteam;
    [SerializeField] private GameObject m_defaultMenuItemSteam;
    private Animator[] m_bgAnimatorsSteam;

    public override Animator[] BgAnimators { get { return base.BgAnimators; } }
    public override RectTransform[] MenuItems { get { return base.MenuItems; } }
    public override GameObject DefaultMenuItem { get { return base.DefaultMenuItem; } }

    public override void Init(Canvas parentCanvas)
    {
        base.Init(parentCanvas);
        // Every Init passes false, so the Steam objects start hidden and the normal menu starts
        // shown.
        SetSteamEnabled(false);
    }

    public override void OnStartAnimateIn()
    {
        base.OnStartAnimateIn();
        
        RuntimeLevel currentGame = LevelController.Instance.RuntimeLevel;
        // Only an empty runtime level is replaced, so a level already in play is left as it is.
        if (currentGame.LevelData == null)
        {
            // Restore your previous session so when you open a new session after quitting, the last played level is loaded.
            currentGame.LevelData = GameStateManager.Instance.LastLevel;
            currentGame.Spawn(true);
        }
    }

    private void SetSteamEnabled(bool enabled)
    {
        // Steam information menu.
        m_bgParentSteam.SetActive(enabled);
        for (int i=0; i<m_menuItemsSteam.Length;++i)
            m_menuItemsSteam[i].gameObject.SetActive(enabled);
        // Only the first item's parent is toggled, and indexing element 0 throws if the array is
        // empty.
        m_menuItemsSteam[0].parent.gameObject.SetActive(enabled);

        // Normal Main Menu.
        BgParent.SetActive(!enabled);
        // MenuItems is read through the virtual property, so an override in a subclass changes
        // which items are toggled here.
        for (int i=0; i<MenuItems.Length;++i)
            MenuItems[i].gameObject.SetActive(!enabled);
        MenuItems[0].parent.gameObject.SetActive(!enabled);
    }
}
