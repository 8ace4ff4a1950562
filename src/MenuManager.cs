using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

/// <summary>
/// Registers the menu screens and runs the transitions between them.
/// </summary>
public class MenuManager : Singleton<MenuManager>
{
    [SerializeField] private float m_introOutroTime = 0.5f;
    [SerializeField] private EaseType m_menuItemIntroEasing = EaseType.QuadOut;
    [SerializeField] private EaseType m_menuItemOutroEasing = EaseType.QuadIn;

    public bool IsAnimating { get; private set; }
    public float IntroOutroTime { get { return m_introOutroTime; } }
    public float TotalAnimationTime { get { return m_introOutroTime; } }
    public EaseType MenuItemIntroEasing { get { return m_menuItemIntroEasing; } }
    public EaseType MenuItemOutroEasing { get { return m_menuItemOutroEasing; } }

    public void RegisterMenuScreen(MenuScreen screen, Canvas parentCanvas) { }
    public void DeregisterMenuScreen(MenuScreen screen) { }
    public Coroutine ChangeMenu(string menuName) { return ChangeMenu(menuName, null); }
    public Coroutine ChangeMenu(string menuName, Action onComplete) { return null; }
    public void ChangeMenu<T>() where T : MenuScreen { }
    public void GotoLastMenu() { }
    public MenuScreen GetMenuScreen(string menuName) { return null; }
    public T GetMenuScreen<T>() where T : MenuScreen { return null; }
    public void SetMenusEnabled(bool enabled) { }
    public Coroutine ShowBgElements() { return null; }
    public Coroutine HideBgElements() { return null; }
    public void PlayBlocked(Vector2I direction) { }
}
