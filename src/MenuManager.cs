using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Registers the menu screens of the loaded menu scenes and runs the transitions between them: the
/// current screen's items slide out and its background plays "Outro", then the next screen's items
/// slide in and its background plays "Intro". An empty menu name means no menu.
/// </summary>
public class MenuManager : Singleton<MenuManager>
{
    private const string MainMenuName = "MainMenu";

    [SerializeField] private float m_introOutroTime = 0.5f;
    [SerializeField] private EaseType m_menuItemIntroEasing = EaseType.QuadOut;
    [SerializeField] private EaseType m_menuItemOutroEasing = EaseType.QuadIn;

    [Header("Audio")]
    [SerializeField] private AudioClip m_blockedClip;

    private Dictionary<string, MenuScreen> m_menuScreens = new Dictionary<string, MenuScreen>();
    private Dictionary<MenuScreen, Vector2[]> m_menuItemPositions = new Dictionary<MenuScreen, Vector2[]>();
    private List<string> m_history = new List<string>();
    private MenuScreen m_currentMenuScreen;
    private int m_pendingChanges;
    private bool m_changing;
    private bool m_menusEnabled = true;

    /// <summary>
    /// True from the call to ChangeMenu until its transition (and any queued after it) has ended.
    /// </summary>
    public bool IsAnimating { get { return m_pendingChanges > 0; } }

    public float IntroOutroTime { get { return m_introOutroTime; } }

    /// <summary>
    /// The whole of the current screen's transition: the items' slide, the last background clip
    /// and the screen's own allowance.
    /// </summary>
    public float TotalAnimationTime
    {
        get
        {
            float time = m_introOutroTime;
            if (m_currentMenuScreen != null)
            {
                Animator[] animators = m_currentMenuScreen.BgAnimators;
                if (animators != null && animators.Length > 0)
                {
                    time += animators[animators.Length - 1].GetClipLength("Outro");
                }
                time += m_currentMenuScreen.TotalAnimTimeFudge;
            }
            return time;
        }
    }

    public EaseType MenuItemIntroEasing { get { return m_menuItemIntroEasing; } }

    public EaseType MenuItemOutroEasing { get { return m_menuItemOutroEasing; } }

    /// <summary>
    /// Adds a screen under its object name, replacing a screen of the same name from an earlier
    /// load of its scene, and initialises it (which hides it).
    /// </summary>
    public void RegisterMenuScreen(MenuScreen screen, Canvas parentCanvas)
    {
        Debug.Assert(screen != null);

        MenuScreen previous;
        if (m_menuScreens.TryGetValue(screen.name, out previous))
        {
            m_menuItemPositions.Remove(previous);
        }

        m_menuScreens[screen.name] = screen;

        // Resting positions of the items, where they slide back to.
        RectTransform[] menuItems = screen.MenuItems;
        Vector2[] positions = new Vector2[menuItems != null ? menuItems.Length : 0];
        for (int i = 0; i < positions.Length; ++i)
        {
            positions[i] = menuItems[i].anchoredPosition;
        }
        m_menuItemPositions[screen] = positions;

        screen.Init(parentCanvas);

        SetScreenEnabled(screen, m_menusEnabled);
    }

    /// <summary>
    /// Removes a screen (its scene is being unloaded); unknown screens are ignored.
    /// </summary>
    public void DeregisterMenuScreen(MenuScreen screen)
    {
        // Compared as references: the screen may already be destroyed.
        string key = null;
        foreach (KeyValuePair<string, MenuScreen> pair in m_menuScreens)
        {
            if (ReferenceEquals(pair.Value, screen))
            {
                key = pair.Key;
                break;
            }
        }

        if (key != null)
        {
            m_menuScreens.Remove(key);
        }

        m_menuItemPositions.Remove(screen);

        if (ReferenceEquals(m_currentMenuScreen, screen))
        {
            m_currentMenuScreen = null;
        }
    }

    public Coroutine ChangeMenu(string menuName)
    {
        return ChangeMenu(menuName, null);
    }

    /// <summary>
    /// Changes to the named screen ("" for none) and calls onComplete when the transition has
    /// ended. A change asked for during another waits for it. The returned coroutine can be
    /// yielded on.
    /// </summary>
    public Coroutine ChangeMenu(string menuName, Action onComplete)
    {
        MenuScreen next = null;
        if (!string.IsNullOrEmpty(menuName))
        {
            next = GetMenuScreen(menuName);
            if (next == null)
            {
                Logger.Warning("Unknown menu '{0}'", menuName);
            }
        }

        return StartChange(next, true, onComplete);
    }

    public void ChangeMenu<T>() where T : MenuScreen
    {
        MenuScreen next = GetMenuScreen<T>();
        if (next == null)
        {
            Logger.Warning("No menu of type {0}", typeof(T).Name);
        }

        StartChange(next, true, null);
    }

