/*
 * Left or right arrow on the levels screen that switches level packs. Show slides the button in
 * from just past the menu's edge to its anchored centre, and Hide slides it back out and then
 * deactivates it. It also overrides controller navigation so focus can move from the arrow into
 * the level grid, back to the previous selection or up to the back button. Init must be called
 * with the levels screen before any navigation override runs, because those overrides dereference
 * it; LevelsMenuScreen.Init does this for both arrows.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;

public class PackNavButton : Button 
{
    /// <summary>
    /// True for the left-hand arrow; it flips the offscreen direction and changes which navigation
    /// moves leave the button.
    /// </summary>
    [SerializeField] bool m_left;
    [SerializeField] float m_animTime = 0.8f;
    private LevelsMenuScreen m_levelsMenuScreen;
    private MenuScreen m_parentMenuScreen;

    protected override void Awake()
    {
        base.Awake();
        m_parentMenuScreen = GetComponentInParent<MenuScreen>();
    }

    /// Returns the offset to position the button off-screen
    private float GetOffscreenXPos()
    {
        // When the screen is wider than the menu
        RectTransform canvasRT = m_parentMenuScreen.ParentCanvas.transform as RectTransform;
        RectTransform menuRT = m_parentMenuScreen.transform as RectTransform;
        // Ratio of menu scale to canvas scale, used to measure the canvas gap in the menu's own
        // units.
        float scale = menuRT.lossyScale.x / canvasRT.lossyScale.x;
        // Half the canvas width left over beside the scaled menu. For example, a canvas 1920 wide
        // with a menu 1280 wide at scale 1 gives (1920 - 1280) * 0.5 = 320, and the left arrow
        // gets -320.
        float offscreenXFromCenter = (canvasRT.rect.width - menuRT.rect.width * scale) * 0.5f / scale;
        if (m_left)
        {
            offscreenXFromCenter = -offscreenXFromCenter;
        }
        return offscreenXFromCenter;
    }

    //---------------------------------------------------------------------------------------------

    public void Show()
    {
        MenuManager menuManager = MenuManager.Instance;

        float offscreenXFromCenter = GetOffscreenXPos();

        Vector2 fromPos = new Vector2(offscreenXFromCenter, 0.0f);
        Vector2 toPos = Vector2.zero;
        var easing = menuManager.MenuItemIntroEasing;

        RectTransform rt = transform as RectTransform;
        // The button is activated before tweening so it is visible while it slides in.
        rt.gameObject.SetActive(true);
        rt.ZKanchoredPositionTo(toPos, m_animTime).setFrom(fromPos).setEaseType(easing).start();
    }

    //---------------------------------------------------------------------------------------------

    public void Hide()
    {
        MenuManager menuManager = MenuManager.Instance;

        float offscreenXFromCenter = GetOffscreenXPos();

        Vector2 fromPos = Vector2.zero;
        Vector2 toPos = new Vector2(offscreenXFromCenter, 0.0f);
        var easing = menuManager.MenuItemOutroEasing;

        RectTransform rt = transform as RectTransform;
        // Activated here too so the slide-out runs even if the object was inactive; the completion
        // handler deactivates it again.
        rt.gameObject.SetActive(true);
        rt.ZKanchoredPositionTo(toPos, m_animTime).setFrom(fromPos).setEaseType(easing).setCompletionHandler(_ => rt.gameObject.SetActive(false)).start();        
    }

    //---------------------------------------------------------------------------------------------

    public void Init(LevelsMenuScreen levelsMenuScreen)
    {
        m_levelsMenuScreen = levelsMenuScreen;
    }

    public override Selectable FindSelectableOnRight()
    {
        if (!m_left)
        {
            return this;
        }

        // Same scan as the back button: highest unlocked level in column 1, selected before being
        // returned.
        for (int y = 6; y > 0; --y)
            {
                Level level = m_levelsMenuScreen.GetLevel(new Vector2I(1, y));
                if (level != null && level.IsUnlocked)
                {
                    m_levelsMenuScreen.SelectLevel(level);
                    return level.LevelButton;
                }
            }
        // Reached when column 1 has no unlocked level, and also used by the right arrow when
        // moving left.
        return m_levelsMenuScreen.PrevSelection.GetComponent<Selectable>();
    }

    public override Selectable FindSelectableOnLeft()
    {
        if (m_left)
        {
            return this;
        }

        return m_levelsMenuScreen.PrevSelection.GetComponent<Selectable>();
    }

    public override Selectable FindSelectableOnDown()
    {
        return this;
    }

    public override Selectable FindSelectableOnUp()
    {
        if (m_left)
        {
            // Only the left arrow leads up, to the levels screen's back button; the right arrow
            // keeps focus.
            return m_levelsMenuScreen.BackButton;
        }

        return this;
    }
}