    /// <summary>
    /// Back to the screen shown before the current one; the main menu when there is none.
    /// </summary>
    public void GotoLastMenu()
    {
        string menuName = MainMenuName;
        if (m_history.Count > 0)
        {
            menuName = m_history[m_history.Count - 1];
            m_history.RemoveAt(m_history.Count - 1);
        }

        StartChange(GetMenuScreen(menuName), false, null);
    }

    public MenuScreen GetMenuScreen(string menuName)
    {
        MenuScreen screen;
        if (m_menuScreens.TryGetValue(menuName, out screen) && screen != null)
        {
            return screen;
        }

        return null;
    }

    public T GetMenuScreen<T>() where T : MenuScreen
    {
        foreach (MenuScreen screen in m_menuScreens.Values)
        {
            T typed = screen as T;
            if (typed != null)
            {
                return typed;
            }
        }

        return null;
    }

    /// <summary>
    /// Turns input to every registered screen on or off.
    /// </summary>
    public void SetMenusEnabled(bool enabled)
    {
        m_menusEnabled = enabled;

        foreach (MenuScreen screen in m_menuScreens.Values)
        {
            if (screen != null)
            {
                SetScreenEnabled(screen, enabled);
            }
        }
    }

    /// <summary>
    /// Plays the current screen's background "Intro" (for screens that show it themselves).
    /// </summary>
    public Coroutine ShowBgElements()
    {
        return StartCoroutine(PlayBgAnims(m_currentMenuScreen, "Intro"));
    }

    /// <summary>
    /// Plays the current screen's background "Outro".
    /// </summary>
    public Coroutine HideBgElements()
    {
        return StartCoroutine(PlayBgAnims(m_currentMenuScreen, "Outro"));
    }

    /// <summary>
    /// Feedback for a move in a direction that leads nowhere.
    /// </summary>
    public void PlayBlocked(Vector2I direction)
    {
        Singleton<SoundPlayer>.Instance.PlayUIAudio(m_blockedClip);
    }

    /// <summary>
    /// The history holds the screens to go back to: changing to a screen in it goes back to that
    /// point, changing elsewhere adds the current screen. Closing the menus leaves it as it is.
    /// </summary>
    private void UpdateHistory(MenuScreen next)
    {
        if (next == null || next == m_currentMenuScreen)
        {
            return;
        }

        int index = m_history.IndexOf(next.name);
        if (index >= 0)
        {
            m_history.RemoveRange(index, m_history.Count - index);
        }
        else if (m_currentMenuScreen != null)
        {
            m_history.Add(m_currentMenuScreen.name);
        }
    }

    private Coroutine StartChange(MenuScreen next, bool recordHistory, Action onComplete)
    {
        // Set here, before the coroutine's first frame, so callers polling it see the change.
        ++m_pendingChanges;

        return StartCoroutine(ChangeMenuImp(next, recordHistory, onComplete));
    }

    private IEnumerator ChangeMenuImp(MenuScreen next, bool recordHistory, Action onComplete)
    {
        while (m_changing)
        {
            yield return null;
        }

        m_changing = true;

        // Going back does not record the screen left.
        if (recordHistory)
        {
            UpdateHistory(next);
        }

        MenuScreen previous = m_currentMenuScreen;
        if (previous != next)
        {
            if (previous != null)
            {
                SetScreenEnabled(previous, false);
                previous.OnStartAnimateOut();

                SlideMenuItems(previous, false);
                Coroutine bg = StartCoroutine(PlayBgAnims(previous, "Outro"));

                yield return new WaitForSeconds(m_introOutroTime);
                yield return bg;

                previous.OnEndAnimateOut();
                previous.gameObject.SetActive(false);
            }

            m_currentMenuScreen = next;

            if (next != null)
            {
                SetScreenEnabled(next, false);

                // Active first, so the screen has woken before it animates in.
                next.gameObject.SetActive(true);
                next.OnStartAnimateIn();

                SlideMenuItems(next, true);
                Coroutine bg = null;
                if (next.AnimateIn)
                {
                    bg = StartCoroutine(PlayBgAnims(next, "Intro"));
                }

                yield return new WaitForSeconds(m_introOutroTime);
                if (bg != null)
                {
                    yield return bg;
                }

                next.OnEndAnimateIn();

                // Input follows the menus' setting, which the screen may have changed meanwhile.
                SetScreenEnabled(next, m_menusEnabled);

                GameObject defaultMenuItem = next.DefaultMenuItem;
                if (defaultMenuItem != null)
                {
                    EventSystem.current.SetSelectedGameObjectNoAudio(defaultMenuItem);
                }
            }
        }

        m_changing = false;
        --m_pendingChanges;

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Slides the screen's items in from the left edge of its canvas to their resting places, or
    /// out from there.
    /// </summary>
    private void SlideMenuItems(MenuScreen screen, bool slideIn)
    {
        RectTransform[] menuItems = screen.MenuItems;
        Vector2[] positions;
        if (menuItems == null || !m_menuItemPositions.TryGetValue(screen, out positions))
        {
            return;
        }

        RectTransform canvas = screen.ParentCanvas.transform as RectTransform;
        EaseType easeType = slideIn ? m_menuItemIntroEasing : m_menuItemOutroEasing;

        for (int i = 0; i < menuItems.Length && i < positions.Length; ++i)
        {
            RectTransform item = menuItems[i];

            // The canvas width in the item's own units, e.g. 1920 for an item at the canvas scale.
            float ratio = item.lossyScale.x / canvas.lossyScale.x;
            Vector2 offscreen = positions[i] - new Vector2(canvas.rect.width / ratio, 0.0f);

            Vector2 from = slideIn ? offscreen : positions[i];
            Vector2 to = slideIn ? positions[i] : offscreen;

            item.ZKanchoredPositionTo(to, m_introOutroTime)
                .setFrom(from)
                .setEaseType(easeType)
                .start();
        }
    }

    /// <summary>
    /// Plays the screen's background animators one after another, left to right and top to
    /// bottom, spread over the intro/outro time, with the screen's callbacks. Indices passed to
    /// the callbacks are indices into the screen's BgAnimators.
    /// </summary>
    private IEnumerator PlayBgAnims(MenuScreen screen, string anim)
    {
        if (screen == null)
        {
            yield break;
        }

        Animator[] animators = screen.BgAnimators;
        if (animators == null || animators.Length == 0)
        {
            yield break;
        }

        IntroOutroAnimationBehaviour.PlayCallback playCallback = screen.PlayCallback;
        IntroOutroAnimationBehaviour.StartStopCallback startStopCallback = screen.StartStopCallback;

        List<int> indices = new List<int>(animators.Length);
        for (int i = 0; i < animators.Length; ++i)
        {
            if (animators[i] != null && animators[i].gameObject.activeSelf)
            {
                indices.Add(i);
            }
        }

        if (indices.Count == 0)
        {
            yield break;
        }

        indices.Sort((a, b) =>
        {
            Vector3 pa = animators[a].transform.position;
            Vector3 pb = animators[b].transform.position;
            int order = pa.x.CompareTo(pb.x);
            return order != 0 ? order : pb.y.CompareTo(pa.y);
        });

        StartStopBgAnims(true, anim, startStopCallback, animators, indices);

        float gap = m_introOutroTime / indices.Count;
        float timer = 0.0f;

        for (int j = 0; j < indices.Count; ++j)
        {
            int i = indices[j];

            if (playCallback != null)
            {
                playCallback(i, anim);
            }

            Animator animator = animators[i];
            animator.enabled = true;
            animator.Play(anim);

            // Time past the gap carries into the next one, so frame overshoot does not add up.
            while (timer < gap)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            timer -= gap;
        }

        // Let the last clip finish.
        float clipLength = animators[indices[indices.Count - 1]].GetClipLength(anim);
        for (float t = timer; t < clipLength; t += Time.deltaTime)
        {
            yield return null;
        }

        StartStopBgAnims(false, anim, startStopCallback, animators, indices);
    }

    /// <summary>
    /// At the start an intro piece is hidden at scale zero and an outro piece shown at full size;
    /// at the end the animator is turned off and the piece left shown (intro) or hidden (outro).
    /// </summary>
    private static void StartStopBgAnims(bool start, string anim, IntroOutroAnimationBehaviour.StartStopCallback callback, Animator[] animators, List<int> indices)
    {
        bool intro = anim == "Intro";

        for (int j = 0; j < indices.Count; ++j)
        {
            int i = indices[j];
            Animator animator = animators[i];
            if (animator == null)
            {
                continue;
            }

            if (callback != null)
            {
                callback(start, anim, i);
            }

            if (start)
            {
                animator.transform.localScale = intro ? Vector3.zero : Vector3.one;
            }
            else
            {
                animator.enabled = false;
                animator.transform.localScale = intro ? Vector3.one : Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Input to a screen goes through its canvas group, added when the screen has none.
    /// </summary>
    private static void SetScreenEnabled(MenuScreen screen, bool enabled)
    {
        CanvasGroup canvasGroup = screen.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = screen.gameObject.AddComponent<CanvasGroup>();
        }

        canvasGroup.interactable = enabled;
        canvasGroup.blocksRaycasts = enabled;
    }
}
